/*
 * Turns a JSON array of characteristic records into MonsterCharacteristicConfig objects held in a
 * static dictionary keyed by id. Each record carries an id, a name and four stat modifiers used by
 * MonsterCollection's stat formulas. A modifier whose key is missing defaults to 0, so a
 * characteristic can affect only some stats.
 */
using System.Collections.Generic;
using SimpleJSON;

public class MonsterCharacteristicConfig
{
    public int id;
    public string name;
    public float attackPercentage;
    public float defensePercentage;
    public float staminaPercentage;
    public float speedPercentage;
    
    public MonsterCharacteristicConfig(JSONNode jsonNode)
    {
        id = jsonNode["id"].AsInt;
        name = jsonNode["name"].Value;
        attackPercentage = jsonNode["attack"] == null ? 0 : jsonNode["attack"].AsFloat;
        defensePercentage = jsonNode["defense"] == null ? 0 : jsonNode["defense"].AsFloat;
        staminaPercentage = jsonNode["stamina"] == null ? 0 : jsonNode["stamina"].AsFloat;
        speedPercentage = jsonNode["speed"] == null ? 0 : jsonNode["speed"].AsFloat;
    }
}

public class MonsterCharacteristicCollection
{
    public static Dictionary<int, MonsterCharacteristicConfig> monsterCharacteristicConfigs;

    public static void LoadData(JSONArray jsonArray)
    {
        // Each call builds a fresh dictionary and drops any earlier set; until the first call the
        // field is null.
        monsterCharacteristicConfigs = new Dictionary<int, MonsterCharacteristicConfig>();
        foreach (JSONNode childNode in jsonArray)
        {
            MonsterCharacteristicConfig monsterCharacteristicConfig = new MonsterCharacteristicConfig(childNode);
            // Dictionary.Add throws on a repeated key, so every id in the array must be unique.
            monsterCharacteristicConfigs.Add(monsterCharacteristicConfig.id, monsterCharacteristicConfig);
        }
    }
}
