/*
 * Controls the splash scene. Start resets the preload status, initializes the scene properties and
 * then runs the base startup that begins preloading. Each preload-stage override updates the
 * loading overlay message or shows and hides the create-account menu. When preloading is done,
 * init loads the Base scene if the player's game status is in_game. Otherwise it shows a dialog
 * whose Try Again button posts players/startGame, stores the returned status and checks again. The
 * Escape key closes the top menu or offers to exit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;

public class SplashScene : Scene
{
    public SplashSceneProperties splashSceneProperties;

    protected override void Start()
    {
        // Set before base.Start, which raises the first preload event.
        GameState.preloadStatus = PreloadStatus.NotStarted;
        // The properties, and with them the menu manager, are initialized before base.Start so the
        // overlay exists when the first preload stage is raised.
        splashSceneProperties.init(this);
        base.Start();
    }

    private void Update()
    {
        // In Unity, Escape also reports the Android back button.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HandleBackButton();
        }
    }

    private void HandleBackButton()
    {
        // Back is ignored while loading or while a dialog is up, so it cannot close menus in the
        // middle of a request.
        if (splashSceneProperties.splashMenuManager.splashOverlayMenu.IsLoading)
        {
            return;
        }

        if (MessageDialogue.isActive)
        {
            return;
        }

        // Only when there is no menu left to close does it offer to quit.
        if (splashSceneProperties.splashMenuManager.CloseHighestMenu() == false)
        {
            AskExitGame();
        }
    }

    public override void init()
    {
        // The status check runs before base.init starts the per-second timer; LoadScene does not
        // switch scenes until later in the frame, so base.init still runs.
        CheckCanStartGame();
        base.init();
    }
    
    void CheckCanStartGame()
    {
        // Only in_game lets the player in; any other status keeps them on the splash scene behind
        // the retry dialog.
        if (GameState.me.gameStatus == "in_game")
        {
            SceneManager.LoadScene("Base");
        }
        else
        {
            MessageDialogue.ShowMessage(
                "Your base is being attacked, please wait a while and try again.", 
                MessageDialogue.Type.Close, null, CheckGameStatus, false, null, "Try Again"
            );
        }

    }

    void CheckGameStatus()
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate ()
        {
            // CheckGameStatusRes stores the returned game_status and reruns CheckCanStartGame, so
            // the dialog reappears until the status reads in_game.
            NetworkManager.CreatePost("players/startGame", form, null, null, false)
                .Subscribe(
                xs =>
                {
                    CheckGameStatusRes(xs);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
        
    }

    void CheckGameStatusRes(string res)
    {
        SimpleJSON.JSONNode jsonNode = NetworkManager.DeserializeJson(res);
        // If parsing fails, the status is left unchanged and the check is not repeated.
        if (jsonNode == null) return;

        GameState.me.gameStatus = jsonNode["player"]["game_status"].Value;

        CheckCanStartGame();
    }

    protected override void OnPreloadStatusUpdateEvent_PreloadStaticData(bool isDoing)
    {
        base.OnPreloadStatusUpdateEvent_PreloadStaticData(isDoing);

        if (isDoing == true)
        {
            splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(isDoing, "Preloading static data...");
        }
        else
        {
            splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(isDoing, null);
        }
    }

    protected override void OnPreloadStatusUpdateEvent_CompletePreloadStaticData(bool isDoing)
    {
        base.OnPreloadStatusUpdateEvent_CompletePreloadStaticData(isDoing);
        // Completion clears the overlay message whatever isDoing is.
        splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(false, null);
    }

    protected override void OnPreloadStatusUpdateEvent_GameLogin(bool isDoing)
    {
        base.OnPreloadStatusUpdateEvent_GameLogin(isDoing);

        if (isDoing == true)
        {
            splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(isDoing, "Checking account...");
        }
        else
        {
            splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(isDoing, null);
        }
    }

    protected override void OnPreloadStatusUpdateEvent_GameLoginNoAccount(bool isDoing)
    {
        base.OnPreloadStatusUpdateEvent_GameLoginNoAccount(isDoing);
        splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(false, null);
        // When no account is found, the overlay is cleared and the create-account menu takes over.
        splashSceneProperties.splashMenuManager.createAccountMenu.show();
    }

    protected override void OnPreloadStatusUpdateEvent_GameRetrievePlayerData(bool isDoing)
    {
        base.OnPreloadStatusUpdateEvent_GameRetrievePlayerData(isDoing);

        if (isDoing == true)
        {
            // Retrieving data means an account exists, so the create-account menu is hidden before
            // the loading message shows.
            splashSceneProperties.splashMenuManager.createAccountMenu.hide();
            splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(isDoing, "Retrieving player data...");
        }
        else
        {
            splashSceneProperties.splashMenuManager.splashOverlayMenu.ShowMessage(false, null);
        }
    }

    protected override void OnPreloadStatusUpdateEvent_Done(bool isDoing)
    {
        base.OnPreloadStatusUpdateEvent_Done(isDoing);
    }
}
