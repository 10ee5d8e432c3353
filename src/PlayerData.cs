/*
 * Keeps a player's server state and mirrors it into shared assets that other code can watch.
 * LoadData fills the plain fields, the IntVariable assets and the cave and monster dictionaries
 * from one JSON answer. The resource setters write a variable and then raise its TransformEvent,
 * so listeners see the new value. perSecondMethod must be called once a second, and it advances
 * energy from EnergyRegenStartTime against GameState.serverTime. The token and the music and sound
 * flags persist in PlayerPrefs, and Init must run before GameAccessToken is read if a saved token
 * is to be picked up.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// A player as the server describes them (players/me, or the opponent of combats/randomEnemy). The
/// resources are variable assets shown by the resource bars; each Update raises its event so the
/// bars sync, counting up from the given transform.
/// </summary>
public class PlayerData
{
    /// <summary>
    /// These are the PlayerPrefs keys; renaming one means values saved on existing installs are no
    /// longer found.
    /// </summary>
    private const string ACCESS_TOKEN_KEY = "player_token";
    private const string MUSIC_KEY = "music_is_on";
    private const string SFX_KEY = "sfx_is_on";

    public string playerName;
    public string gameStatus;
    public string createdDate;
    public int playerPortraitId;
    public string pillageKey;
    public string videoKey;

    /// <summary>
    /// Keyed by cave index. LoadData replaces this dictionary rather than merging into it.
    /// </summary>
    public Dictionary<int, PlayerCaveData> playerCaves = new Dictionary<int, PlayerCaveData>();
    /// <summary>
    /// Keyed by the server's monster id, so a duplicate id in one answer makes LoadData's Add
    /// throw.
    /// </summary>
    public Dictionary<long, PlayerMonsterData> playerMonsters = new Dictionary<long, PlayerMonsterData>();

    /// <summary>
    /// Each PlayerData creates its own asset instances, so two players never share a value; code
    /// holding a reference keeps seeing updates only while the field is not reassigned.
    /// </summary>
    public IntVariable gold = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable xp = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable gem = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable energy = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable energyCapacity = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable generatedGold = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable generatedGoldCapacity = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable generatedXp = ScriptableObject.CreateInstance<IntVariable>();
    public IntVariable generatedXpCapacity = ScriptableObject.CreateInstance<IntVariable>();
    /// <summary>
    /// Seconds until the next energy point, or -1 when energy is not regenerating. Only
    /// perSecondMethod sets it.
    /// </summary>
    public IntVariable remainingEnergyRegenTime = ScriptableObject.CreateInstance<IntVariable>();
    /// <summary>
    /// Seconds of shield left, never below zero.
    /// </summary>
    public IntVariable remainingShieldTime = ScriptableObject.CreateInstance<IntVariable>();

    /// <summary>
    /// Each event is raised after its value is written. The Transform argument is where the change
    /// came from, or null.
    /// </summary>
    public TransformEvent goldUpdateEvent = ScriptableObject.CreateInstance<TransformEvent>();
    public TransformEvent xpUpdateEvent = ScriptableObject.CreateInstance<TransformEvent>();
    public TransformEvent gemUpdateEvent = ScriptableObject.CreateInstance<TransformEvent>();
    public TransformEvent energyUpdateEvent = ScriptableObject.CreateInstance<TransformEvent>();
    /// <summary>
    /// The Power setter raises this with null.
    /// </summary>
    public TransformEvent powerUpdateEvent = ScriptableObject.CreateInstance<TransformEvent>();

    public StringVariable facebookId = ScriptableObject.CreateInstance<StringVariable>();
    public StringVariable facebookTokenForBusiness = ScriptableObject.CreateInstance<StringVariable>();
    public StringVariable facebookName = ScriptableObject.CreateInstance<StringVariable>();
    public StringVariable facebookEmail = ScriptableObject.CreateInstance<StringVariable>();

    /// <summary>
    /// Stays null until Init finds a saved token or the setter assigns one.
    /// </summary>
    private string gameAccessToken;
    private int power;

    /// <summary>
    /// These are unix seconds on the server's clock; perSecondMethod and IsShieldActive compare
    /// them with GameState.serverTime.
    /// </summary>
    public int EnergyRegenStartTime { get; set; }
    public int ShieldEndTime { get; set; }
    public int RemainingEnergyVideoCount { get; set; }
    public int LastEnergyVideoUnix { get; set; }

    /// <summary>
    /// Reads the saved access token; a first start has none.
    /// </summary>
    public void Init()
    {
        // HasKey is checked first, so a missing token reads as null rather than as GetString's
        // empty-string default.
        gameAccessToken = PlayerPrefs.HasKey(ACCESS_TOKEN_KEY) ? PlayerPrefs.GetString(ACCESS_TOKEN_KEY) : null;
    }

    public string GameAccessToken
    {
        get { return gameAccessToken; }
        set
        {
            gameAccessToken = value;
            // No PlayerPrefs.Save call is made here, so the token reaches disk whenever Unity next
            // writes PlayerPrefs, such as on quit.
            PlayerPrefs.SetString(ACCESS_TOKEN_KEY, value);
        }
    }

    public int MusicIsOn
    {
        // 1 means on, and an unset key counts as on.
        get { return PlayerPrefs.GetInt(MUSIC_KEY, 1); }
        set { PlayerPrefs.SetInt(MUSIC_KEY, value); }
    }

    public int SfxIsOn
    {
        get { return PlayerPrefs.GetInt(SFX_KEY, 1); }
        set { PlayerPrefs.SetInt(SFX_KEY, value); }
    }

    /// <summary>
    /// These are read-only mirrors; change the values through the Update methods so that their
    /// events fire.
    /// </summary>
    public int Gold { get { return gold.Value; } }
    public int Xp { get { return xp.Value; } }
    public int Gem { get { return gem.Value; } }
    public int Energy { get { return energy.Value; } }

    public int Power
    {
        get { return power; }
        set
        {
            power = value;
            // The event is raised even when the value is unchanged.
            powerUpdateEvent.Raise(null);
        }
    }

    public void UpdateGold(int value, Transform fromObject)
    {
        UpdateResource(gold, goldUpdateEvent, value, fromObject);
    }

    public void UpdateXp(int value, Transform fromObject)
    {
        UpdateResource(xp, xpUpdateEvent, value, fromObject);
    }

    public void UpdateGem(int value, Transform fromObject)
    {
        UpdateResource(gem, gemUpdateEvent, value, fromObject);
    }

    public void UpdateEnergy(int value, Transform fromObject)
    {
        UpdateResource(energy, energyUpdateEvent, value, fromObject);
    }

    /// <summary>
    /// The value is written before the event, so listeners read the new amount. There is no check
    /// for a change, so writing an equal value still raises the event.
    /// </summary>
    private void UpdateResource(IntVariable resource, TransformEvent updateEvent, int value, Transform fromObject)
    {
        resource.Value = value;
        updateEvent.Raise(fromObject);
    }

    public bool IsShieldActive()
    {
        // The comparison is strict, so a shield ending exactly at the current server second is
        // already off.
        return ShieldEndTime > GameState.serverTime;
    }

    public bool CanWatchEnergyVideo()
    {
        return RemainingEnergyVideoCount > 0;
    }

    /// <summary>
    /// Every second: energy regenerates one per ENERGY_RECOVER_SECONDS since the regeneration
    /// started, up to capacity, and the countdowns follow the server's time.
    /// </summary>
    public void perSecondMethod()
    {
        // A zero interval would divide by zero below, so it switches regeneration off instead.
        bool regenerating = Energy < energyCapacity.Value && Constants.ENERGY_RECOVER_SECONDS > 0;
        if (regenerating)
        {
            // Integer division drops any partial interval. Example: with an interval of 300, a
            // start of 1000 and a server time of 1650, 650 / 300 gives 2 points.
            int recovered = (GameState.serverTime - EnergyRegenStartTime) / Constants.ENERGY_RECOVER_SECONDS;
            if (recovered > 0)
            {
                // The start moves by whole intervals only, to 1600 in the example, so the 50
                // leftover seconds count toward the next point. It moves even when the cap below
                // discards points.
                EnergyRegenStartTime += recovered * Constants.ENERGY_RECOVER_SECONDS;
                // Energy is capped at capacity and surplus points are lost. The update raises
                // energyUpdateEvent with no origin.
                UpdateEnergy(Mathf.Min(Energy + recovered, energyCapacity.Value), null);
            }
        }
        // Energy is read again after the update, so reaching capacity on this tick already shows
        // -1. In the example the result is 1600 + 300 - 1650 = 250 seconds.
        remainingEnergyRegenTime.Value = regenerating && Energy < energyCapacity.Value
            ? EnergyRegenStartTime + Constants.ENERGY_RECOVER_SECONDS - GameState.serverTime
            : -1;
        // Clamped at zero, so an expired or unset shield shows no time left.
        remainingShieldTime.Value = Mathf.Max(0, ShieldEndTime - GameState.serverTime);
    }

    /// <summary>
    /// Reads the player data answer: the player's values, then the monsters, whose cave index and
    /// slot make up the caves.
    /// </summary>
    public void LoadData(JSONNode rootNode)
    {
        JSONNode player = rootNode["player"];
        playerName = player["name"].Value;
        gameStatus = player["game_status"].Value;
        createdDate = player["created_at"].Value;
        playerPortraitId = player["profile_image_id"].AsInt;
        // GameUtil.Present decides whether the key is kept; otherwise pillageKey is null.
        pillageKey = GameUtil.Present(player["current_pillage_key"]) ? player["current_pillage_key"].Value : null;

        EnergyRegenStartTime = player["energy_regen_start_time"].AsInt;
        ShieldEndTime = player["shield_end_time"].AsInt;
        RemainingEnergyVideoCount = player["remaining_energy_video_count"].AsInt;
        LastEnergyVideoUnix = player["last_energy_video_unix"].AsInt;

        // Capacities and generated amounts are set directly, without raising any event.
        energyCapacity.Value = player["energy_capacity"].AsInt;
        generatedGold.Value = player["generated_gold"].AsInt;
        generatedGoldCapacity.Value = player["generated_gold_capacity"].AsInt;
        generatedXp.Value = player["generated_xp"].AsInt;
        generatedXpCapacity.Value = player["generated_xp_capacity"].AsInt;
        // Resources go through the Update methods with no origin, so each resource event fires
        // once per load.
        UpdateGold(player["gold"].AsInt, null);
        UpdateXp(player["xp"].AsInt, null);
        UpdateGem(player["gem"].AsInt, null);
        UpdateEnergy(player["energy"].AsInt, null);
        // Power is taken from the answer, not computed from the monsters, and its setter raises
        // powerUpdateEvent.
        Power = player["power"].AsInt;

        // New dictionaries are built so that monsters and caves from an earlier load do not
        // linger. Any reference to the old dictionaries held elsewhere keeps the old contents.
        playerCaves = new Dictionary<int, PlayerCaveData>();
        playerMonsters = new Dictionary<long, PlayerMonsterData>();
        foreach (JSONNode monsterNode in rootNode["player_monsters"])
        {
            PlayerMonsterData monsterData = new PlayerMonsterData(monsterNode);
            playerMonsters.Add(monsterData.id, monsterData);
            // A cave is created only when a monster sits in it, so caves with no monsters never
            // appear here.
            if (!playerCaves.ContainsKey(monsterData.caveIndex))
            {
                playerCaves.Add(monsterData.caveIndex, new PlayerCaveData());
            }
            // caveSlot must be in the range 0 to SLOT_COUNT - 1, or the array write throws. A slot
            // that no monster fills keeps id 0.
            playerCaves[monsterData.caveIndex].slotMonsterIds[monsterData.caveSlot] = monsterData.id;
        }
    }
}
