/*
 * Adds the base scene's mutate and grade-up effect overlays to the special-effects canvas after
 * the shared setup, and leaves both hidden until other code activates them.
 */
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu (menuName = "SO/Managers/BaseSpecialEffectsMenuManager")]
public class BaseSpecialEffectsMenuManager : SpecialEffectsMenuManager {
	
	[SerializeField]
	private MutateSpecialEffects mutateEffectMenuPrefab;
        [SerializeField]
	private GradeUpSpecialEffects gradeUpEffectMenuPrefab;
	
	[HideInInspector]
	public MutateSpecialEffects mutateEffectMenu;
        
        [HideInInspector]
	public GradeUpSpecialEffects gradeUpEffectMenu;

	
	public override void init() {
		base.init();
		
		mutateEffectMenu = Instantiate(mutateEffectMenuPrefab);
		// With worldPositionStays false, the prefab keeps its own local layout under the canvas
		// instead of its spawn-time world position; it is then deactivated so it starts hidden.
		mutateEffectMenu.transform.SetParent(uiCanvas.transform, false);
		mutateEffectMenu.gameObject.SetActive(false);
		
                gradeUpEffectMenu = Instantiate(gradeUpEffectMenuPrefab);
		gradeUpEffectMenu.transform.SetParent(uiCanvas.transform, false);
		gradeUpEffectMenu.gameObject.SetActive(false);

	}
}
