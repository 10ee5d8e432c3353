/*
 * Runs the home base scene. On init it checks that the game is still running, loads the
 * unread-message badge and may offer a rewarded video to double the resources earned while away.
 * Touch input arrives through the ControlInterface callbacks. OnMouseDownEvent turns vertical
 * drags into a clamped camera target via setNewCamYPosition, LateUpdate moves the camera toward
 * that target, and OnMouseUpEvent treats short, still presses as taps on buildings, empty caves or
 * monsters. The doubling flow runs AskDoubleResources, the confirm dialog, VideoAdsManager and a
 * collect post, all using the amounts captured in two fields.
 */
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJSON;

public class BaseScene : Scene, ControlInterface
{
    [Header("Variables")]
    public BaseSceneProperties baseSceneProperties;

    /// <summary>
    /// Gold and xp captured when the doubling offer is shown, so the collect post sends the same
    /// figures the dialog displayed instead of reading the live values again.
    /// </summary>
    int generatedGoldForDoubling;
    int generatedXpForDoubling;

    public override void init()
    {
        // Must run first: it initialises the tutorial manager whose state HasTutorial reads below,
        // and the managers used by the back button and input handlers.
        baseSceneProperties.init(this);

        if (GameState.me.gameStatus != "in_game")
        {
            // Show an error and return to splash scene to try to reconnect
            stopGameEvent.Invoke();

            MessageDialogue.ShowMessage("You have been disconnected because your base is being attacked.",
                MessageDialogue.Type.Close, null, ReturnToSplashScene, false, null, "Reconnect");
        }
        else
        {
            LoadMessageSummary();

            // prompt to watch video to double resources
            if (GameState.isInitialLogin)
            {
                // Cleared before the checks, so later inits of this scene skip the prompt until
                // the flag is set true again.
                GameState.isInitialLogin = false;

                // With zero caves TutorialMenuManager is in its add-cave tutorial, so the prompt
                // only appears for players who already own a cave and have no tutorial running.
                if (GameState.me.playerCaves.Count > 0 && !baseSceneProperties.tutorialMenuManager.HasTutorial())
                {
                    AskDoubleResources();
                }
            }
        }

        // Reached on both branches, so the base scene setup runs even after the disconnect dialog
        // is shown.
        base.init();
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HandleBackButton();
        }
    }

    /// <summary>
    /// Checks run in priority order: an open loading menu swallows Back, then an open dialog, then
    /// monster position-change mode re-taps the selected monster. Otherwise the top menu is closed,
    /// and a false return from CloseHighestMenu leads to the exit prompt.
    /// </summary>
    void HandleBackButton()
    {
        if (baseSceneProperties.specialEffectsMenuManager.loadingMenu.gameObject.activeSelf)
        {
            return;
        }

        if (MessageDialogue.isActive)
        {
            // MessageDialogue can consume Back button
            return;
        }
        else if (baseSceneProperties.baseMenuManager.CurrentBaseMenuState == BaseMenuState.MonsterPositionChange)
        {
            baseSceneProperties.caveManager.OnMonsterTap(baseSceneProperties.caveManager.currentSelectedMonster);
        }
        else if (!baseSceneProperties.baseMenuManager.CloseHighestMenu())
        {
            AskExitGame();
        }
    }

    void AskDoubleResources()
    {
        generatedGoldForDoubling = GameState.me.generatedGold.Value;
        generatedXpForDoubling = GameState.me.generatedXp.Value;

        string message
            = "You generated " + GameUtil.FormatInteger(generatedGoldForDoubling) + " Gold and "
            + GameUtil.FormatInteger(generatedXpForDoubling) + " Orbs while you were away.\n"
            + "Watch a video to double your generated resources?";

        // Confirming calls OnConfirmDoubleResources. No cancel handler is passed, so declining
        // simply closes the dialog.
        MessageDialogue.ShowMessage(message, MessageDialogue.Type.Confirm, OnConfirmDoubleResources);
    }

    /// <summary>
    /// When no ad is ready, the retry dialog's confirm calls this method again, so the player can
    /// keep retrying until an ad loads or they decline.
    /// </summary>
    void OnConfirmDoubleResources()
    {
        if (VideoAdsManager.IsReady())
        {
            VideoAdsManager.ShowAds(OnWatchedAdsToDoubleResources);
        }
        else
        {
            MessageDialogue.ShowMessage("No ads are available at the moment. Want to retry?",
                MessageDialogue.Type.Confirm, OnConfirmDoubleResources, null, false, "Retry");
        }
    }

    /// <summary>
    /// Runs only after VideoAdsManager reports a finished video. The videoKey read here was stored
    /// by VideoAdsManager.DoShowAds from the preWatchAds response, and it is sent as a SHA-256 hex
    /// hash.
    /// </summary>
    void OnWatchedAdsToDoubleResources()
    {
        // Hash the key for the server
        string encryptedKey = GameUtil.SHA256HexHashString(GameState.me.videoKey);
        // Cleared once read, so each key stored by DoShowAds feeds only one collect request.
        GameState.me.videoKey = null;

        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);

        form.AddField("collect_gold_amount", generatedGoldForDoubling);
        form.AddField("collect_xp_amount", generatedXpForDoubling);

        form.AddField("encrypted_video_key", encryptedKey);

        // Declared as null first so the lambda can refer to itself. Passing it to CreatePost and
        // ErrorResponse lets a failed post re-run the same request with the same form.
        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate
        {
            NetworkManager.CreatePost("players/collectResources", form, null, callServerWithRetryFunc)
            .Subscribe(
                xs => {
                    OnWatchedAdsToDoubleResourcesRes(xs);
                },
                ex => {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    void OnWatchedAdsToDoubleResourcesRes(string res)
    {
        // Dismisses whatever dialog is open before the values are applied. An unparsable response
        // then returns with no state changed.
        MessageDialogue.Hide();
        JSONNode json = NetworkManager.DeserializeJson(res);
        if (json == null) return;

        GameState.me.UpdateXp(json["player"]["xp"].AsInt, baseSceneProperties.xpGenerator.transform);
        GameState.me.generatedXp.Value = json["player"]["generated_xp"].AsInt;   // Have to apply gen xp after updating xp to make it tick faster
        // Gold follows the same order as xp: the collected total first, then the new generated
        // amount.
        GameState.me.UpdateGold(json["player"]["gold"].AsInt, baseSceneProperties.goldGenerator.transform);
        GameState.me.generatedGold.Value = json["player"]["generated_gold"].AsInt;
    }

    private void OnGUI()
    {
    }

    void ReturnToSplashScene()
    {
        StartCoroutine(baseSceneProperties.specialEffectsMenuManager.LoadSceneAsync("Splash"));
    }

    /// <summary>
    /// On a new touch this records the start position in world space and the time in milliseconds.
    /// Later calls while held update the drag position. Once vertical travel exceeds 0.1 units,
    /// hasDrag latches true until mouse up, so the camera keeps following even if the finger
    /// returns near the start.
    /// </summary>
    public void OnMouseDownEvent(Vector3 position, bool isNewInteraction, int touchId)
    {
        Vector2 worldMousePos = Camera.main.ScreenToWorldPoint(position);

        if (isNewInteraction)
        {
            baseSceneProperties.initialDragPosition = worldMousePos;
            baseSceneProperties.initialTapTime = (long)(Time.time * 1000);
        }
        else
        {
            baseSceneProperties.onDragPosition = worldMousePos;
            if (HasDragged() || baseSceneProperties.hasDrag)
            {
                baseSceneProperties.hasDrag = true;

                // The target moves opposite to the finger. For example, with the camera at y 2.0,
                // a start y of 3.0 and the finger now at 2.5, the target becomes 2.5.
                float yPosition = Camera.main.transform.position.y +
                    (baseSceneProperties.initialDragPosition.y - baseSceneProperties.onDragPosition.y);

                setNewCamYPosition(yPosition);
            }
        }
    }

    /// <summary>
    /// Only the y values are compared, but the full camToFollow vector is written. While dragging,
    /// the camera snaps to the target. Otherwise it covers 20% of the remaining gap each frame:
    /// from y 0 toward 5 it goes 1, 1.8, 2.44 and so on.
    /// </summary>
    void LateUpdate()
    {
        if (Camera.main.transform.position.y != baseSceneProperties.camToFollow.y)
        {
            Vector3 newPosition;
            if (baseSceneProperties.hasDrag)
                newPosition = baseSceneProperties.camToFollow;
            else
                newPosition = Vector3.Lerp(Camera.main.transform.position, baseSceneProperties.camToFollow, 0.2f);

            Camera.main.transform.position = newPosition;
        }
    }

    /// <summary>
    /// A release counts as a tap only if it comes within 1000 ms of the press and within 0.05 world
    /// units of the start point. hasDrag is cleared first, even when the release is not a tap.
    /// </summary>
    public void OnMouseUpEvent(Vector3 position, bool isNewInteraction, int touchId)
    {
        baseSceneProperties.hasDrag = false;

        Vector2 worldMousePos = Camera.main.ScreenToWorldPoint(position);

        if (((long)(Time.time * 1000) - baseSceneProperties.initialTapTime) >= 1000)
        {
            return;
        }

        Vector2 worldInitPos = baseSceneProperties.initialDragPosition;

        if ((worldMousePos - worldInitPos).magnitude > 0.05f)
        {
            return;
        }

        // A zero-direction raycast returns the 2D collider under the point. Only the first match
        // among Building, EmptyCave and Monster is tapped, in that order.
        RaycastHit2D boxHit = Physics2D.Raycast(worldMousePos, Vector2.zero, 0.01f);

        if (boxHit.transform == null)
        {
            return;
        }

        if (boxHit.transform.GetComponent<Building>() != null)
        {
            boxHit.transform.GetComponent<Building>().OnTap();
        }
        else if (boxHit.transform.GetComponent<EmptyCave>() != null)
        {
            boxHit.transform.GetComponent<EmptyCave>().OnTap();
        }
        else if (boxHit.transform.GetComponent<Monster>() != null)
        {
            Monster hitMonster = boxHit.transform.GetComponent<Monster>();

            baseSceneProperties.caveManager.OnMonsterTap(hitMonster);
        }
    }

    bool HasDragged()
    {
        // Only vertical movement counts, because the base scene only scrolls along y.
        return Mathf.Abs(baseSceneProperties.initialDragPosition.y - baseSceneProperties.onDragPosition.y) > 0.1f;
    }

    /// <summary>
    /// The lower bound is the y of cave min(numOfCaves - 1, MAX_CAVE_ALLOWED - 2), minus 0.5, or 0
    /// if that cave is not in the dictionary. The upper bound is 5. For example, with three caves
    /// and cave 2 at y -8, a request of -1000 clamps to -8.5.
    /// </summary>
    public void setNewCamYPosition(float newYPosition)
    {
        float minMonsterPos = 0;
        int targetCaveIndex = Mathf.Min(baseSceneProperties.caveManager.numOfCaves - 1, Constants.MAX_CAVE_ALLOWED - 2);

        if (baseSceneProperties.caveManager.caves.ContainsKey(targetCaveIndex))
        {
            minMonsterPos = baseSceneProperties.caveManager.caves[targetCaveIndex].transform.position.y - 0.5f;
        }

        float limitedNewYPos = Mathf.Clamp(newYPosition, minMonsterPos, 5f);
        // Keeps the current x and fixes z at -10, so the camera stays in front of the 2D scene.
        baseSceneProperties.camToFollow = new Vector3(baseSceneProperties.camToFollow.x, limitedNewYPos, -10f);
    }

    // Message
    void LoadMessageSummary()
    {
        // Requests only the message summary. The result just switches the message-button badge in
        // LoadMessageSummaryRes.
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("is_summary", 1);

        NetworkManager.CreatePost("playerMessages/list", form, null, null, false).Subscribe(xs => {
            LoadMessageSummaryRes(xs);
        });
    }

    void LoadMessageSummaryRes(string res)
    {
        JSONNode json = NetworkManager.DeserializeJson(res);
        if (json == null) return;

        // any thing returned count > 0
        if (json["count"].AsInt > 0)
        {
            baseSceneProperties.baseMenuManager.overlayMenu.ShowMessageButtonNotification(true);
        }
        else
        {
            baseSceneProperties.baseMenuManager.overlayMenu.ShowMessageButtonNotification(false);
        }
    }
}
