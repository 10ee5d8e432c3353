/*
 * Base for the scene controllers. Start resets the time scale, initializes Unity Ads when
 * supported and raises the first preload stage through preloadEvent. Preload progress comes back
 * through OnPreloadStatusUpdateEvent, which routes each stage to a virtual hook. The Done hook
 * calls init, which starts a once-per-second tick of GameState and its listeners until StopScene
 * halts it. The class also relays pause, resume and audio requests to UnityEvents and tells the
 * server when the player quits.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UniRx;

public class Scene : MonoBehaviour
{
    protected bool isInit;
    public PreloadUnityEvent preloadEvent;
    public UnityEvent tickPerSecondEvent;
    public UnityEvent stopGameEvent;
    public UnityEvent appPauseEvent;
    public UnityEvent appContinueEvent;
    
    [Header("Audio")]
    public AudioUnityEvent audioEvent;

    private Coroutine perSecondTimerCoroutine;

    protected virtual void Start()
    {
        isInit = false;
        // Reset to 1 because StopScene sets it to 0, and Time.timeScale is global, so the value
        // carries over between scenes.
        Time.timeScale = 1;

        // Ads are initialized at most once per app run, and only on platforms that support them.
        if (!Advertisement.isInitialized && Advertisement.isSupported)
        {
            Advertisement.Initialize(unityAdsGameId);
        }

        if (preloadEvent != null)
        {
            preloadEvent.Invoke(PreloadStatus.PreloadStaticData);
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            appPauseEvent.Invoke();
        }
        else
        {
            appContinueEvent.Invoke();
        }
    }

    public void playBGM(AudioVariable BGMVariable)
    {
        // Both audio entry points raise the same event; a null event or variable is ignored.
        if (audioEvent != null && BGMVariable != null)
        {
            audioEvent.Invoke(BGMVariable);
        }
    }

    public void playSoundFx(AudioVariable soundFxVariable)
    {
        if (audioEvent != null && soundFxVariable != null)
        {
            audioEvent.Invoke(soundFxVariable);
        }
    }

    public void AskExitGame()
    {
        string message = "Do you want to exit the game?";
        MessageDialogue.ShowMessage(message, MessageDialogue.Type.Confirm, DoExitGame);
    }

    private void DoExitGame()
    {
        GameUtil.EditorLog("Quit called");
        Application.Quit();
    }

    public virtual void init()
    {
        isInit = true;
        // The handle is stored so StopScene can end this timer.
        perSecondTimerCoroutine = StartCoroutine(perSecondTimer());
    }

    System.Collections.IEnumerator perSecondTimer()
    {
        // Each loop ticks first and then waits, so the first tick happens at init and later ones
        // about one second apart in scaled time. With timeScale 0, WaitForSeconds never elapses.
        while (true)
        {
            GameState.perSecondMethod();
            GameState.me.perSecondMethod();
            tickPerSecondEvent.Invoke();
            yield return new WaitForSeconds(1);
        }
    }

    public void StopScene()
    {
        if (perSecondTimerCoroutine != null)
        {
            StopCoroutine(perSecondTimerCoroutine);
        }

        // Freezes scaled time, which also stalls anything still waiting on WaitForSeconds.
        Time.timeScale = 0;

        // The server is told the player left only when the local status says they are in game.
        if (GameState.me.gameStatus == "in_game")
        {
            QuitGame();
        }
    }

    public void OnPreloadStatusUpdateEvent(PreloadStatus preloadStatus, bool isDoing)
    {
        switch (preloadStatus)
        {
            case PreloadStatus.PreloadStaticData:
                OnPreloadStatusUpdateEvent_PreloadStaticData(isDoing);
                break;

            case PreloadStatus.CompletePreloadStaticData:
                OnPreloadStatusUpdateEvent_CompletePreloadStaticData(isDoing);
                break;

            case PreloadStatus.GameLogin:
                OnPreloadStatusUpdateEvent_GameLogin(isDoing);
                break;

            case PreloadStatus.GameLoginNoAccount:
                OnPreloadStatusUpdateEvent_GameLoginNoAccount(isDoing);
                break;

            case PreloadStatus.GameRetrievePlayerData:
                OnPreloadStatusUpdateEvent_GameRetrievePlayerData(isDoing);
                break;

            case PreloadStatus.Done:
                OnPreloadStatusUpdateEvent_Done(isDoing);
                break;

            default:
                break;
        }
    }

    private void OnApplicationQuit()
    {
        QuitGame();
    }

    /// <summary>
    /// No request is made without an access token; both the result and any error are ignored.
    /// </summary>
    private void QuitGame()
    {
        if (GameState.me.GameAccessToken != null)
        {
            WWWForm form = new WWWForm();
            form.AddField("player_token", GameState.me.GameAccessToken);

            NetworkManager.CreatePost("players/quitGame", form, null, null, true)
                .Subscribe(
                _ =>
                {
                    return;
                }, ex =>
                {
                    return;
                }
            );
        }
    }

    private const string unityAdsGameId = "YOUR_UNITY_ADS_GAME_ID";

    protected virtual void OnPreloadStatusUpdateEvent_PreloadStaticData(bool isDoing)
    {
        // Dummy base function
    }

    protected virtual void OnPreloadStatusUpdateEvent_CompletePreloadStaticData(bool isDoing)
    {
        //Dummy base Function
    }

    protected virtual void OnPreloadStatusUpdateEvent_GameLogin(bool isDoing)
    {
        //Dummy base Function
    }

    protected virtual void OnPreloadStatusUpdateEvent_GameLoginNoAccount(bool isDoing)
    {
        //Dummy base Function
    }

    protected virtual void OnPreloadStatusUpdateEvent_GameRetrievePlayerData(bool isDoing)
    {
        //Dummy base Function
    }

    /// <summary>
    /// Default Done handling starts the scene through init; an override that skips the base call
    /// never starts the per-second timer.
    /// </summary>
    protected virtual void OnPreloadStatusUpdateEvent_Done(bool isDoing)
    {
        init();
    }
}
