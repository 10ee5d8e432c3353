/*
 * Runs the game from the Splash scene against the server using TestHost's helpers, stepping frames
 * until a condition holds. The tests cover what preloading stores in statics and PlayerPrefs,
 * account creation and saved tokens, and the dialogs for an attacked base, maintenance, an
 * outdated version and a lost connection. They also cover debug settings and the Escape key.
 * Restart keeps PlayerPrefs and server data, so a test can start the game twice and see what the
 * first run cached.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The Splash scene: preloading, the account, the server's answers, debug mode and the back button.</summary>
public class SplashTests
{
    public SplashTests() { TestHost.Fresh(); }

    [Fact]
    public void FirstStartPreloadsAndCachesDataThenABlankNameIsRefused()
    {
        CreateAccountMenu createAccount = TestHost.StartToCreateAccount();

        // Restart sets these constants to zero, so the nonzero values here were loaded during
        // preloading.
        Assert.Equal((5, 30, 5, 600), (Constants.MAX_CAVE_ALLOWED, Constants.MAX_MONSTER_LEVEL, Constants.ENERGY_PER_COMBAT, Constants.ENERGY_RECOVER_SECONDS));
        Assert.Equal(3, RarityCollection.rarityConfigs[1].mutateRarityUpFailLimit);
        Assert.Equal(12, RarityCollection.rarityConfigs[4].mutateRarityUpFailLimit);
        // The client's server time comes from the server and lies within five seconds of its
        // clock.
        Assert.InRange(GameState.serverTime, TestHost.serverState.Now - 5, TestHost.serverState.Now + 5);
        Assert.Equal(6, MonsterCollection.monsterConfigs.Count);
        Assert.Equal(8, SkillCollection.skillConfigs.Count);
        // Each static table is cached in PlayerPrefs as a "v" version number and a "d" JSON
        // string.
        Assert.Equal(1, PlayerPrefs.GetInt("vskills"));
        Assert.Contains("Mudmole", PlayerPrefs.GetString("dmonsters"));
        Assert.Contains("Sturdy", PlayerPrefs.GetString("dmonster_characteristics"));

        // A name of only spaces is refused with a dialog, and the menu stays open.
        TestHost.CreateAccount(createAccount, "   ");
        TestHost.RunUntil(() => MessageDialogue.isActive);
        Assert.Equal("Please enter a name.", TestHost.Dialog.messageText.text);
        Assert.True(createAccount.gameObject.activeSelf);
        TestHost.Dialog.OnCloseButtonPress();

        TestHost.CreateAccount(createAccount, "Cid");
        TestHost.RunUntilBase();
        // Progress steps are the log lines that end in "...". The account check runs once at start
        // and again after the name is sent.
        var steps = Debug.messages.Where(m => m.EndsWith("...")).ToList();
        Assert.Equal(new[] { "Preloading static data...", "Checking account...", "Checking account...", "Retrieving player data..." }, steps);
        Assert.Equal("Cid", GameState.me.playerName);
    }

    [Fact]
    public void NextStartReadsCachedDataFetchesRaisedVersionsAndSkipsTheAccountMenu()
    {
        TestHost.StartNewPlayer("Dee");
        // Editing the cached JSON shows whether the next start reads the cache or fetches the
        // table again.
        PlayerPrefs.SetString("dmonsters", PlayerPrefs.GetString("dmonsters").Replace("Mudmole", "Cached Mole"));
        // Only the version entry at index 2 is raised, and the check below shows that it belongs
        // to skills.
        TestHost.serverState.versions[2]["version"] = 2;

        TestHost.Restart();
        TestHost.StartGame();
        TestHost.RunUntilBase();

        // Monsters keep the edited name because their version did not change. Skills are fetched
        // again, and their stored version becomes 2.
        Assert.Equal("Cached Mole", MonsterCollection.monsterConfigs[1].name);
        Assert.Equal((1, 2), (PlayerPrefs.GetInt("vmonsters"), PlayerPrefs.GetInt("vskills")));
        Assert.Equal("Dee", GameState.me.playerName);
        // A saved token skips the account check and the create-account menu.
        Assert.DoesNotContain("Checking account...", Debug.messages);
    }

    [Fact]
    public void AnAttackedBaseWaitsAndTriesAgainUntilInGame()
    {
        TestHost.StartNewPlayer("Eve");
        ServerPlayer eve = TestHost.serverState.FindPlayer("Eve");
        // A base marked as attacked until 1000 seconds past server time holds the player in
        // Splash.
        eve.attackedUntil = TestHost.serverState.Now + 1000;

        TestHost.Restart();
        TestHost.StartGame();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.Contains("being attacked"));
        Assert.Equal("Try Again", TestHost.Dialog.closeButtonText.text);
        // Try Again repeats the request and shows the same dialog while the attack lasts. Once it
        // ends, the next press reaches Base in game.
        TestHost.Dialog.OnCloseButtonPress();
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.Contains("being attacked"));
        Assert.Equal("Splash", SceneManager.activeSceneName);

        eve.attackedUntil = 0;
        TestHost.Dialog.OnCloseButtonPress();
        TestHost.RunUntilBase();
        Assert.Equal("in_game", GameState.me.gameStatus);
    }

    [Fact]
    public void MaintenanceOutdatedAndAFailedCallAreHandledAlike()
    {
        TestHost.serverState.maintenance = true;
        TestHost.StartGame();
        TestHost.RunUntil(() => MessageDialogue.isActive);
        Assert.Contains("under maintenance", TestHost.Dialog.messageText.text);
        Assert.False(TestHost.Dialog.closeButton.gameObject.activeSelf);

        TestHost.Restart();
        TestHost.serverState.maintenance = false;
        // A minimum version of 17 rejects the client once the name is sent. With 16, the client
        // later reaches the create-account menu in this test.
        TestHost.serverState.minimumVersion = 17;
        CreateAccountMenu createAccount = TestHost.StartToCreateAccount();
        TestHost.CreateAccount(createAccount, "Fay");
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.messageText.text.Contains("outdated"));

        TestHost.Restart();
        TestHost.serverState.minimumVersion = 16;
        TestHost.serverState.unavailable = true;
        TestHost.StartGame();
        TestHost.RunUntil(() => MessageDialogue.isActive);
        // A failed call offers Reconnect. Once the server is back, the start resumes at the
        // create-account menu.
        Assert.Contains("lost your connection", TestHost.Dialog.messageText.text);
        Assert.Equal("Reconnect", TestHost.Dialog.confirmButtonText.text);
        TestHost.serverState.unavailable = false;
        TestHost.Dialog.OnConfirmButtonPress();
        TestHost.RunUntil(() => Host.assets.splashMenuManager.createAccountMenu.gameObject.activeSelf);
    }

    [Fact]
    public void ANameSentWhileTheServerIsDownCreatesTheAccountOnReconnect()
    {
        CreateAccountMenu createAccount = TestHost.StartToCreateAccount();
        TestHost.serverState.unavailable = true;
        TestHost.CreateAccount(createAccount, "Wren");
        // The name survives the failed call: reconnecting creates the Wren account and reaches
        // Base.
        TestHost.RunUntil(() => MessageDialogue.isActive && TestHost.Dialog.confirmButtonText.text == "Reconnect");
        TestHost.serverState.unavailable = false;
        TestHost.Dialog.OnConfirmButtonPress();
        TestHost.RunUntilBase();
        Assert.Equal("Wren", GameState.me.playerName);
    }

    [Fact]
    public void DebugModeIsReadOnceFromTheShippedFile()
    {
        TestHost.StartToCreateAccount();
        // Splash initializes DebugManager, which here leaves debug mode off and lets the player's
        // monsters die.
        Assert.True(DebugManager.isInit);
        Assert.False(DebugManager.isDebugMode);
        Assert.True(DebugManager.myMonsterCanDie);

        // Calling Init again once isInit is set keeps the value changed in between.
        DebugManager.isDebugMode = true;
        DebugManager.Init();
        Assert.True(DebugManager.isDebugMode);
    }

    [Fact]
    public void BackIsIgnoredWhileLoadingOrInADialogThenAsksToExitAndQuits()
    {
        TestHost.StartGame();
        // Escape during loading opens no dialog.
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.True(Host.assets.splashMenuManager.splashOverlayMenu.IsLoading);
        Assert.False(MessageDialogue.isActive);

        TestHost.RunUntil(() => Host.assets.splashMenuManager.createAccountMenu.gameObject.activeSelf);
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.Equal("Do you want to exit the game?", TestHost.Dialog.messageText.text);
        // A second Escape while the exit dialog is open closes neither the dialog nor the menu.
        // Only confirming quits.
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        Assert.True(MessageDialogue.isActive);
        Assert.True(Host.assets.splashMenuManager.createAccountMenu.gameObject.activeSelf);

        TestHost.Dialog.OnConfirmButtonPress();
        Assert.True(PlayerLoop.isQuitting);
    }

    [Fact]
    public void QuittingWithAnAccountTellsTheServer()
    {
        TestHost.StartNewPlayer("Gus");
        Input.PressKey(KeyCode.Escape);
        PlayerLoop.RunFrame();
        TestHost.Dialog.OnConfirmButtonPress();
        // With an account, quitting marks the player offline on the server, which is checked after
        // one more frame.
        PlayerLoop.RunFrame();

        Assert.True(PlayerLoop.isQuitting);
        Assert.Equal("offline", TestHost.serverState.FindPlayer("Gus").gameStatus);
    }
}
