using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh process for each test: no objects, empty PlayerPrefs, the game's static state as at
/// start, a fresh server stand-in (in-process, on a free loopback port, reached through the default
/// proxy) and the host example's assets and scenes.
/// </summary>
public static class TestHost
{
    static WebApplication server;
    public static GameServerState serverState;

    static string prefsFile;

    public static void Fresh()
    {
        if (server == null)
        {
            serverState = new GameServerState(Path.Combine(AppContext.BaseDirectory, "data"));
            server = GameServerApp.Create(new[] { "--urls", "http://127.0.0.1:0" }, serverState);
            server.StartAsync().Wait();
            HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
        }
        serverState.Reset();
        prefsFile = Path.Combine(Path.GetTempPath(), "playerprefs-" + Guid.NewGuid() + ".json");
        Restart();
    }

    /// <summary>A new process of the game, with the PlayerPrefs and the server of the last one.</summary>
    public static void Restart()
    {
        PlayerLoop.Reset();
        PlayerPrefs.UseFile(prefsFile);
        Debug.messages.Clear();
        Application.openedUrls.Clear();
        Constants.MAX_MONSTER_GRADE = Constants.MAX_MONSTER_LEVEL = Constants.MAX_CAVE_ALLOWED = Constants.MAX_MONSTER_RARITY = 0;
        Constants.ENERGY_PER_COMBAT = Constants.ENERGY_RECOVER_SECONDS = Constants.ENERGY_VIDEO_LIMIT = Constants.ENERGY_VIDEO_RECOVER_AMOUNT = 0;
        Constants.RESOURCE_PACKAGES = Constants.PILLAGE_CONSTANTS = null;
        foreach (RarityConfig rarity in RarityCollection.rarityConfigs.Values) rarity.mutateRarityUpFailLimit = 0;
        MonsterCollection.monsterConfigs = null;
        MonsterCharacteristicCollection.monsterCharacteristicConfigs = null;
        SkillCollection.skillConfigs = null;
        GameState.serverTime = 0;
        GameState.me = new PlayerData();
        GameState.pvpTarget = new PlayerData();
        GameState.preloadStatus = PreloadStatus.NotStarted;
        GameState.isInitialLogin = false;
        GameState.createAccountPlayerName = null;
        GameState.combatKey = null;
        DebugManager.isInit = false;
        Host.Start();
    }

    /// <summary>Loads "Splash" as the start command does.</summary>
    public static void StartGame()
    {
        SceneManager.LoadScene("Splash");
        PlayerLoop.RunFrame();
    }

    public static MessageDialogue Dialog { get { return MessageDialogue.Instance; } }

    /// <summary>A private field, as the Inspector shows it.</summary>
    public static T Field<T>(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new ArgumentException(name);
    }

    public static void SetField(object target, string name, object value)
    {
        Assets.Set(target, name, value);
    }

    public static void RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        Assert.True(PlayerLoop.RunUntil(condition, maxFrames), "the game did not get there: " + string.Join("\n", Debug.messages.TakeLast(15)));
    }

    /// <summary>From a first start to the create-account menu.</summary>
    public static CreateAccountMenu StartToCreateAccount()
    {
        StartGame();
        SplashMenuManager splash = Host.assets.splashMenuManager;
        RunUntil(() => splash.createAccountMenu != null && splash.createAccountMenu.gameObject.activeSelf);
        return splash.createAccountMenu;
    }

    public static void CreateAccount(CreateAccountMenu createAccount, string name)
    {
        createAccount.playerNameInput.text = name;
        createAccount.OnConfirmButtonPress();
    }

    public static void RunUntilBase()
    {
        RunUntil(() => SceneManager.activeSceneName == "Base" && GameState.preloadStatus == PreloadStatus.Done && Host.assets.baseMenuManager.resourceMenu != null);
    }

    public static string Call(string call, string token, params (string key, string value)[] fields)
    {
        var form = fields.ToDictionary(f => f.key, f => f.value);
        if (token != null) form["player_token"] = token;
        return serverState.Handle(call, form);
    }

    /// <summary>An account made on the server with some caves, whose saved token the game starts with, in Base.</summary>
    public static ServerPlayer StartPlayer(string name, int caves, Action<ServerPlayer> setUp = null)
    {
        string token = SimpleJSON.JSONNode.Parse(Call("players/login", null, ("player_name", name)))["player_token"].Value;
        for (int i = 0; i < caves; i++) Call("players/addCave", token);
        ServerPlayer player = serverState.FindPlayer(name);
        setUp?.Invoke(player);
        PlayerPrefs.SetString("player_token", token);
        StartGame();
        RunUntilBase();
        PlayerLoop.RunFrames(2);
        return player;
    }

    /// <summary>Closes the prompt a first entry to Base shows (double the generated resources?).</summary>
    public static void ClosePrompt()
    {
        RunUntil(() => MessageDialogue.isActive);
        Dialog.OnCloseButtonPress();
    }

    /// <summary>A tap on the screen where the world point is, through the input component.</summary>
    public static void Tap(Vector3 world)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Input.SetTouches(new Touch { position = screen, phase = TouchPhase.Began });
        PlayerLoop.RunFrame();
        Input.SetTouches(new Touch { position = screen, phase = TouchPhase.Ended });
        PlayerLoop.RunFrame();
    }

    /// <summary>From a first start to Base with a new account.</summary>
    public static void StartNewPlayer(string name)
    {
        CreateAccount(StartToCreateAccount(), name);
        RunUntilBase();
    }
}
