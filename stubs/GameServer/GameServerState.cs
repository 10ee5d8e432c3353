// Game server stand-in (not the real server): in-memory state seeded from data/*.json, and the
// rules of each call of shared/PROTOCOL.md. Costs and chances come from the game's own formulas
// (MonsterCollection, CaveManager) or the numbers its menus show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public class ServerMonster
{
    public long id;
    public int monsterId, rarity, grade, level, characteristic, mutateFailCount, caveIndex, caveSlot;
}

public class ServerMessage
{
    public int id, data, isRead;
    public string message, messageType;
    public long expireAt;
}

public class ServerPlayer
{
    public long id;
    public string token, name, gameStatus = "in_game", linkId;
    public long createdAt, lastGenerated, attackedUntil;
    public int gold, xp, gem, energy, energyCapacity, profileImageId;
    public int generatedGold, generatedGoldCapacity, goldPerHour, generatedXp, generatedXpCapacity, xpPerHour;
    public int energyRegenStartTime, shieldEndTime, remainingEnergyVideoCount, lastEnergyVideoUnix;
    public string currentPillageKey, currentVideoKey, currentCombatKey;
    public List<ServerMonster> monsters = new List<ServerMonster>();
    public SortedSet<int> mondex = new SortedSet<int>();
    public List<ServerMessage> messages = new List<ServerMessage>();
    [JsonIgnore]
    public ServerPlayer target;
    public int pillageGold, pillageXp;

    public int CaveCount { get { return monsters.Select(m => m.caveIndex).Distinct().Count(); } }
}

public class GameServerState
{
    readonly string dataDir;
    readonly object stateLock = new object();
    readonly Random random = new Random();
    readonly Dictionary<string, string> gameData = new Dictionary<string, string>();
    Dictionary<int, MonsterConfig> monsterConfigs;
    Dictionary<int, MonsterCharacteristicConfig> characteristics;
    JsonObject newPlayer;
    JsonNode constantsJson;
    long nextId = 1;

    public readonly Dictionary<string, ServerPlayer> players = new Dictionary<string, ServerPlayer>();
    public readonly List<ServerPlayer> opponents = new List<ServerPlayer>();
    public JsonArray versions;

    /// <summary>Down for maintenance: every call answers so.</summary>
    public bool maintenance;
    /// <summary>Out of service: every call fails (HTTP 503).</summary>
    public bool unavailable;
    /// <summary>Games older than this ver_android are told to update.</summary>
    public int minimumVersion = 16;

    /// <summary>Seconds added to the real clock (tests move time on).</summary>
    public long clockOffset;

    /// <summary>Where the players are kept between runs (the start command's), if anywhere.</summary>
    readonly string stateFile;
    static readonly JsonSerializerOptions saveOptions = new JsonSerializerOptions { IncludeFields = true };

    public GameServerState(string dataDir, string stateFile = null)
    {
        this.dataDir = dataDir;
        this.stateFile = stateFile;
        Reset();
        if (stateFile != null && File.Exists(stateFile))
        {
            foreach (ServerPlayer p in JsonSerializer.Deserialize<List<ServerPlayer>>(File.ReadAllText(stateFile), saveOptions)) players[p.token] = p;
            nextId = players.Values.SelectMany(p => p.monsters.Select(m => m.id).Append(p.id)).DefaultIfEmpty(nextId).Max() + 1;
        }
    }

