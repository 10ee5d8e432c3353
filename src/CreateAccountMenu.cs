using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks a player without an account for a name; confirming logs in with it, which creates the
/// account.
/// </summary>
public class CreateAccountMenu : Menu
{
    public SplashSceneProperties sceneProperties;
    public InputField playerNameInput;

    public override void init()
    {
        base.init();
        // The only way on from here, so back does not close it.
        canRemoveFromMenuStack = false;
    }

    public void OnConfirmButtonPress()
    {
        GameState.createAccountPlayerName = playerNameInput.text;
        sceneProperties.currentScene.preloadEvent.Invoke(PreloadStatus.GameLogin);
    }
}
