/*
 * Extends the shared purchase tab with a rewarded-video row that restores energy. Show refreshes
 * that row from GameState. A click plays an ad when one is ready. When the ad finishes, control
 * either goes to a caller-supplied callback, or the hashed video key is posted to the server,
 * whose reply updates energy and the video counters before the row is redrawn. The same callback
 * also fires after the first package in purchaseButtons is bought, so a waiting action can resume.
 */
using System;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class EnergyPurchaseTab : PurchaseTab {
    [Header("Video Energy")]
    public Button energyVideoButton;
    public Text energyVideoText;
    public Text energyVideoAmount;

    /// <summary>
    /// Set by a caller that is waiting for energy, such as PvpMenu before a combat, and cleared by
    /// PurchaseMenu.hide.
    /// </summary>
    public GameDelegate onRecoverEnergyCallback;

    public override void Show() {
        base.Show();
        SetEnergyVideoUi();
    }

    public void OnEnergyVideoButtonClicked() {
        if (VideoAdsManager.IsReady()) {
            VideoAdsManager.ShowAds(OnWatchAdsGainEnergy);
        }
        else {
            // The Retry button re-enters this same method, so the readiness check repeats until an
            // ad is ready or the player declines.
            MessageDialogue.ShowMessage("No ads are available at the moment. Want to retry?",
                MessageDialogue.Type.Confirm, OnEnergyVideoButtonClicked, null, false, "Retry");
        }
    }

    private void SetEnergyVideoUi() {
        energyVideoAmount.text = Constants.ENERGY_VIDEO_RECOVER_AMOUNT.ToString();
        // The label shows the remaining count over the limit, so with 2 left of a limit of 5 it
        // reads "Watch Ads (2/5)".
        energyVideoText.text = string.Format("Watch Ads ({0}/{1})", GameState.me.RemainingEnergyVideoCount,
            Constants.ENERGY_VIDEO_LIMIT);

        if (GameState.me.CanWatchEnergyVideo()) {
            energyVideoButton.interactable = true;
        }
        else {
            energyVideoButton.interactable = false;
        }
    }

    private void OnWatchAdsGainEnergy() {
        // With a callback set, this tab skips the server call and leaves videoKey in place;
        // PvpMenu.OnConfirmStartCombat then sends the hashed key with combats/start and clears it.
        if (onRecoverEnergyCallback != null) {
            onRecoverEnergyCallback();
        }
        else {
            var encryptedVideoKey = GameUtil.SHA256HexHashString(GameState.me.videoKey);
            // The raw key is cleared before the request so it is sent only once; the hashed copy
            // stays in the form, which every retry reuses.
            GameState.me.videoKey = null;

            var form = new WWWForm();
            form.AddField("player_token", GameState.me.GameAccessToken);
            form.AddField("encrypted_video_key", encryptedVideoKey);

            GameDelegate callServerWithRetryFunc = null;
            // The delegate refers to itself so that CreatePost and ErrorResponse can rerun the
            // same request with the same form.
            callServerWithRetryFunc = delegate() {
                NetworkManager.CreatePost("players/gainEnergyWithAds", form, null, callServerWithRetryFunc)
                    .Subscribe(
                        xs => { OnWatchAdsGainEnergyRes(xs); },
                        ex => { NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex); });
            };
            callServerWithRetryFunc();
        }
    }

    private void OnWatchAdsGainEnergyRes(string res) {
        MessageDialogue.Hide();

        var json = NetworkManager.DeserializeJson(res);
        if (json == null) {
            return;
        }

        // Each field is read from the server's player object, and SimpleJSON's AsInt gives 0 for a
        // field that is missing.
        GameState.me.UpdateEnergy(json["player"]["energy"].AsInt, energyVideoButton.transform);
        GameState.me.EnergyRegenStartTime = json["player"]["energy_regen_start_time"].AsInt;
        GameState.me.RemainingEnergyVideoCount = json["player"]["remaining_energy_video_count"].AsInt;
        GameState.me.LastEnergyVideoUnix = json["player"]["last_energy_video_unix"].AsInt;

        SetEnergyVideoUi();
    }

    public override void OnPurchasedResource(string productId) {
        base.OnPurchasedResource(productId);

        // Only the product of the first purchase button resumes the waiting action; other packages
        // just run the base handling.
        if (productId == purchaseButtons[0].productId && onRecoverEnergyCallback != null) {
            onRecoverEnergyCallback();
        }
    }
}
