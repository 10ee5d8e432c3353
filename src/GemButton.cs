/*
 * Shows a real-money gem product's localized price from the IAP store controller and starts the
 * store purchase through IapManager when clicked.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class GemButton : MonoBehaviour {
    public string productId;

    public Text titleText;
    public Text priceText;

    public void Init() {
        var product = IapManager.Instance.m_StoreController.products.WithID(productId);
        // If the store has no product with this id, the price text keeps whatever it showed
        // before.
        if (product != null) {
            priceText.text = "$" + product.metadata.localizedPriceString;
        }
    }

    public void OnClicked() {
        IapManager.Instance.PurchaseItem(productId);
    }
}