    public long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + clockOffset; } }

    int Constant(string name) { return constantsJson.AsArray().First(c => (string)c["name"] == name)["value"].GetValue<int>(); }
    JsonNode ConstantNode(string name) { return constantsJson.AsArray().First(c => (string)c["name"] == name)["value"]; }

    /// <summary>Forgets every player and reads the seed data again.</summary>
    public void Reset()
    {
        lock (stateLock)
        {
            players.Clear();
            opponents.Clear();
            clockOffset = 0;
            maintenance = unavailable = false;
            minimumVersion = 16;
            foreach (string name in new[] { "monsters", "monster_characteristics", "skills", "constants" })
            {
                gameData[name] = File.ReadAllText(Path.Combine(dataDir, name + ".json"));
            }
            versions = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "versions.json"))).AsArray();
            constantsJson = JsonNode.Parse(gameData["constants"]);
            newPlayer = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "new_player.json"))).AsObject();
            monsterConfigs = new Dictionary<int, MonsterConfig>();
            foreach (SimpleJSON.JSONNode node in SimpleJSON.JSONNode.Parse(gameData["monsters"]))
            {
                var config = new MonsterConfig(node);
                monsterConfigs[config.id] = config;
            }
            characteristics = new Dictionary<int, MonsterCharacteristicConfig>();
            foreach (SimpleJSON.JSONNode node in SimpleJSON.JSONNode.Parse(gameData["monster_characteristics"]))
            {
                var config = new MonsterCharacteristicConfig(node);
                characteristics[config.id] = config;
            }
            foreach (JsonNode seed in JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "opponents.json"))).AsArray())
            {
                var opponent = new ServerPlayer
                {
                    id = nextId++, name = (string)seed["name"], createdAt = Now, profileImageId = (int)seed["profile_image_id"],
                    gold = (int)seed["gold"], xp = (int)seed["xp"]
                };
                foreach (JsonNode m in seed["monsters"].AsArray())
                {
                    AddMonster(opponent, (int)m[0], (int)m[1], (int)m[2], (int)m[3], (int)m[4]);
                }
                opponents.Add(opponent);
            }
        }
    }

    void Save()
    {
        if (stateFile != null) File.WriteAllText(stateFile, JsonSerializer.Serialize(players.Values.ToList(), saveOptions));
    }

    public ServerPlayer FindPlayer(string name)
    {
        lock (stateLock) return players.Values.FirstOrDefault(p => p.name == name);
    }

    /// <summary>The answer to one call, or null for a call the server does not know.</summary>
    public string Handle(string call, Dictionary<string, string> form)
    {
        lock (stateLock)
        {
            if (maintenance) return "{\"maintenance\": true}";
            if (form.TryGetValue("ver_android", out string version) && int.Parse(version) < minimumVersion) return "{\"version_outdate\": true}";
            switch (call)
            {
                case "time": return new JsonObject { ["time"] = Now }.ToJsonString();
                case "gameDatas/versions": return versions.ToJsonString();
                case "gameDatas/monsters":
                case "gameDatas/monster_characteristics":
                case "gameDatas/skills":
                case "gameDatas/constants":
                    return gameData[call.Substring("gameDatas/".Length)];
                case "players/login":
                    string login = Login(form).ToJsonString();
                    Save();
                    return login;
            }
            form.TryGetValue("player_token", out string token);
            if (token == null || !players.TryGetValue(token, out ServerPlayer player))
            {
                return call == "players/me" ? "{\"player\": null}" : Error("invalid player token");
            }
            Refresh(player);
            JsonNode answer = Answer(call, player, form);
            Save();
            return answer == null ? null : answer.ToJsonString();
        }
    }

    static string Error(string message) { return new JsonObject { ["error"] = new JsonObject { ["message"] = message } }.ToJsonString(); }
    static JsonObject ErrorNode(string message) { return JsonNode.Parse(Error(message)).AsObject(); }
    static JsonObject Success() { return new JsonObject { ["success"] = true }; }
    static string NewKey() { return Guid.NewGuid().ToString("N"); }
    static string Hash(string key) { return GameUtil.SHA256HexHashString(key); }

    int FormInt(Dictionary<string, string> form, string name)
    {
        return form.TryGetValue(name, out string v) && int.TryParse(v, out int i) ? i : 0;
    }

    JsonObject Login(Dictionary<string, string> form)
    {
        form.TryGetValue("link_id", out string linkId);
        ServerPlayer linked = string.IsNullOrEmpty(linkId) ? null : players.Values.FirstOrDefault(p => p.linkId == linkId);
        if (linked != null) return new JsonObject { ["player_token"] = linked.token };

        string name = form.TryGetValue("player_name", out string n) ? n.Trim() : "";
        if (name == "") return Warning("Please enter a name.");
        if (players.Values.Any(p => p.name == name) || opponents.Any(p => p.name == name)) return Warning("That name is already taken.");

        var player = new ServerPlayer
        {
            id = nextId++, token = NewKey(), name = name, linkId = linkId, createdAt = Now, lastGenerated = Now,
            gold = (int)newPlayer["gold"], xp = (int)newPlayer["xp"], gem = (int)newPlayer["gem"],
            energy = (int)newPlayer["energy"], energyCapacity = (int)newPlayer["energy_capacity"], energyRegenStartTime = (int)Now,
            generatedGoldCapacity = (int)newPlayer["generated_gold_capacity"], goldPerHour = (int)newPlayer["gold_per_hour"],
            generatedXpCapacity = (int)newPlayer["generated_xp_capacity"], xpPerHour = (int)newPlayer["xp_per_hour"],
            remainingEnergyVideoCount = (int)newPlayer["remaining_energy_video_count"], currentPillageKey = NewKey()
        };
        foreach (JsonNode m in newPlayer["messages"].AsArray())
        {
            player.messages.Add(new ServerMessage
            {
                id = (int)nextId++, message = (string)m["message"], messageType = (string)m["message_type"], data = (int)m["data"],
                expireAt = Now + (int)m["expire_days"] * 86400
            });
        }
        players[player.token] = player;
        return new JsonObject { ["player_token"] = player.token };
    }

    static JsonObject Warning(string message) { return new JsonObject { ["warning"] = new JsonObject { ["message"] = message } }; }

    /// <summary>What time has done since the last call: generated resources, energy, the status.</summary>
    void Refresh(ServerPlayer p)
    {
        long elapsed = Now - p.lastGenerated;
        if (elapsed > 0)
        {
            p.generatedGold = (int)Math.Min(p.generatedGoldCapacity, p.generatedGold + elapsed * p.goldPerHour / 3600);
            p.generatedXp = (int)Math.Min(p.generatedXpCapacity, p.generatedXp + elapsed * p.xpPerHour / 3600);
            p.lastGenerated = Now;
        }
        int recoverSeconds = Constant("energy_recover_seconds");
        if (p.energy >= p.energyCapacity)
        {
            p.energyRegenStartTime = (int)Now;
        }
        else
        {
            int recovered = (int)((Now - p.energyRegenStartTime) / recoverSeconds);
            p.energy = Math.Min(p.energyCapacity, p.energy + recovered);
            p.energyRegenStartTime += recovered * recoverSeconds;
        }
    }

    /// <summary>A player's base is busy while someone fights it.</summary>
    void UpdateStatus(ServerPlayer p) { p.gameStatus = p.attackedUntil > Now ? "under_attack" : "in_game"; }

    int Power(ServerPlayer p)
    {
        return p.monsters.Sum(m =>
        {
            MonsterConfig c = monsterConfigs[m.monsterId];
            MonsterCharacteristicConfig ch = characteristics[m.characteristic];
            return MonsterCollection.Attack(c, m.rarity, m.grade, m.level, ch) + MonsterCollection.Defense(c, m.rarity, m.grade, m.level, ch)
                + MonsterCollection.Stamina(c, m.rarity, m.grade, m.level, ch);
        });
    }

    void AddMonster(ServerPlayer p, int monsterId, int rarity, int grade, int level, int characteristic)
    {
        int index = p.monsters.Count;
        p.monsters.Add(new ServerMonster
        {
            id = nextId++, monsterId = monsterId, rarity = rarity, grade = grade, level = level, characteristic = characteristic,
            caveIndex = index / PlayerCaveData.SLOT_COUNT, caveSlot = index % PlayerCaveData.SLOT_COUNT
        });
        p.mondex.Add(monsterId);
    }

    int RandomMonsterId() { return monsterConfigs.Keys.ElementAt(random.Next(monsterConfigs.Count)); }
    int RandomCharacteristic() { return characteristics.Keys.ElementAt(random.Next(characteristics.Count)); }

    JsonObject PlayerJson(ServerPlayer p)
    {
        return new JsonObject
        {
            ["id"] = p.id, ["name"] = p.name, ["game_status"] = p.gameStatus,
            ["created_at"] = DateTimeOffset.FromUnixTimeSeconds(p.createdAt).ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["gold"] = p.gold, ["xp"] = p.xp, ["gem"] = p.gem, ["energy"] = p.energy, ["energy_capacity"] = p.energyCapacity,
            ["power"] = Power(p), ["profile_image_id"] = p.profileImageId,
            ["generated_gold"] = p.generatedGold, ["generated_gold_capacity"] = p.generatedGoldCapacity,
            ["generated_xp"] = p.generatedXp, ["generated_xp_capacity"] = p.generatedXpCapacity,
            ["energy_regen_start_time"] = p.energyRegenStartTime, ["shield_end_time"] = p.shieldEndTime,
            ["remaining_energy_video_count"] = p.remainingEnergyVideoCount, ["last_energy_video_unix"] = p.lastEnergyVideoUnix,
            ["current_pillage_key"] = p.currentPillageKey
        };
    }

    JsonObject PlayerData(ServerPlayer p)
    {
        var monsters = new JsonArray();
        foreach (ServerMonster m in p.monsters)
        {
            monsters.Add(new JsonObject
            {
                ["id"] = m.id, ["monster_id"] = m.monsterId, ["rarity"] = m.rarity, ["grade"] = m.grade, ["level"] = m.level,
                ["characteristic"] = m.characteristic, ["mutate_fail_count"] = m.mutateFailCount, ["cave_index"] = m.caveIndex, ["cave_slot"] = m.caveSlot
            });
        }
        return new JsonObject { ["player"] = PlayerJson(p), ["player_monsters"] = monsters };
    }

    /// <summary>The player object of an answer, with only the named fields.</summary>
    JsonObject Fields(ServerPlayer p, params string[] names)
    {
        JsonObject all = PlayerJson(p);
        var some = new JsonObject();
        foreach (string name in names) some[name] = all[name].DeepClone();
        return some;
    }

    /// <summary>A video key proves the player watched an ad; it is good once.</summary>
    bool TakeVideoKey(ServerPlayer p, string encryptedKey)
    {
        if (p.currentVideoKey == null || encryptedKey != Hash(p.currentVideoKey)) return false;
        p.currentVideoKey = null;
        return true;
    }

    JsonNode Answer(string call, ServerPlayer p, Dictionary<string, string> form)
    {
        form.TryGetValue("encrypted_video_key", out string videoKey);
        switch (call)
        {
            case "players/me":
                UpdateStatus(p);
                return PlayerData(p);
            case "players/startGame":
                UpdateStatus(p);
                return new JsonObject { ["player"] = Fields(p, "game_status") };
            case "players/quitGame":
                p.gameStatus = "offline";
                return Success();
            case "players/collectResources":
                return CollectResources(p, form, videoKey);
            case "players/preWatchAds":
                p.currentVideoKey = NewKey();
                return new JsonObject { ["player"] = new JsonObject { ["current_video_key"] = p.currentVideoKey } };
            case "players/gainEnergyWithAds":
                if (!TakeVideoKey(p, videoKey)) return ErrorNode("invalid ads key");
                if (p.remainingEnergyVideoCount <= 0) return ErrorNode("No energy videos left today.");
                p.energy += Constant("energy_video_recover_amount");
                p.remainingEnergyVideoCount--;
                p.lastEnergyVideoUnix = (int)Now;
                return new JsonObject { ["player"] = Fields(p, "energy", "energy_regen_start_time", "remaining_energy_video_count", "last_energy_video_unix") };
            case "players/changeMonsterPosition":
                return ChangeMonsterPosition(p, form);
            case "players/changePlayerProfileImage":
                int portrait = FormInt(form, "chosen_profile_image_id");
                if (portrait != 0 && !p.mondex.Contains(portrait)) return ErrorNode("This portrait is locked.");
                p.profileImageId = portrait;
                return Success();
            case "players/getMondexData":
                return new JsonObject { ["player"] = new JsonObject { ["mondex_obtained"] = string.Join(", ", p.mondex) } };
            case "players/getPlayerAvailablePortraitsData":
                return new JsonObject { ["player"] = new JsonObject { ["portraits_obtained"] = string.Join(", ", new[] { 0 }.Concat(p.mondex)) } };
            case "players/linkGame":
                string linkId = form.TryGetValue("link_id", out string l) ? l : null;
                if (players.Values.Any(o => o != p && o.linkId == linkId)) return ErrorNode("This account is linked to another player.");
                p.linkId = linkId;
                return Success();
            case "players/addCave":
                return AddCave(p);
            case "playerMessages/list":
                return ListMessages(p, FormInt(form, "is_summary") == 1);
            case "playerMessages/delete":
                p.messages.RemoveAll(m => m.id == FormInt(form, "id"));
                return Success();
            case "playerMessages/claim":
                return ClaimMessage(p, FormInt(form, "id"));
            case "playerMonsters/levelUp":
            case "playerMonsters/gradeUp":
            case "playerMonsters/mutate":
                ServerMonster monster = p.monsters.FirstOrDefault(m => m.id.ToString() == (form.TryGetValue("player_monster_id", out string id) ? id : null));
                if (monster == null) return ErrorNode("Monster not found.");
                return call == "playerMonsters/levelUp" ? LevelUp(p, monster) : call == "playerMonsters/gradeUp" ? GradeUp(p, monster) : Mutate(p, monster, FormInt(form, "is_s_mutate") == 1);
            case "combats/randomEnemy":
                return RandomEnemy(p);
            case "combats/start":
                return StartCombat(p, videoKey);
            case "combats/end":
                return EndCombat(p, form);
            case "purchases/buyResourcePackages":
                return BuyResourcePackage(p, form.TryGetValue("product_id", out string product) ? product : "");
        }
        return null;
    }

    JsonNode CollectResources(ServerPlayer p, Dictionary<string, string> form, string videoKey)
    {
        int multiplier = 1;
        if (videoKey != null)
        {
            if (!TakeVideoKey(p, videoKey)) return ErrorNode("invalid ads key");
            multiplier = 2;
        }
        int gold = Math.Min(FormInt(form, "collect_gold_amount"), p.generatedGold);
        int xp = Math.Min(FormInt(form, "collect_xp_amount"), p.generatedXp);
        p.generatedGold -= gold;
        p.generatedXp -= xp;
        p.gold += gold * multiplier;
        p.xp += xp * multiplier;
        return new JsonObject { ["player"] = Fields(p, "gold", "xp", "generated_gold", "generated_xp") };
    }

    JsonNode ChangeMonsterPosition(ServerPlayer p, Dictionary<string, string> form)
    {
        ServerMonster a = p.monsters.FirstOrDefault(m => m.id.ToString() == form.GetValueOrDefault("player_monster_one"));
        ServerMonster b = p.monsters.FirstOrDefault(m => m.id.ToString() == form.GetValueOrDefault("player_monster_two"));
        if (a == null || b == null) return ErrorNode("Monster not found.");
        (a.caveIndex, a.caveSlot, b.caveIndex, b.caveSlot) = (b.caveIndex, b.caveSlot, a.caveIndex, a.caveSlot);
        return Success();
    }

    JsonNode AddCave(ServerPlayer p)
    {
        int caves = p.CaveCount;
        if (caves >= Constant("max_cave")) return ErrorNode("You cannot build more caves.");
        BuyCaveCostObj cost = CaveManager.BuyCaveCost(caves);
        if (p.gold < cost.goldCost) return ErrorNode("Not enough gold.");
        if (p.xp < cost.xpCost) return ErrorNode("Not enough orbs.");
        p.gold -= cost.goldCost;
        p.xp -= cost.xpCost;
        for (int i = 0; i < PlayerCaveData.SLOT_COUNT; i++)
        {
            AddMonster(p, RandomMonsterId(), 1, 1, 1, RandomCharacteristic());
        }
        return PlayerData(p);
    }

    JsonNode ListMessages(ServerPlayer p, bool summary)
    {
        p.messages.RemoveAll(m => m.expireAt <= Now);
        var answer = new JsonObject { ["count"] = p.messages.Count };
        if (summary) return answer;
        var list = new JsonArray();
        foreach (ServerMessage m in p.messages)
        {
            list.Add(new JsonObject
            {
                ["id"] = m.id, ["is_read"] = m.isRead, ["message"] = m.message, ["message_type"] = m.messageType, ["data"] = m.data,
                ["expire_at_unix"] = m.expireAt, ["expire_at"] = DateTimeOffset.FromUnixTimeSeconds(m.expireAt).ToString("yyyy-MM-dd HH:mm")
            });
            m.isRead = 1;
        }
        answer["player_messages"] = list;
        return answer;
    }

    JsonNode ClaimMessage(ServerPlayer p, int id)
    {
        ServerMessage message = p.messages.FirstOrDefault(m => m.id == id);
        if (message == null) return ErrorNode("This message is gone.");
        switch (message.messageType)
        {
            case "gold": p.gold += message.data; break;
            case "xp": p.xp += message.data; break;
            case "gem": p.gem += message.data; break;
            default: return ErrorNode("Nothing to claim.");
        }
        p.messages.Remove(message);
        return new JsonObject { ["player"] = Fields(p, "gold", "xp", "gem"), ["claim_data"] = new JsonObject { [message.messageType] = message.data } };
    }

    JsonNode LevelUp(ServerPlayer p, ServerMonster m)
    {
        if (m.level >= Constant("max_level")) return ErrorNode("This monster is at its max level.");
        int cost = MonsterCollection.LevelUpXpCost(m.level, m.grade);
        if (p.xp < cost) return ErrorNode("Not enough orbs.");
        p.xp -= cost;
        m.level++;
        return new JsonObject { ["player"] = Fields(p, "xp", "power"), ["player_monster"] = new JsonObject { ["level"] = m.level } };
    }

    JsonNode GradeUp(ServerPlayer p, ServerMonster m)
    {
        if (m.level < Constant("max_level")) return ErrorNode("Reach the max level first.");
        if (m.grade >= Constant("max_grade")) return ErrorNode("This monster is at its max grade.");
        GradeUpCostObj cost = MonsterCollection.GradeUpCost(m.grade);
        if (p.gold < cost.goldCost) return ErrorNode("Not enough gold.");
        if (p.xp < cost.xpCost) return ErrorNode("Not enough orbs.");
        p.gold -= cost.goldCost;
        p.xp -= cost.xpCost;
        m.grade++;
        m.level = 1;
        return new JsonObject { ["player"] = Fields(p, "xp", "gold", "power"), ["player_monster"] = new JsonObject { ["grade"] = m.grade, ["level"] = m.level } };
    }

    /// <summary>
    /// MutateMenu's numbers: rarity squared thousand gold (twice that to keep the species), a rank-up
    /// chance of 100 / rarity squared percent, sure once the fail count reaches the rarity's limit.
    /// </summary>
    JsonNode Mutate(ServerPlayer p, ServerMonster m, bool keepSpecies)
    {
        int cost = m.rarity * m.rarity * 1000 * (keepSpecies ? 2 : 1);
        if (p.gold < cost) return ErrorNode("Not enough gold.");
        p.gold -= cost;
        if (m.rarity < Constant("max_rarity"))
        {
            JsonNode limitNode = ConstantNode("mutate_rarity_up_fail_limit")[m.rarity.ToString()];
            int limit = limitNode == null ? 0 : (int)limitNode;
            int chance = m.mutateFailCount >= limit ? 100 : (int)Math.Floor(100f / (m.rarity * m.rarity));
            if (random.Next(100) < chance)
            {
                m.rarity++;
                m.mutateFailCount = 0;
            }
            else
            {
                m.mutateFailCount++;
            }
        }
        if (!keepSpecies) m.monsterId = RandomMonsterId();
        m.characteristic = RandomCharacteristic();
        int isNew = p.mondex.Add(m.monsterId) ? 1 : 0;
        return new JsonObject
        {
            ["player"] = Fields(p, "gold", "xp", "power"),
            ["player_monster"] = new JsonObject { ["rarity"] = m.rarity, ["monster_id"] = m.monsterId, ["characteristic"] = m.characteristic, ["mutate_fail_count"] = m.mutateFailCount },
            ["new_mondex_registered"] = isNew, ["new_portrait_registered"] = isNew
        };
    }

    /// <summary>Another player with caves, or a seeded one; pillage is pillage_constants' share of their resources.</summary>
    JsonNode RandomEnemy(ServerPlayer p)
    {
        List<ServerPlayer> candidates = opponents.Concat(players.Values.Where(o => o != p && o.CaveCount > 0)).ToList();
        ServerPlayer target = candidates[random.Next(candidates.Count)];
        JsonNode pillage = ConstantNode("pillage_constants");
        p.target = target;
        p.pillageGold = (int)(target.gold * (double)pillage["gold_percent"]);
        p.pillageXp = (int)(target.xp * (double)pillage["xp_percent"]);
        return new JsonObject { ["target_data"] = PlayerData(target), ["pillagable_resource"] = new JsonObject { ["gold"] = p.pillageGold, ["xp"] = p.pillageXp } };
    }

    JsonNode StartCombat(ServerPlayer p, string videoKey)
    {
        if (p.target == null) return ErrorNode("Find a match first.");
        if (videoKey != null)
        {
            if (!TakeVideoKey(p, videoKey)) return ErrorNode("invalid ads key");
            p.remainingEnergyVideoCount--;
            p.lastEnergyVideoUnix = (int)Now;
        }
        else
        {
            if (p.energy < Constant("energy_per_combat")) return ErrorNode("Not enough energy.");
            p.energy -= Constant("energy_per_combat");
        }
        p.shieldEndTime = 0;
        p.currentCombatKey = NewKey();
        if (p.target.token != null) p.target.attackedUntil = Now + 100;
        JsonObject player = Fields(p, "energy", "energy_regen_start_time", "shield_end_time", "remaining_energy_video_count", "last_energy_video_unix");
        player["current_combat_key"] = p.currentCombatKey;
        return new JsonObject { ["player"] = player };
    }

    /// <summary>The key proves the result: SHA-256 of key_isWin_seconds. A win takes the pillage; a faster win earns more stars.</summary>
    JsonNode EndCombat(ServerPlayer p, Dictionary<string, string> form)
    {
        int isWin = FormInt(form, "is_win"), seconds = FormInt(form, "battle_seconds");
        if (p.currentCombatKey == null || form.GetValueOrDefault("encrypted_key") != Hash(p.currentCombatKey + "_" + isWin + "_" + seconds))
        {
            return ErrorNode("invalid combat");
        }
        p.currentCombatKey = null;
        int gold = 0, xp = 0, stars = 0;
        if (isWin == 1)
        {
            gold = Math.Min(p.pillageGold, p.target.gold);
            xp = Math.Min(p.pillageXp, p.target.xp);
            p.target.gold -= gold;
            p.target.xp -= xp;
            p.gold += gold;
            p.xp += xp;
            stars = seconds <= 33 ? 3 : seconds <= 66 ? 2 : 1;
        }
        p.target.attackedUntil = 0;
        p.currentPillageKey = NewKey();
        return new JsonObject
        {
            ["player"] = Fields(p, "gold", "xp", "current_pillage_key"),
            ["pillage"] = new JsonObject { ["gold"] = gold, ["xp"] = xp, ["combat_star"] = stars }
        };
    }

    JsonNode BuyResourcePackage(ServerPlayer p, string productId)
    {
        JsonNode package = ConstantNode("resource_packages")[productId];
        if (package == null) return ErrorNode("Unknown package.");
        int cost = (int)package["cost"];
        if (p.gem < cost) return ErrorNode("Not enough gems.");
        p.gem -= cost;
        var changed = new List<string> { "gem" };
        foreach (JsonNode item in package["items"].AsArray())
        {
            string type = (string)item["item_type"];
            int count = (int)item["count"];
            switch (type)
            {
                case "gold": p.gold += count; break;
                case "xp": p.xp += count; break;
                case "gem": p.gem += count; break;
                case "energy": p.energy += count; changed.Add("energy_regen_start_time"); break;
            }
            changed.Add(type);
        }
        return new JsonObject { ["player"] = Fields(p, changed.Distinct().ToArray()) };
    }
}
