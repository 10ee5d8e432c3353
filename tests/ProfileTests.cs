/*
 * Drives the profile, portrait, settings and shop screens of a player already in Base, calling
 * their handlers directly and checking both the text on screen and the server's player record.
 * Each test starts from TestHost.Fresh, so PlayerPrefs, the game's static state and the server
 * data start empty. The local Start helper then brings one named player into Base with the entry
 * prompt closed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The profile, settings and shop screens.</summary>
public class ProfileTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this resets the game and the server before
    /// every test.
    /// </summary>
    public ProfileTests() { TestHost.Fresh(); }

    static BaseMenuManager Menus { get { return Host.assets.baseMenuManager; } }

    /// <summary>
    /// Zero hourly gold and xp keep the resource totals fixed, so later sums such as the shop's
    /// 5,000 plus 10,000 equal 15,000 hold exactly. setUp runs after that on the same server
    /// player, before the game starts.
    /// </summary>
    static ServerPlayer Start(System.Action<ServerPlayer> setUp = null)
    {
        ServerPlayer player = TestHost.StartPlayer("Lea", 1, p => { p.goldPerHour = p.xpPerHour = 0; setUp?.Invoke(p); });
        TestHost.ClosePrompt();
        return player;
    }


    [Fact]
    public void TheProfileShowsThePlayerAndTheMonDexOfObtainedMonsters()
    {
        ServerPlayer lea = Start(p => p.mondex = new SortedSet<int> { 2, 5 });
        PlayerProfileSubMenu profile = (PlayerProfileSubMenu)Menus.overlayMenu.subMenus[1];
        // With maintenance on, both buttons must end in the maintenance dialog. The two extra
        // frames give any late callback a chance to log a NullReferenceException before the check.
        TestHost.serverState.maintenance = true;
        profile.OnMondexButtonPress();
        profile.OnPlayerPortraitButtonPress();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.Contains("under maintenance"));
        PlayerLoop.RunFrames(2);
        Assert.DoesNotContain(Debug.messages, m => m.Contains("NullReferenceException"));
        TestHost.serverState.maintenance = false;

        profile.show();
        Assert.Equal(("Lea", GameUtil.FormatInteger(GameState.me.Power)), (profile.playerName.text, profile.combatPowerText.text));
        // createdAt is in Unix seconds, so the join date is its date in year-month-day form.
        Assert.Equal(System.DateTimeOffset.FromUnixTimeSeconds(lea.createdAt).ToString("yyyy-MM-dd"), profile.joinDate.text);

        profile.OnMondexButtonPress();
        MonDexMenu monDex = Menus.monDexMenu;
        TestHost.RunUntil(() => monDex.gameObject.activeSelf);
        // The cells are kept in a non-public dictionary keyed by monster id, which is read through
        // reflection.
        var cells = TestHost.Field<Dictionary<int, MonDexItem>>(monDex, "monDexItemHolder");
        // There is one cell per monster config (preloading gives six), whether obtained or not.
        // Only the ids in the player's mondex, here 2 and 5, can be pressed.
        Assert.Equal(6, cells.Count);
        Assert.Equal(new[] { 2, 5 }, cells.Where(c => c.Value.button.interactable).Select(c => c.Key).OrderBy(k => k));
        // Obtained monsters show their sprite untinted, while unobtained ones carry another color.
        Assert.Equal(Color.white, cells[5].monsterProfileSprite.color);
        Assert.NotEqual(Color.white, cells[1].monsterProfileSprite.color);
        Assert.Equal("#5", cells[5].monsterIndexNumberText.text);

        // Pressing a cell fills the showcase from monster 5's config: its name, index, story and
        // the icon for its type.
        cells[5].onPress();
        MonsterDexShowcase showcase = monDex.monsterDexShowcase;
        Assert.True(showcase.gameObject.activeSelf);
        Assert.Equal(("Gustwing", "#5", "It rides the storms it starts."), (showcase.monsterNameText.text, showcase.monsterIndexText.text, showcase.monsterStoryText.text));
        Assert.True(showcase.flyingIcon.gameObject.activeSelf && !showcase.meleeIcon.gameObject.activeSelf);
        monDex.onCloseMonsterShowcasePress();
        Assert.False(showcase.gameObject.activeSelf);
        Assert.True(monDex.gameObject.activeSelf);
    }

    [Fact]
    public void AnUnlockedPortraitBecomesThePlayersPortrait()
    {
        // Monster 3 in the mondex unlocks portrait 3. Portrait 0 is listed as well and is chosen
        // at first.
        ServerPlayer lea = Start(p => p.mondex = new SortedSet<int> { 3 });
        PlayerProfileSubMenu profile = (PlayerProfileSubMenu)Menus.overlayMenu.subMenus[1];
        profile.OnPlayerPortraitButtonPress();
        PlayerPortraitMenu portraits = Menus.playerPortraitMenu;
        TestHost.RunUntil(() => portraits.gameObject.activeSelf);
        var items = TestHost.Field<Dictionary<int, PlayerPortraitMenuItem>>(portraits, "portraitItemHolder");
        Assert.Equal(new[] { 0, 3 }, items.Keys.OrderBy(k => k));
        Assert.True(items[0].chosenImage.gameObject.activeSelf && !items[3].chosenImage.gameObject.activeSelf);

        // The mondex is cleared only on the server, so the client still lists portrait 3, and the
        // refusal shows that the unlock is checked there.
        lea.mondex.Clear();
        items[3].onPress();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.Contains("This portrait is locked."));
        // A refused change leaves the client's portrait id and the chosen marker on 0.
        Assert.Equal(0, GameState.me.playerPortraitId);
        Assert.True(items[0].chosenImage.gameObject.activeSelf);
        lea.mondex.Add(3);
        items[3].onPress();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text == "Profile image is changed.");
        // On success, the server record, the client state, the chosen marker and the overlay's
        // portrait sprite all switch to monster 3.
        Assert.Equal(3, lea.profileImageId);
        Assert.Equal(3, GameState.me.playerPortraitId);
        Assert.True(items[3].chosenImage.gameObject.activeSelf && !items[0].chosenImage.gameObject.activeSelf);
        Assert.Same(MonsterCollection.monsterConfigs[3].Portrait, Menus.overlayMenu.playerPortrait.sprite);
    }

    [Fact]
    public void SettingsTurnMusicAndSoundOffAndOnLinkFacebookAndOpenDiscord()
    {
        ServerPlayer lea = Start();
        SettingsSubMenu settings = (SettingsSubMenu)Menus.overlayMenu.subMenus[2];
        AudioSource music = Host.assets.baseProperties.currentScene.GetComponent<AudioPlayer>().musicSource;
        Assert.True(settings.musicToggle.isOn && settings.sfxToggle.isOn);
        Assert.True(music.isPlaying);
        Assert.Same(Host.assets.baseProperties.BGMAudioVariable.clip, music.clip);

        // Each toggle change is followed by a direct call to its handler.
        settings.musicToggle.isOn = false;
        settings.OnMusicToggleChange();
        settings.sfxToggle.isOn = false;
        settings.OnSfxToggleChange();
        PlayerLoop.RunFrame();
        Assert.False(music.isPlaying);
        // With sound effects off, showing a menu must add nothing to the list of played clips.
        AudioSource.played.Clear();
        Menus.pvpMenu.show();
        Assert.Empty(AudioSource.played);

        // Restart keeps the same PlayerPrefs file, so both toggles come back off and the music
        // stays silent, which shows the choices are stored there.
        TestHost.Restart();
        TestHost.StartGame();
        TestHost.RunUntilBase();
        settings = (SettingsSubMenu)Menus.overlayMenu.subMenus[2];
        music = Host.assets.baseProperties.currentScene.GetComponent<AudioPlayer>().musicSource;
        Assert.False(settings.musicToggle.isOn || settings.sfxToggle.isOn);
        Assert.False(music.isPlaying);
        settings.musicToggle.isOn = true;
        settings.OnMusicToggleChange();
        PlayerLoop.RunFrame();
        Assert.True(music.isPlaying);

        Assert.True(settings.fbButton.interactable);
        settings.OnFbButtonPressed();
        // The button turns off once the link completes. The server's link id then equals the
        // client's Facebook id, and the icon switches to its disabled sprite.
        TestHost.RunUntil(() => !settings.fbButton.interactable);
        Assert.Equal(GameState.me.facebookId.Value, lea.linkId);
        Assert.Equal("Successfully linked to Facebook", TestHost.Dialog.messageText.text);
        Assert.Same(settings.disabledFbButtonIcon, settings.fbButtonIcon.sprite);

        settings.OnDiscordButtonPressed();
        settings.OnBugReportButtonPressed();
        // The Discord button and the bug report button both open the same Discord address.
        Assert.Equal(new[] { Constants.DISCORD_URL, Constants.DISCORD_URL }, Application.openedUrls);
    }

    [Fact]
    public void TheShopSellsPackagesForGemsButTheStoreTakesNoPayment()
    {
        Start();
        PurchaseMenu shop = Menus.purchaseMenu;
        Menus.ShowGoldTab();
        Assert.True(shop.goldTab.gameObject.activeSelf && !shop.xpTab.gameObject.activeSelf);
        PurchaseButton small = shop.goldTab.purchaseButtons[0], large = shop.goldTab.purchaseButtons[1];
        Assert.Equal(("10,000", "50"), (small.titleText.text, small.priceText.text));

        small.OnClicked();
        Assert.Equal("Buy 10,000 gold for 50 gems", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnConfirmButtonPress();
        // A new player starts with 5,000 gold and 100 gems, so this purchase leaves 15,000 gold
        // and 50 gems.
        TestHost.RunUntil(() => Menus.resourceMenu.goldResourceBar.resourceText.text == "15,000" && Menus.resourceMenu.gemResourceBar.resourceText.text == "50");

        // With 50 gems left, the second package switches the shop from the gold tab to the gem
        // tab.
        large.OnClicked();
        Assert.True(shop.gemTab.gameObject.activeSelf && !shop.goldTab.gameObject.activeSelf);
        GemButton gems = shop.gemTab.gemButtons[0];
        Assert.Equal("$0.99", gems.priceText.text);
        gems.OnClicked();
        // Ten frames pass after the gem package is pressed, yet the gem count stays at 50.
        PlayerLoop.RunFrames(10);
        Assert.Equal(50, GameState.me.Gem);

        Menus.ShowEnergyTab();
        EnergyPurchaseTab energy = shop.energyTab;
        Assert.Equal(("Watch Ads (5/5)", "5"), (energy.energyVideoText.text, energy.energyVideoAmount.text));
        // The client still shows 5/5. Setting the server count to 1 means this one video uses the
        // last view.
        TestHost.serverState.FindPlayer("Lea").remainingEnergyVideoCount = 1;
        energy.OnEnergyVideoButtonClicked();
        // One video adds 5 energy to the starting 20. The label and the button then follow the
        // server's new count of 0.
        TestHost.RunUntil(() => GameState.me.Energy == 25);
        Assert.Equal("Watch Ads (0/5)", energy.energyVideoText.text);
        Assert.False(energy.energyVideoButton.interactable);
    }
}
