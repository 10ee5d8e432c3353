/*
 * A menu whose hide, after the base hide, starts an asynchronous load of the "Base" scene as a
 * coroutine through the special effects menu manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoseCombatMenu : Menu
{
	public CombatSceneProperties sceneProperties;

    public Text expOrbText;
    public Text goldText;
    //============================================================
    // Public Functions
    //============================================================
    public override void init()
    {
        base.init();
    }

    public override void hide()
    {
        base.hide();
        // change to base scene
        StartCoroutine(sceneProperties.specialEffectsMenuManager.LoadSceneAsync("Base"));
    }
}
