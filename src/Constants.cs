using SimpleJSON;
using UnityEngine;

/// <summary>
/// Game-wide values. Those the server sends (gameDatas/constants) start at plain defaults and are
/// overwritten by PreloadManager.
/// </summary>
public static class Constants
{
    public static int MAX_MONSTER_GRADE = 0;
    public static int MAX_MONSTER_LEVEL = 0;
    public static int MAX_CAVE_ALLOWED = 0;
    public static int MAX_MONSTER_RARITY = 0;
    public static int ENERGY_PER_COMBAT = 0;
    public static int ENERGY_RECOVER_SECONDS = 0;
    public static int ENERGY_VIDEO_LIMIT = 0;
    public static int ENERGY_VIDEO_RECOVER_AMOUNT = 0;
    public static JSONNode RESOURCE_PACKAGES;
    public static JSONNode PILLAGE_CONSTANTS;

    public const string DISCORD_URL = "https://discord.com/";
    public const string NEW_PLAYER_PORTRAIT = "Textures/Portraits/new_player";

    /// <summary>
    /// Physics layer of each combat team, indexed by team id.
    /// </summary>
    public static readonly string[] MONSTER_TEAM_LAYERS = { "PlayerTeam", "OpponentTeam" };

    public static readonly Color STATS_UP_COLOR = new Color32(0, 200, 60, 255);
    public static readonly Color STATS_DOWN_COLOR = new Color32(230, 40, 40, 255);
}
