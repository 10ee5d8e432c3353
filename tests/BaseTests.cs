using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The Base scene: the base itself, resources, generators, caves, the tutorial, the camera, messages, idle and back.</summary>
public class BaseTests
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so each test starts from the state
    /// TestHost.Fresh leaves rather than from the previous test's objects.
    /// </summary>
    public BaseTests() { TestHost.Fresh(); }

    static CaveManager Caves { get { return Host.assets.caveManager; } }
    static BaseMenuManager Menus { get { return Host.assets.baseMenuManager; } }

    /// <summary>
    /// With both hourly rates at zero, Gold and Orbs move only through what a test does, which is
    /// what lets later asserts compare exact totals such as 6,600 or 11,000.
    /// </summary>
    static void NoGeneration(ServerPlayer p) { p.goldPerHour = p.xpPerHour = 0; }

    static void CloseDialog()
    {
        TestHost.ClosePrompt();
        // At the default fixedStep of 1/30 s, 60 frames give the closing of the dialog two
        // simulated seconds to finish before the test goes on.
        PlayerLoop.RunFrames(60);
    }

    [Fact]
    public void TheBaseIsBuiltFromThePlayersData()
    {
        long now = TestHost.serverState.Now;
        ServerPlayer server = TestHost.StartPlayer("Ann", 2, p =>
        {
            p.energy = 15;
            p.energyRegenStartTime = (int)now - 100;
            p.shieldEndTime = (int)now + 3600;
        });
        CloseDialog();

        Assert.Equal(2, Caves.caves.Count);
        Assert.Equal(6, Caves.monsters.Count);
        foreach (var pair in Caves.monsters)
        {
            // Monster keys are laid out three per cave: key k sits in cave k / 3 at slot k % 3, so
            // key 4 must hang under cave 1's reside point 1 and carry the id in that cave's slot
            // 1.
            Assert.Same(Caves.caves[pair.Key / 3].monsterResidePoints[pair.Key % 3], pair.Value.transform.parent);
            Assert.Equal(GameState.me.playerCaves[pair.Key / 3].slotMonsterIds[pair.Key % 3], pair.Value.playerMonsterData.id);
        }
        Assert.Equal(-5.6f, Caves.emptyCave.transform.position.y, 3);
        Assert.Equal(new Vector3(-1, 2.8f, -0.1f), Host.assets.baseProperties.goldGenerator.transform.position);
        Assert.NotNull(TestHost.Field<SurfaceObject>(Host.assets.baseProperties, "surfaceObject"));

        EnergyBar energy = Menus.resourceMenu.energyBar;
        Assert.Equal("15/20", energy.resourceText.text);
        Assert.True(energy.remainingTimeText.gameObject.activeSelf);
        // Energy regeneration started 100 seconds before the player was created, so the pattern
        // accepts either 07 or 08 minutes, leaving the exact seconds free.
        Assert.Matches(@"^0[78]:\d\d$", energy.remainingTimeText.text);
        ShieldBar shield = Menus.overlayMenu.shieldBar;
        Assert.True(shield.gameObject.activeSelf);
        // The shield ends 3600 seconds after the captured time, so the text is 01:00:00 if no
        // whole second has passed yet, or 59:ss otherwise.
        Assert.Matches(@"^(59:\d\d|01:00:00)$", shield.shieldTimeText.text);
        Assert.True(GameState.me.Power > 0);
        Assert.Equal(GameUtil.FormatInteger(GameState.me.Power), Menus.overlayMenu.combatPowerText.text);
        Assert.Same(GameState.PortraitImage(0), Menus.overlayMenu.playerPortrait.sprite);

        // A walking monster turns round at its cave's border.
        Monster monster = Caves.monsters[2];
        // Random movement is stopped and the monster made to face the positive direction, so only
        // VisualWalk moves it from x 0.7. The test then waits up to 200 frames for the turn at the
        // border and checks that x falls over the next 10 frames.
        monster.StopCoroutine(monster.randomMovementCoroutine);
        if (monster.CurrentDirection < 0) monster.Flip();
        monster.transform.localPosition = new Vector3(0.7f, 0, 0);
        monster.VisualWalk();
        TestHost.RunUntil(() => monster.CurrentDirection < 0, 200);
        float x = monster.transform.position.x;
        PlayerLoop.RunFrames(10);
        Assert.True(monster.transform.position.x < x);
    }

    [Fact]
    public void ResourcesGeneratedWhileAwayAreDoubledByWatchingAnAd()
    {
        TestHost.StartPlayer("Bea", 1, p => { NoGeneration(p); p.generatedGold = 800; p.generatedXp = 300; });
        TestHost.RunUntil(() => MessageDialogue.isActive);
        Assert.StartsWith("You generated 800 Gold and 300 Orbs while you were away.", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnConfirmButtonPress();

        // Confirming the away dialog doubles the generated amounts. Starting from the 5,000 Gold
        // and Orbs the other tests show, 800 gives 5,000 + 1,600 = 6,600 and 300 gives 5,000 + 600
        // = 5,600. The server's pending gold must then read 0.
        TestHost.RunUntil(() => Menus.resourceMenu.goldResourceBar.resourceText.text == "6,600" && Menus.resourceMenu.xpResourceBar.resourceText.text == "5,600");
        Assert.Equal((6600, 5600), (GameState.me.Gold, GameState.me.Xp));
        Assert.Equal(0, TestHost.serverState.FindPlayer("Bea").generatedGold);

        // Restarting with ads unsupported brings the same away dialog back; confirming it now
        // gives the no-ads retry prompt instead of collecting.
        TestHost.Restart();
        UnityEngine.Advertisements.Advertisement.isSupported = false;
        TestHost.StartGame();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.StartsWith("You generated"));
        TestHost.Dialog.OnConfirmButtonPress();
        Assert.Equal("No ads are available at the moment. Want to retry?", TestHost.Dialog.messageText.text);
    }

    [Fact]
    public void TappingAGeneratorOrItsNotificationCollectsItsResource()
    {
        TestHost.StartPlayer("Cal", 1, p => { NoGeneration(p); p.generatedGold = 6000; p.generatedXp = 4000; });
        CloseDialog();
        BaseSceneOverlayMenu overlay = Menus.overlayMenu;
        Assert.True(overlay.goldNotificationGO.activeSelf);
        Assert.False(overlay.expOrbNotificationGO.activeSelf);

        TestHost.Tap(Host.assets.baseProperties.goldGenerator.transform.position);
        ResourceBar goldBar = Menus.resourceMenu.goldResourceBar;
        // Collecting the 6,000 pending Gold on top of 5,000 must end at 11,000, while Orbs stay at
        // 5,000. The sprite pool must hold 50 entries and the client's pending gold must drop to
        // 0.
        TestHost.RunUntil(() => goldBar.resourceText.text == "11,000");
        Assert.Equal(50, TestHost.Field<List<ResourceSprite>>(goldBar, "resourceSpritePool").Count);
        Assert.Equal(0, GameState.me.generatedGold.Value);
        Assert.Equal(5000, GameState.me.Xp);
        // One more frame is run before checking that the gold notification is hidden and the
        // collect sound was played.
        PlayerLoop.RunFrame();
        Assert.False(overlay.goldNotificationGO.activeSelf);
        Assert.Contains(AudioSource.played, clip => clip == Host.assets.baseProperties.collectGoldSoundFx.clip);

        overlay.onXpNotificationPress();
        // The Orb notification path adds the 4,000 pending Orbs to 5,000, giving 9,000, and leaves
        // the Gold already collected at 11,000.
        TestHost.RunUntil(() => Menus.resourceMenu.xpResourceBar.resourceText.text == "9,000");
        Assert.Equal(11000, GameState.me.Gold);
    }

    [Fact]
    public void TappingTheEmptyCaveBuysACaveWhileGoldAndOrbsLast()
    {
        TestHost.StartPlayer("Dot", 1, NoGeneration);
        CloseDialog();

        EmptyCave firstEmptyCave = Caves.emptyCave;
        TestHost.Tap(Caves.emptyCave.transform.position);
        // The first purchase costs 1,000 of each, taking 5,000 to 4,000 of each. The offer for the
        // next cave rises to 4,000 of each.
        Assert.Equal("Buy a new cave for 1,000 Gold and 1,000 Orbs?", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnConfirmButtonPress();
        TestHost.RunUntil(() => Caves.caves.Count == 2 && Caves.monsters.Count == 6);
        Assert.Equal(-5.6f, Caves.emptyCave.transform.position.y, 3);
        // The old empty cave must compare equal to null through ==, as a destroyed Unity object
        // does. Assert.Null would only test the bare reference.
        Assert.True(firstEmptyCave == null);
        Assert.Equal((4000, 4000), (GameState.me.Gold, GameState.me.Xp));
        Assert.Equal(2, GameState.me.playerCaves.Count);

        // Only the server's record is cut to 10 Gold. The offer still appears, and confirming it
        // must end in the not-enough-gold message with the cave count still 2.
        TestHost.serverState.FindPlayer("Dot").gold = 10;
        TestHost.Tap(Caves.emptyCave.transform.position);
        Assert.Equal("Buy a new cave for 4,000 Gold and 4,000 Orbs?", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnConfirmButtonPress();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.Contains("Not enough gold."));
        Assert.Equal(2, Caves.caves.Count);
    }

    [Fact]
    public void TheTutorialWalksANewPlayerThroughItsStepsInOrder()
    {
        TestHost.StartNewPlayer("Eli");
        TutorialMenuManager tutorial = Host.assets.tutorialMenuManager;
        AddCaveTutorialMenu menu = tutorial.addCaveTutorialMenu;
        Assert.True(tutorial.HasTutorial() && menu.gameObject.activeSelf);
        Assert.False(MessageDialogue.isActive);

        // Each Next presses the tutorial button, waits for any dialog to close and runs two more
        // frames so that menus and the camera settle before the asserts. Nine presses take the
        // player from the start to the end of the tutorial.
        void Next() { menu.OnNextButtonPress(); TestHost.RunUntil(() => !MessageDialogue.isActive); PlayerLoop.RunFrames(2); }
        Next();
        Assert.Equal(0, Host.assets.baseProperties.camToFollow.y);
        Next();
        Assert.Equal(1, Caves.caves.Count);
        Next();
        Assert.Same(Caves.monsters[0], Caves.currentSelectedMonster);
        Assert.True(Menus.monsterStatsMenu.gameObject.activeSelf);
        Next();
        Assert.True(Menus.mutateMenu.gameObject.activeSelf && !Menus.monsterStatsMenu.gameObject.activeSelf);
        Next();
        Assert.False(Menus.mutateMenu.gameObject.activeSelf || Menus.monsterStatsMenu.gameObject.activeSelf);
        Assert.Equal(5, Host.assets.baseProperties.camToFollow.y);
        Next();
        Next();
        Next();
        Assert.True(Menus.pvpMenu.gameObject.activeSelf);
        Next();
        Assert.False(Menus.pvpMenu.gameObject.activeSelf || menu.gameObject.activeSelf);
        Assert.False(tutorial.HasTutorial());
    }

    [Fact]
    public void DraggingScrollsTheBaseWithinItsLimitsAndTappingAMonsterOpensItsStats()
    {
        TestHost.StartPlayer("Fin", 3, NoGeneration);
        CloseDialog();

        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        Input.SetTouches(new Touch { position = center, phase = TouchPhase.Began });
        PlayerLoop.RunFrame();
        Input.SetTouches(new Touch { position = center + new Vector2(0, 300), phase = TouchPhase.Moved });
        PlayerLoop.RunFrame();
        float camera = Host.assets.baseProperties.camToFollow.y;
        // A 300-pixel drag must leave the camera between 2.35 - 1.7 = 0.65 and 2.35 - 1.4 = 0.95.
        // A 6,000-pixel drag is far past the limit, so the camera stops at the third cave's height
        // minus 0.5.
        Assert.InRange(camera, 2.35f - 1.7f, 2.35f - 1.4f);
        Input.SetTouches(new Touch { position = center + new Vector2(0, 6000), phase = TouchPhase.Moved });
        PlayerLoop.RunFrame();
        Assert.Equal(Caves.caves[2].transform.position.y - 0.5f, Host.assets.baseProperties.camToFollow.y, 3);
        Input.SetTouches(new Touch { position = center, phase = TouchPhase.Ended });
        // 120 frames, four simulated seconds at the default step, let the released drag come to
        // rest before the tap.
        PlayerLoop.RunFrames(120);

        // Movement is stopped and the monsters are put back at their starting points, so the tap
        // lands on monster 7 (cave 2, slot 1 by the three-per-cave layout) and not on where it
        // wandered to.
        Caves.setAllMonsterMovementEnabled(false);
        Caves.setAllMonsterBackToOriginalPosition();
        Monster monster = Caves.monsters[7];
        TestHost.Tap(monster.Center);
        Assert.Same(monster, Caves.currentSelectedMonster);
        Assert.True(Menus.monsterStatsMenu.gameObject.activeSelf);
    }

    [Fact]
    public void TheInboxListsMessagesToClaimOrDelete()
    {
        TestHost.StartPlayer("Gia", 1, NoGeneration);
        CloseDialog();
        BaseSceneOverlayMenu overlay = Menus.overlayMenu;
        Assert.True(overlay.messageButtonNotification.activeSelf);

        MessageMenu inbox = (MessageMenu)overlay.subMenus[0];
        inbox.LoadMessages();
        TestHost.RunUntil(() => inbox.gameObject.activeSelf);
        Assert.False(overlay.messageButtonNotification.activeSelf);
        List<MessagePanel> panels = TestHost.Field<List<MessagePanel>>(inbox, "messagePanels");
        // The inbox starts with four messages. The first three have rewards to claim; the fourth
        // offers only delete.
        Assert.Equal(4, panels.Count(p => p.gameObject.activeSelf));
        Assert.True(panels[0].unreadImage.activeSelf && !panels[0].readImage.activeSelf);
        Assert.Equal("Welcome! Here is some gold to start your base.", panels[0].messageText.text);
        Assert.Equal("x1,000", panels[0].rewardCount.text);
        // The expiry text must show between 160 and 169 hours, followed by minutes and seconds.
        Assert.Matches(@"^16\dh \d+m \d+s$", panels[0].expireAtText.text);
        Assert.True(panels[3].deleteButton.gameObject.activeSelf && !panels[3].claimButton.gameObject.activeSelf);

        panels[0].OnClaimButtonClick();
        panels[1].OnClaimButtonClick();
        panels[2].OnClaimButtonClick();
        TestHost.RunUntil(() => !panels[2].gameObject.activeSelf);
        // Claiming the three rewards must bring Gold and Orbs from 5,000 to 6,000 each and Gems to
        // 120. The empty-inbox text must stay hidden until the last panel is deleted.
        Assert.Equal((6000, 6000, 120), (GameState.me.Gold, GameState.me.Xp, GameState.me.Gem));
        Assert.False(inbox.noMessageText.gameObject.activeSelf);
        panels[3].OnDeleteButtonClick();
        TestHost.RunUntil(() => !panels[3].gameObject.activeSelf);
        Assert.True(inbox.noMessageText.gameObject.activeSelf);

        // Loading the messages again after all of them are gone must show the empty text and no
        // active panel.
        inbox.LoadMessages();
        TestHost.RunUntil(() => !MessageDialogue.isActive);
        Assert.True(inbox.noMessageText.gameObject.activeSelf);
        Assert.DoesNotContain(panels, p => p.gameObject.activeSelf);
    }

    [Fact]
    public void IdlingSevenMinutesDisconnectsInputKeepsThePlayerInAndBackClosesMenus()
    {
        TestHost.StartPlayer("Hal", 1, NoGeneration);
        CloseDialog();
        IdleDetector idle = Host.assets.baseProperties.currentScene.GetComponent<IdleDetector>();

        // The idle timer is pushed back 420 seconds, seven minutes. A touch in the same frame must
        // keep the disconnect dialog away for the next 60 frames.
        TestHost.SetField(idle, "startTimestamp", GameUtil.CurrentTimestamp() - 420);
        Input.SetTouches(new Touch { position = new Vector2(10, 10), phase = TouchPhase.Began });
        PlayerLoop.RunFrames(60);
        Assert.False(MessageDialogue.isActive);

        Monster monster = Caves.monsters[0];
        Caves.OnMonsterTap(monster);
        // The first Escape closes the stats menu opened by the tap on the monster; the second asks
        // whether to exit the game.
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.False(Menus.monsterStatsMenu.gameObject.activeSelf);
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.Equal("Do you want to exit the game?", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnCloseButtonPress();

        // Without any touch this time, the seven-minute-old timer must bring the disconnect dialog
        // within 60 frames with timeScale at 0. Closing it must lead back to the Splash scene and
        // from there to the base again.
        TestHost.SetField(idle, "startTimestamp", GameUtil.CurrentTimestamp() - 420);
        TestHost.RunUntil(() => MessageDialogue.isActive, 60);
        Assert.Equal("You have been disconnected due to inactivity.", TestHost.Dialog.messageText.text);
        Assert.Equal(0, Time.timeScale);
        TestHost.Dialog.OnCloseButtonPress();
        TestHost.RunUntil(() => SceneManager.activeSceneName == "Splash");
        TestHost.RunUntilBase();
    }
}
