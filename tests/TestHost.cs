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
        PlayerLoop.Reset();
        PlayerPrefs.UseFile(Path.Combine(Path.GetTempPath(), "playerprefs-" + Guid.NewGuid() + ".json"));
        Debug.messages.Clear();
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

    public static void RunUntil(Func<bool> condition, int maxFrames = 3000)
    {
        Assert.True(PlayerLoop.RunUntil(condition, maxFrames), "the game did not get there: " + string.Join("\n", Debug.messages.TakeLast(15)));
    }

    /// <summary>From a first start to Base with a new account.</summary>
    public static void StartNewPlayer(string name)
    {
        StartGame();
        SplashMenuManager splash = Host.assets.splashMenuManager;
        RunUntil(() => splash.createAccountMenu != null && splash.createAccountMenu.gameObject.activeSelf);
        CreateAccountMenu createAccount = splash.createAccountMenu;
        createAccount.playerNameInput.text = name;
        createAccount.OnConfirmButtonPress();
        RunUntil(() => SceneManager.activeSceneName == "Base" && GameState.preloadStatus == PreloadStatus.Done && Host.assets.baseMenuManager.resourceMenu != null);
    }
}
