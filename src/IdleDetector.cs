/*
 * Disconnects an idle player. perSecondTick compares the current timestamp with the one saved by
 * ResetTimer. Once they are at least 420 apart, it stops the game, shows a reload dialog and
 * deactivates itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IdleDetector : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent stopGameEvent;

    bool isActive = false;
    int startTimestamp = 0;

    // Use this for initialization
    void Awake()
    {
        ResetTimer();
        isActive = true;
    }

    public void perSecondTick()
    {
        if (isActive && GameUtil.CurrentTimestamp() - startTimestamp >= 420)
        {
            OnIdleTimeout();
        }
    }

    public void OnIdleTimeout()
    {
        // Set false first so later ticks cannot repeat the timeout. ResetTimer does not turn
        // detection back on.
        isActive = false;

        stopGameEvent.Invoke();
        MessageDialogue.ShowMessage("You have been disconnected due to inactivity.",
                MessageDialogue.Type.Close, null, ReturnToSplashScene, false, null, "Reload Game");
    }

    public void ResetTimer()
    {
        startTimestamp = GameUtil.CurrentTimestamp();
    }

    void ReturnToSplashScene()
    {
        SceneManager.LoadScene("Splash");
    }
}
