/*
 * A resource-package button paid for with gems. Init reads the package from
 * Constants.RESOURCE_PACKAGES to label its count and cost. A click compares the cost with the
 * player's gems: it raises insufficientGemEvent when the player is short, and otherwise asks for
 * confirmation and then posts the purchase. The reply updates whichever resources the server
 * returned and then notifies the owning PurchaseTab.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PurchaseButton : MonoBehaviour {
    public string productId;

    public Text titleText;
    public Text priceText;

    [SerializeField] private PurchaseTab purchaseTab;
    
    /// <summary>
    /// Raised in place of the confirm dialog when the cost is more than the player's gems; handlers
    /// are wired in the Inspector.
    /// </summary>
    [Header("Events")]
    public UnityEvent insufficientGemEvent;

    public void Init() {
        var package = Constants.RESOURCE_PACKAGES[productId];
        if (package != null) {
            // Only the first item of the package is labelled.
            titleText.text = GameUtil.FormatInteger(package["items"][0]["count"].AsInt);
            priceText.text = GameUtil.FormatInteger(package["cost"].AsInt);
        }
    }

    public void OnClicked() {
        var package = Constants.RESOURCE_PACKAGES[productId];

        // Cost 100 against 100 gems passes, and 101 raises the event; the check is made against
        // Gem whatever the package's currency field says.
        if (package["cost"].AsInt > GameState.me.Gem) {
            insufficientGemEvent.Invoke();
        }
        else {
            var message = string.Format("Buy {0} {1} for {2} {3}",
                GameUtil.FormatInteger(package["items"][0]["count"].AsInt),
                package["items"][0]["item_type"].Value,
                package["cost"].AsInt,
                package["currency"].Value);

            // BuyResource runs only if the player confirms the dialog.
            MessageDialogue.ShowMessage(message, MessageDialogue.Type.Confirm, BuyResource);
        }
    }

    private void BuyResource() {
        var form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("product_id", productId);

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate() {
            NetworkManager.CreatePost("purchases/buyResourcePackages", form, null, callServerWithRetryFunc)
                .Subscribe(
                    xs => { BuyResourceRes(xs); },
                    ex => { NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex); });
        };
        callServerWithRetryFunc();
    }

    private void BuyResourceRes(string res) {
        MessageDialogue.Hide();

        var json = NetworkManager.DeserializeJson(res);
        if (json == null) {
            return;
        }

        // Each resource is updated only when the server returns it, so a package that changes one
        // resource leaves the others alone.
        if (json["player"] != null) {
            if (json["player"]["gold"] != null) {
                GameState.me.UpdateGold(json["player"]["gold"].AsInt, transform);
            }

            if (json["player"]["xp"] != null) {
                GameState.me.UpdateXp(json["player"]["xp"].AsInt, transform);
            }

            if (json["player"]["gem"] != null) {
                GameState.me.UpdateGem(json["player"]["gem"].AsInt, transform);
            }

            if (json["player"]["energy"] != null) {
                GameState.me.UpdateEnergy(json["player"]["energy"].AsInt, transform);
                // An energy change also takes the server's regen start time.
                GameState.me.EnergyRegenStartTime = json["player"]["energy_regen_start_time"].AsInt;
            }
        }

        // Called after the updates, so the tab (for example EnergyPurchaseTab's resume callback)
        // sees the new state.
        purchaseTab.OnPurchasedResource(productId);
    }
}
