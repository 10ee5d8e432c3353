/*
 * Settings panel that stores the music and sound-effect switches as 1 or 0 on GameState.me and
 * links the account to Facebook. Linking runs FbManager.FbInit behind a loading dialogue. On
 * success it posts the stored Facebook id, token, name and email with the player token to
 * players/linkGame. On a good reply it disables the link button for good. The button starts
 * interactable only while facebookId holds null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Analytics;

using SimpleJSON;
using UniRx;

public class SettingsSubMenu : SubMenu
{
        [Header("Ui")]
        public Button fbButton;
        public Image fbButtonIcon;
        public Toggle musicToggle;
        public Toggle sfxToggle;

        [Header("Sprites")]
        public Sprite interactableFbButtonIcon;
        public Sprite disabledFbButtonIcon;

        [Header("Variables")]
        public StringVariable facebookId;
        public StringVariable facebookTokenForBusiness;
        public StringVariable facebookName;
        public StringVariable facebookEmail;

        [Header("Events")]
        public UnityEvent musicIsOnToggleEvent;

        //============================================================
        // Public Functions
        //============================================================
        public override void init()
        {
            // base.init runs first; the button and toggles are then set from the current state.
            base.init();

            // initialize fb btn
            EnableFbButton(facebookId.Value == null);

            // make toggle reflect its values accordingly
            musicToggle.isOn = (GameState.me.MusicIsOn == 1);
            // The stored flags are ints, and only 1 counts as on, so any other value shows the
            // toggle off.
            sfxToggle.isOn = (GameState.me.SfxIsOn == 1);
        }

        public void OnMusicToggleChange()
        {
            // The flag is written before the event fires, so listeners read the new MusicIsOn
            // value.
            GameState.me.MusicIsOn = (musicToggle.isOn == true) ? 1 : 0;
            musicIsOnToggleEvent.Invoke();
        }

        public void OnSfxToggleChange()
        {
            GameState.me.SfxIsOn = (sfxToggle.isOn == true) ? 1 : 0;
        }

        public void OnFbButtonPressed()
        {
            // The Loading dialogue stays up until LinkGameRes or OnFbInitCancel hides it, or
            // OnFbInitFail replaces it with a closable message.
            MessageDialogue.ShowMessage("Loading...", MessageDialogue.Type.Loading, null, null, false, null, null);
            FbManager.Instance.FbInit(OnFbInitSuccess, OnFbInitCancel, OnFbInitFail);
        }

        public void OnDiscordButtonPressed()
        {
            Application.OpenURL(Constants.DISCORD_URL);
        }

        public void OnBugReportButtonPressed()
        {
            Application.OpenURL(Constants.DISCORD_URL);
        }

        //============================================================
        // Private Functions
        //============================================================
        private void EnableFbButton(bool isEnable)
        {
            // The icon sprite follows the interactable flag, so the button also looks disabled
            // when it cannot be pressed.
            fbButton.interactable = isEnable;

            if (isEnable)
            {
                fbButtonIcon.sprite = interactableFbButtonIcon;
            }

            else
            {
                fbButtonIcon.sprite = disabledFbButtonIcon;
            }
        }

        private void OnFbInitSuccess()
        {
            WWWForm form = new WWWForm();

            form.AddField ("player_token", GameState.me.GameAccessToken);
            form.AddField ("link_platform", "FB");
            form.AddField ("link_id", facebookId.Value);
            form.AddField ("link_token", facebookTokenForBusiness.Value);
            form.AddField ("link_name", facebookName.Value);
            form.AddField ("link_email", facebookEmail.Value);
            // platform_name carries the graphics device name, not an OS name.
            form.AddField ("platform_name", SystemInfo.graphicsDeviceName);

            // The delegate is declared as null first because a C# lambda cannot use a local inside
            // that local's own initializer. The delegate then hands itself to ErrorResponse, so a
            // failed post can be sent again with the same form.
            GameDelegate callServerWithRetryFunc = null;
            callServerWithRetryFunc = delegate()
            {
                NetworkManager.CreatePost ("players/linkGame", form, null, null, true).Subscribe(
                    delegate(string res)
                    {
                        LinkGameRes(res);
                    },
                    delegate (Exception ex)
                    {
                        NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                    });
            };

            callServerWithRetryFunc();
        }

        private void OnFbInitCancel()
        {
            MessageDialogue.Hide();
        }

        private void OnFbInitFail(object failure)
        {
            // failure is cast straight to string, so a non-string failure object throws here.
            MessageDialogue.ShowMessage((string) failure, MessageDialogue.Type.Close, null, null, false, null, null);
        }

        private void LinkGameRes(string res)
        {
            MessageDialogue.Hide();

            // When DeserializeJson returns null, the method stops with the dialogue already hidden
            // and the button left unchanged.
            JSONNode result = NetworkManager.DeserializeJson(res, true);
            if (result == null)
            {
                return;
            }

            // disable fb btn since we have link it
            EnableFbButton(false);
            MessageDialogue.ShowMessage("Successfully linked to Facebook", MessageDialogue.Type.AutoClose, null, null, false, null, null);
        }
}
