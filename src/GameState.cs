using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// State shared by every scene: the player, the opponent found for PvP, preloading and the server's
/// clock.
/// </summary>
public static class GameState
{
    public static PlayerData me = new PlayerData();
    public static PlayerData pvpTarget = new PlayerData();

    public static PreloadStatus preloadStatus;
    public static bool isInitialLogin;
    public static string combatKey;
    public static Dictionary<string, int> versions = new Dictionary<string, int>();
    public static string createAccountPlayerName;

    /// <summary>
    /// The server's time in unix seconds, moved on every second from the device clock.
    /// </summary>
    public static int serverTime;
    private static int serverTimeOffset;

    public static void GetServerTimeRes(string res)
    {
        JSONNode json = NetworkManager.DeserializeJson(res);
        if (json != null)
        {
            serverTime = json["time"].AsInt;
        }
    }

    /// <summary>
    /// Keeps the difference between the server's clock and the device's.
    /// </summary>
    public static void InitSyncTime()
    {
        serverTimeOffset = serverTime - GameUtil.CurrentTimestamp();
    }

    public static void perSecondMethod()
    {
        serverTime = GameUtil.CurrentTimestamp() + serverTimeOffset;
    }

    public static Sprite LoadSprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    public static Sprite[] LoadSpriteSheets(string path)
    {
        return Resources.LoadAll<Sprite>(path);
    }

    /// <summary>
    /// Portrait 0 is the new player's; the others are unlocked with monsters and show that monster.
    /// </summary>
    public static Sprite PortraitImage(int portraitId)
    {
        if (portraitId != 0 && MonsterCollection.monsterConfigs != null && MonsterCollection.monsterConfigs.ContainsKey(portraitId))
        {
            return MonsterCollection.monsterConfigs[portraitId].Portrait;
        }
        return LoadSprite(Constants.NEW_PLAYER_PORTRAIT);
    }
}
