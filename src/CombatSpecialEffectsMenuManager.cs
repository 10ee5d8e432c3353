/*
 * After the shared special-effects setup, creates the combat-start effect UI as a child of the
 * effects canvas and runs its init; nothing here shows it.
 */
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu (menuName = "SO/Managers/CombatSpecialEffectsMenuManager")]
public class CombatSpecialEffectsMenuManager : SpecialEffectsMenuManager {
	
	[SerializeField]
	private StartCombatSpecialEffectUi startCombatEffectUiPrefab;
	
	[HideInInspector]
	public StartCombatSpecialEffectUi startCombatEffectUi;
	
	public override void init() {
		base.init();
		
		startCombatEffectUi = Instantiate(startCombatEffectUiPrefab, uiCanvas.transform);
		startCombatEffectUi.init();
	}
}
