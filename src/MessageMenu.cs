/*
 * Lists the player's server-side messages. LoadMessages posts the access token to
 * playerMessages/list with a retry delegate. The response handler clears the overlay badge, reuses
 * or instantiates one MessagePanel per message, and then shows the menu. The panel pool starts
 * with the prefab object itself and only grows. OnDeleteMessage lets panels report a deletion so
 * the empty-list text is refreshed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MessageMenu : SubMenu
{
    public Transform messagePanelContainer;
    public MessagePanel messagePanelPrefab;
    public Text noMessageText;

    List<MessagePanel> messagePanels;

    public override void init()
    {
        base.init();

        // The prefab object itself is treated as the first pooled panel, shown and filled like the
        // clones made from it.
        messagePanels = new List<MessagePanel>() { messagePanelPrefab };
    }

    public void LoadMessages()
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);

        GameDelegate callServerWithRetryFunc = null;
        // The delegate refers to itself so NetworkManager.ErrorResponse can run the same request
        // again. It is declared as null first because a lambda cannot use a variable inside that
        // variable's own initializer.
        callServerWithRetryFunc = delegate ()
        {
            NetworkManager.CreatePost("playerMessages/list", form, null, callServerWithRetryFunc)
                .Subscribe(
                xs =>
                {
                    LoadMessagesRes(xs);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    void LoadMessagesRes(string res)
    {
        MessageDialogue.Hide();

        (currentMenuManager as BaseMenuManager).overlayMenu.ShowMessageButtonNotification(false);

        SimpleJSON.JSONNode jsonNode = NetworkManager.DeserializeJson(res);
        // If parsing fails, the old panels stay as they were and the menu is not shown.
        if (jsonNode == null) return;
        SimpleJSON.JSONArray messages = jsonNode["player_messages"] as SimpleJSON.JSONArray;

        //Turn existing message panel off first.
        for (int i = 0; i < messagePanels.Count; i++)
        {
            messagePanels[i].gameObject.SetActive(false);
        }

        //We are going to reuse all message panels.
        for (int i = 0; i < messages.Count; i++)
        {
            MessagePanel messagePanel;
            if (i < messagePanels.Count)
            {
                messagePanel = messagePanels[i];
            }
            else
            {
                // Need more message panels.
                messagePanel = Instantiate(messagePanelPrefab, messagePanelContainer);
                messagePanels.Add(messagePanel);
            }

            messagePanel.gameObject.SetActive(true);
            messagePanel.Init(this, messages[i]);
        }

        if (messages.Count > 0)
        {
            noMessageText.gameObject.SetActive(false);
        }
        else
        {
            noMessageText.gameObject.SetActive(true);
        }

        show();
    }

    public void OnDeleteMessage()
    {
        bool hasMessages = false;
        // Any panel that is still active counts as a message; a panel hidden by deletion, claiming
        // or expiry does not.
        for (int i = 0; i < messagePanels.Count; i++)
        {
            if (messagePanels[i].gameObject.activeSelf)
            {
                hasMessages = true;
            }
        }
        noMessageText.gameObject.SetActive(!hasMessages);
    }
}
