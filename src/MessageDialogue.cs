/*
 * Shows the game's single dialog, created on first use from a prefab and kept across scene loads.
 * ShowMessage stores the type, callbacks and message on the instance, and the type alone decides
 * which of the two buttons appear and their default labels. A button press hides the dialog before
 * running its stored callback. Two cases leave it up: the forum button, which only opens a link,
 * and confirm with keepOpenOnConfirm. AutoClose schedules a close after two seconds, and every
 * show or hide cancels such a pending close.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The one dialog of the game, kept across scenes. ShowMessage replaces whatever it showed; its
/// buttons hide it, then run the callback given for them.
/// </summary>
public class MessageDialogue : MonoBehaviour
{
    public enum Type
    {
        Confirm,
        Close,
        Loading,
        Error,
        Reconnect,
        NoCloseGoForum,
        Update,
        AutoClose
    }

    private const string PREFAB_PATH = "Prefabs/MessageDialogue";
    private const float AUTO_CLOSE_SECONDS = 2f;

    public Text messageText;
    public Button confirmButton;
    public Text confirmButtonText;
    public Button closeButton;
    public Text closeButtonText;

    private static MessageDialogue instance;

    private Type currentType;
    private GameDelegate onConfirm;
    private GameDelegate onClose;
    private bool keepOpenOnConfirm;

    public static MessageDialogue Instance
    {
        get
        {
            if (instance == null)
            {
                // First use loads the prefab, keeps it across scenes and starts it hidden until
                // Show activates it.
                instance = Instantiate(Resources.Load<MessageDialogue>(PREFAB_PATH));
                DontDestroyOnLoad(instance.gameObject);
                instance.gameObject.SetActive(false);
            }
            return instance;
        }
    }

    public static bool isActive
    {
        // Checks the field, not Instance, so asking never creates the dialog.
        get { return instance != null && instance.gameObject.activeSelf; }
    }

    /// <summary>
    /// keepOpenOnConfirm leaves the dialog up after its confirm button ran onConfirm.
    /// </summary>
    public static void ShowMessage(string message, Type type, GameDelegate onConfirm = null, GameDelegate onClose = null,
        bool keepOpenOnConfirm = false, string confirmText = null, string closeText = null)
    {
        GameUtil.EditorLog("Dialog (" + type + "): " + message);
        Instance.Show(message, type, onConfirm, onClose, keepOpenOnConfirm, confirmText, closeText);
    }

    public static void Hide()
    {
        if (instance != null)
        {
            instance.CancelInvoke();
            instance.gameObject.SetActive(false);
        }
    }

    private void Show(string message, Type type, GameDelegate onConfirm, GameDelegate onClose, bool keepOpenOnConfirm,
        string confirmText, string closeText)
    {
        // A pending AutoClose from an earlier message would otherwise close this one.
        CancelInvoke();
        currentType = type;
        this.onConfirm = onConfirm;
        this.onClose = onClose;
        this.keepOpenOnConfirm = keepOpenOnConfirm;
        messageText.text = message;

        // Confirm shows both buttons; Reconnect and NoCloseGoForum only confirm; Close and Error
        // only close; Loading, Update and AutoClose show neither.
        bool hasConfirm = type == Type.Confirm || type == Type.Reconnect || type == Type.NoCloseGoForum;
        bool hasClose = type == Type.Confirm || type == Type.Close || type == Type.Error;
        confirmButton.gameObject.SetActive(hasConfirm);
        closeButton.gameObject.SetActive(hasClose);
        confirmButtonText.text = confirmText ?? DefaultConfirmText(type);
        closeButtonText.text = closeText ?? (type == Type.Confirm ? "Cancel" : "Close");

        gameObject.SetActive(true);
        // As the last sibling, it draws over the rest of its parent's UI.
        transform.SetAsLastSibling();
        if (type == Type.AutoClose)
        {
            Invoke("OnAutoClose", AUTO_CLOSE_SECONDS);
        }
    }

    private static string DefaultConfirmText(Type type)
    {
        switch (type)
        {
            case Type.Reconnect:
                return "Reconnect";
            case Type.NoCloseGoForum:
                return "Go to Forum";
            default:
                return "OK";
        }
    }

    /// <summary>
    /// The forum button opens the forum and leaves the dialog up: that dialog can't be closed.
    /// </summary>
    public void OnConfirmButtonPress()
    {
        if (currentType == Type.NoCloseGoForum)
        {
            Application.OpenURL(Constants.DISCORD_URL);
            return;
        }
        GameDelegate callback = onConfirm;
        if (!keepOpenOnConfirm)
        {
            // Hiding before the callback lets a callback that calls ShowMessage keep its new
            // dialog up.
            Hide();
        }
        if (callback != null)
        {
            callback();
        }
    }

    public void OnCloseButtonPress()
    {
        GameDelegate callback = onClose;
        Hide();
        if (callback != null)
        {
            callback();
        }
    }

    private void OnAutoClose()
    {
        // After two seconds it acts like the close button, so onClose runs too.
        OnCloseButtonPress();
    }
}
