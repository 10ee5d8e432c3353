/*
 * Scriptable asset for the splash scene that initializes its splash menu manager after the base
 * initialization.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/SceneProperties/SplashSceneProperties")]
public class SplashSceneProperties : SceneProperties
{
    [Header("Manager")]
    public SplashMenuManager splashMenuManager;

    public override void init(Scene currentScene)
    {
        base.init(currentScene);
        splashMenuManager.init();
    }
}
