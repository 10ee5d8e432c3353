using System.Collections.Generic;
using UnityEngine;

public class PurchaseTab : MonoBehaviour {
    #region INSPECTOR CONFIG

    public List<PurchaseButton> purchaseButtons;
    public List<GemButton> gemButtons;

    #endregion

    #region MANAGEMENT METHODS

    /// <summary>
    /// Calls Init on every purchase button first, then every gem button, in list order; both lists
    /// must be assigned, or this throws before later buttons are initialized.
    /// </summary>
    public virtual void Init() {
        // Init all buttons
        for (int i = 0; i < this.purchaseButtons.Count; ++i) {
            this.purchaseButtons[i].Init();
        }
        for (int i = 0; i < this.gemButtons.Count; ++i) {
            this.gemButtons[i].Init();
        }
    }

    /// <summary>
    /// Does nothing here; subclasses override it to react to a purchased product id.
    /// </summary>
    public virtual void OnPurchasedResource(string productId) {}

    public virtual void Show() {
        // Activating the GameObject also enables this tab's active child buttons.
        this.gameObject.SetActive(true);
    }

    #endregion
}
