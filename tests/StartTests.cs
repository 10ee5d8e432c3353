/*
 * Takes a first start through account creation to Base. It checks the new player's starting
 * resources of 5,000 gold and xp, 100 gems and 20 energy, their formatted bars, the token against
 * the server's copy, and the socket connection.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Starting the game: Splash preloads, an account is created, Base shows the new player.</summary>
public class StartTests
{
    public StartTests() { TestHost.Fresh(); }

    [Fact]
    public void FirstStartCreatesAnAccountAndReachesBase()
    {
        TestHost.StartNewPlayer("Ann");

        Assert.Contains("Preloading static data...", Debug.messages);
        Assert.Equal(("Ann", "in_game"), (GameState.me.playerName, GameState.me.gameStatus));
        Assert.Equal((5000, 5000, 100, 20), (GameState.me.Gold, GameState.me.Xp, GameState.me.Gem, GameState.me.Energy));
        ResourceMenu bars = Host.assets.baseMenuManager.resourceMenu;
        Assert.Equal("5,000", bars.goldResourceBar.resourceText.text);
        Assert.Equal("5,000", bars.xpResourceBar.resourceText.text);
        Assert.Equal("100", bars.gemResourceBar.resourceText.text);
        Assert.Equal("20/20", bars.energyBar.resourceText.text);
        Assert.Equal(TestHost.serverState.FindPlayer("Ann").token, GameState.me.GameAccessToken);
        // SpinUntil waits up to 5000 ms of real time, outside the frame loop, for the socket to
        // connect.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => SocketObject.Instance.IsConnected, 5000));
    }
}
