using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The splash screen's overlay: the current loading step, with a loading indicator while it runs.
/// </summary>
public class SplashOverlayMenu : Menu
{
    public Text messageText;
    public GameObject loadingIndicator;

    private bool isLoading;

    public bool IsLoading
    {
        get { return isLoading; }
    }

    public override void init()
    {
        base.init();
        canRemoveFromMenuStack = false;
        ShowMessage(false, null);
        show();
    }

    public void ShowMessage(bool isLoading, string message)
    {
        this.isLoading = isLoading;
        messageText.text = message ?? string.Empty;
        loadingIndicator.SetActive(isLoading);
        if (message != null)
        {
            GameUtil.EditorLog(message);
        }
    }
}
