/*
 * Shows one server message. Init stores the JSON node, sets the read state, text and expiry, and
 * picks the claim or delete button and reward icon from message_type. Update refreshes the
 * countdown each frame and hides the panel once it expires. Delete and claim post the message id
 * with the player token, retrying through the same self-referencing delegate pattern. On success
 * the panel hides itself. Delete also tells the owning MessageMenu to refresh its empty-list text,
 * while claim pushes the new gold, xp or gem totals into GameState.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MessagePanel : MonoBehaviour
{
	// Update is called once per frame
	void Update ()
    {
        // Runs every frame while the panel is active, so the expiry text tracks
        // GameState.serverTime and the panel hides itself as soon as time runs out.
        SetExpireAtText();
    }

    void SetExpireAtText()
    {
        try
        {
            // Example: expire_at_unix 1000 with server time 940 gives 60 seconds left. At 1000 or
            // later, timeLeft is 0 or less and the panel deactivates, which also stops further
            // Update calls.
            int timeLeft = jsonNode["expire_at_unix"].AsInt - GameState.serverTime;
            if (timeLeft > 0)
            {
                expireAtText.text = GameUtil.ConvertToHMS(timeLeft, true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        catch (System.Exception)
        {
            expireAtText.text = jsonNode["expire_at"];
        }
    }

    [Header("Ui")]
    public GameObject readImage;
    public GameObject unreadImage;
    public Text messageText;
    public Text expireAtText;

    MessageMenu messageMenu;

    [Header("Reward")]
    public GameObject rewardBg;
    public Image rewardImage;
    public Text rewardCount;

    [Header("Buttons")]
    public Button claimButton;
    public Button deleteButton;

    SimpleJSON.JSONNode jsonNode;

    public void Init(MessageMenu messageMenu, SimpleJSON.JSONNode jsonNode)
    {
        this.messageMenu = messageMenu;
        this.jsonNode = jsonNode;

        // Only an is_read value of 1 counts as read; any other value shows the unread image.
        if (jsonNode["is_read"].AsInt == 1)
        {
            readImage.SetActive(true);
            unreadImage.SetActive(false);
        }
        else
        {
            readImage.SetActive(false);
            unreadImage.SetActive(true);
        }

        messageText.text = jsonNode["message"];

        SetExpireAtText();

        string imagePath = null;

        // gold, xp and gem messages carry a reward to claim and get no delete button; every other
        // type has no reward and shows only a delete button.
        switch (jsonNode["message_type"].Value)
        {
            case "gold":
                claimButton.gameObject.SetActive(true);
                deleteButton.gameObject.SetActive(false);
                imagePath = "Textures/Gold";
                break;
            case "xp":
                claimButton.gameObject.SetActive(true);
                deleteButton.gameObject.SetActive(false);
                imagePath = "Textures/Exp_Orb";
                break;
            case "gem":
                claimButton.gameObject.SetActive(true);
                deleteButton.gameObject.SetActive(false);
                imagePath = "Textures/Gem";
                break;
            default:
                claimButton.gameObject.SetActive(false);
                deleteButton.gameObject.SetActive(true);
                break;
        }

        // imagePath stays null only in the default case, so the reward badge is hidden exactly for
        // messages without a reward.
        if (imagePath == null)
        {
            rewardBg.SetActive(false);
        }
        else
        {
            rewardImage.sprite = GameState.LoadSprite(imagePath);
            // The reward amount comes from the message's data field; for example, data 1500 is
            // shown through GameUtil.FormatInteger after an x prefix.
            rewardCount.text = string.Format("x{0}", GameUtil.FormatInteger(jsonNode["data"].AsInt));
            rewardBg.SetActive(true);
        }
    }

    public void OnDeleteButtonClick()
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("id", jsonNode["id"].AsInt);

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate ()
        {
            NetworkManager.CreatePost("playerMessages/delete", form, null, callServerWithRetryFunc)
                .Subscribe(
                xs =>
                {
                    OnDeleteMessageRes(xs);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    void OnDeleteMessageRes(string res)
    {
        MessageDialogue.Hide();

        SimpleJSON.JSONNode jsonNode = NetworkManager.DeserializeJson(res);
        // If parsing fails, the panel stays visible and the menu is not notified.
        if (jsonNode == null) return;

        // The panel hides before notifying the menu because OnDeleteMessage counts active panels
        // and would otherwise still count this one.
        gameObject.SetActive(false);
        messageMenu.OnDeleteMessage();
    }

    public void OnClaimButtonClick()
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("id", jsonNode["id"].AsInt);

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate ()
        {
            NetworkManager.CreatePost("playerMessages/claim", form, null, callServerWithRetryFunc)
                .Subscribe(
                xs =>
                {
                    OnClaimMessageRes(xs);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    void OnClaimMessageRes(string res)
    {
        MessageDialogue.Hide();

        SimpleJSON.JSONNode jsonNode = NetworkManager.DeserializeJson(res);
        if (jsonNode == null) return;

        SimpleJSON.JSONNode player = jsonNode["player"];
        SimpleJSON.JSONNode claimData = jsonNode["claim_data"];

        // Only resources listed in claim_data are updated. Each one takes the player's new total
        // from the player node rather than adding the claimed amount.
        if (claimData["gold"] != null)
        {
            int gold = player["gold"].AsInt;
            GameState.me.UpdateGold(gold, transform);
        }
        if (claimData["xp"] != null)
        {
            int xp = player["xp"].AsInt;
            GameState.me.UpdateXp(xp, transform);
        }
        if (claimData["gem"] != null)
        {
            int gem = player["gem"].AsInt;
            GameState.me.UpdateGem(gem, transform);
        }

        gameObject.SetActive(false);
    }
}
