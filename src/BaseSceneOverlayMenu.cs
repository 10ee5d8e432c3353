/*
 * Drives the base scene's always-visible overlay. On init it prepares the shield bar, hides the
 * message badge, fills in combat power and shows itself with the player's portrait. Every frame,
 * Update polls shared game state and IntVariable assets to toggle the shield bar, the gold and
 * exp-orb notifications and the combat button glow. Each object is only changed when its wanted
 * state differs from its current one. Button handlers reach other menus and the resource
 * generators through currentMenuManager cast to BaseMenuManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseSceneOverlayMenu : Menu
{
    public ShieldBar shieldBar;

    public Text combatPowerText;

    public GameObject goldNotificationGO;
    public GameObject expOrbNotificationGO;

    public IntVariable generatedGold;
    public IntVariable generatedGoldCapacity;
    public IntVariable generatedExpOrb;
    public IntVariable generatedExpOrbCapacity;

    public Image playerPortrait;

    public ButtonGlow combatButtonGlow;

    [Header("Message Button")]
    public GameObject messageButtonNotification;

    public override void init()
    {
        base.init();
        // Keeps this overlay from being removed from the menu stack, so it stays beneath the other
        // menus.
        canRemoveFromMenuStack = false;
        shieldBar.Init();    
        messageButtonNotification.SetActive(false);
        // Passing null is fine because OnPowerUpdate ignores its argument; this fills the power
        // text once before any power update arrives.
        OnPowerUpdate(null);
        show();
    }

    public override void show()
    {
        base.show();
        setPlayerProfileImage();
    }

    public void onFindMatchButtonPress()
    {
        (currentMenuManager as BaseMenuManager).pvpMenu.findMatch();
    }

    public void ShowMessageButtonNotification(bool isShow)
    {
        messageButtonNotification.SetActive(isShow);
    }

    void Update()
    {
        expOrbNotificationUpdateProcess();
        shieldBarUpdateProcess();
        goldNotificationUpdateProcess();
        CombatButtonGlowProcess();
    }

    /// <summary>
    /// fromObject is unused; the text always reflects GameState.me.Power at the moment of the call.
    /// </summary>
    public void OnPowerUpdate(Transform fromObject)
    {
        combatPowerText.text = GameUtil.FormatInteger(GameState.me.Power);
    }

    void shieldBarUpdateProcess()
    {
        if (GameState.me.IsShieldActive())
        {
            if (!shieldBar.gameObject.activeSelf)
            {
                shieldBar.gameObject.SetActive(true);
            }

            shieldBar.updateMethod();
        }
        else
        {
            if (shieldBar.gameObject.activeSelf)
            {
                shieldBar.gameObject.SetActive(false);
            }
        }
    }



    void goldNotificationUpdateProcess()
    {

        // The notification appears once generated gold passes half of capacity. Integer division
        // rounds down, so with capacity 101 the threshold is 50: 51 gold shows the notification
        // and 50 hides it.
        if (generatedGold.Value > (generatedGoldCapacity.Value / 2))
        {
            if (!goldNotificationGO.activeSelf)
            {
                goldNotificationGO.SetActive(true);
            }
        }
        else
        {
            if (goldNotificationGO.activeSelf)
            {
                goldNotificationGO.SetActive(false);
            }
        }
    }

    void expOrbNotificationUpdateProcess()
    {
        // Same half-capacity rule as gold; for example, capacity 40 shows the notification from 21
        // orbs upward.
        if (generatedExpOrb.Value > (generatedExpOrbCapacity.Value / 2))
        {
            if (!expOrbNotificationGO.activeSelf)
            {
                expOrbNotificationGO.SetActive(true);
            }
        }
        else
        {
            if (expOrbNotificationGO.activeSelf)
            {
                expOrbNotificationGO.SetActive(false);
            }
        }
    }
    

    /// <summary>
    /// The glow stays on while the player has any energy; Display is only called when the glow's
    /// enabled flag disagrees with the energy state.
    /// </summary>
    void CombatButtonGlowProcess()
    {
        if (GameState.me.Energy > 0)
        {
            if (!combatButtonGlow.enabled)
            {
                combatButtonGlow.Display(true);
            }
        }
        else
        {
            if (combatButtonGlow.enabled)
            {
                combatButtonGlow.Display(false);
            }
        }
    }

    public void onGoldNotificationPress()
    {
        (currentMenuManager as BaseMenuManager).sceneProperties.goldGenerator.OnTap();
    }

    public void onXpNotificationPress()
    {
        (currentMenuManager as BaseMenuManager).sceneProperties.xpGenerator.OnTap();
    }

    public void setPlayerProfileImage()
    {
        playerPortrait.sprite = GameState.PortraitImage(GameState.me.playerPortraitId);
    }
}
