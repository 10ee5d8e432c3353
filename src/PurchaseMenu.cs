/*
 * Shop menu with four tabs: gold, xp, gem and energy. init builds lookups from GameResource to
 * each tab, its tab button and its glow, then initializes the tabs. The gem tab is initialized
 * only once the IAP store controller exists. ShowTab shows the menu and activates the chosen tab
 * while hiding the others. hide clears the energy tab's callback so a later visit does not resume
 * a stale action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using SimpleJSON;

public class PurchaseMenu : Menu {
    public PurchaseTab goldTab;
    public PurchaseTab xpTab;
    public PurchaseTab gemTab;
    public EnergyPurchaseTab energyTab;

    public PurchaseMenuTabButton goldTabButton;
    public PurchaseMenuTabButton expTabButton;
    public PurchaseMenuTabButton gemTabButton;
    public PurchaseMenuTabButton energyTabButton;

    public ButtonGlow goldTabButtonGlow;
    public ButtonGlow expTabButtonGlow;
    public ButtonGlow gemTabButtonGlow;
    public ButtonGlow energyTabButtonGlow;

    /// <summary>
    /// The three dictionaries share the same four keys so ShowTab can index them together; they are
    /// null until init runs.
    /// </summary>
    private Dictionary<GameResource, PurchaseTab> purchaseTabs;
    private Dictionary<GameResource, PurchaseMenuTabButton> purchaseTabButtons;
    private Dictionary<GameResource, ButtonGlow> purchaseTabButtonGlows;

    public override void init() {
        base.init();

        purchaseTabs = new Dictionary<GameResource, PurchaseTab> {
            {GameResource.Gold, goldTab},
            {GameResource.Xp, xpTab},
            {GameResource.Gem, gemTab},
            {GameResource.Energy, energyTab}
        };

        purchaseTabButtons = new Dictionary<GameResource, PurchaseMenuTabButton> {
            {GameResource.Gold, goldTabButton},
            {GameResource.Xp, expTabButton},
            {GameResource.Gem, gemTabButton},
            {GameResource.Energy, energyTabButton}
        };

        purchaseTabButtonGlows = new Dictionary<GameResource, ButtonGlow> {
            {GameResource.Gold, goldTabButtonGlow},
            {GameResource.Xp, expTabButtonGlow},
            {GameResource.Gem, gemTabButtonGlow},
            {GameResource.Energy, energyTabButtonGlow}
        };

        goldTab.Init();
        xpTab.Init();
        InitGemTab();
        energyTab.Init();
    }

    /// <summary>
    /// Does nothing while m_StoreController is null; being public, it can be called again later to
    /// set up the gem tab.
    /// </summary>
    public void InitGemTab() {
        if (IapManager.Instance.m_StoreController != null) {
            gemTab.Init();
        }
    }

    public override void hide() {
        base.hide();
        // A pending action such as PvpMenu's combat start is dropped if the menu closes before
        // energy is recovered.
        energyTab.onRecoverEnergyCallback = null;
    }

    private void ShowTab(GameResource resource) {
        // The menu is shown before the tab states are set.
        show();

        var keyList = new List<GameResource>(purchaseTabs.Keys);
        for (int i = 0; i < keyList.Count; i++) {
            if (resource == keyList[i]) {
                // Only the selected tab gets Show, which refreshes its contents, such as the
                // energy video row; the others are just deactivated.
                purchaseTabs[keyList[i]].Show();
                purchaseTabButtons[keyList[i]].setBgActive(true);
                purchaseTabButtonGlows[keyList[i]].Display(true);
            }
            else {
                purchaseTabs[keyList[i]].gameObject.SetActive(false);
                purchaseTabButtons[keyList[i]].setBgActive(false);
                purchaseTabButtonGlows[keyList[i]].Display(false);
            }
        }
    }

    public void ShowGoldTab() {
        ShowTab(GameResource.Gold);
    }

    public void ShowXpTab() {
        ShowTab(GameResource.Xp);
    }

    public void ShowGemTab() {
        ShowTab(GameResource.Gem);
    }

    public void ShowEnergyTab() {
        ShowTab(GameResource.Energy);
    }
}
