/*
 * Settings asset for the combat scene. Init instantiates the combat world at the prefab's own
 * position, initialises it, then the combat menu and special-effects managers. resetCameraPosition
 * moves the camera to a fixed combat view.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "SO/SceneProperties/CombatSceneProperties")]
public class CombatSceneProperties : SceneProperties
{
    // Props
    [Header("Combat Properties")]
    [SerializeField] public CombatWorld combatWorldPrefab;
    [HideInInspector] public CombatWorld combatWorld;

    // Managers
    [Header("Managers")]
    public CombatMenuManager combatMenuManager;
    public CombatSpecialEffectsMenuManager specialEffectsMenuManager;

    [Header("Audio")]
    // Popup menu show/hide handled by BaseMenuManager
    public List<AudioVariable> hitSoundsFx;
    public AudioVariable attackBuffSoundFx;
    public AudioVariable defenseBuffSoundFx;
    public AudioVariable healSoundFx;
    public AudioVariable statusEffectSoundFx;

    public override void init(Scene currentScene)
    {
        base.init(currentScene);

        combatWorld = Instantiate(combatWorldPrefab, combatWorldPrefab.transform.position, Quaternion.identity);
        combatWorld.Init();

        combatMenuManager.init();
        specialEffectsMenuManager.init();
    }

    public void resetCameraPosition()
    {
        // Writes both the follow target and the camera itself, so the camera jumps there at once.
        camToFollow = new Vector3(0, -21, -10);
        Camera.main.transform.position = camToFollow;
    }
}
