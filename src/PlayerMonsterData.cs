/*
 * Reads one owned monster from a server JSON node and derives its stats on demand. The config
 * lookups and the four stats are recomputed from the static collections on every read. Changes to
 * Level or CharacteristicId therefore show at once, and an id missing from a collection surfaces
 * only when a property is read.
 */
using SimpleJSON;

/// <summary>
/// One monster a player owns; its stats follow MonsterCollection's formulas.
/// </summary>
public class PlayerMonsterData
{
    public long id;
    public int monsterId;
    public int rarity;
    public int grade;
    public int mutateFailCount;
    public int caveIndex;
    public int caveSlot;

    /// <summary>
    /// These two are settable, and the stat properties read them each time.
    /// </summary>
    public int Level { get; set; }
    public int CharacteristicId { get; set; }

    public PlayerMonsterData(JSONNode jsonNode)
    {
        // The id is parsed from its string value, so a missing or non-numeric id throws here.
        id = long.Parse(jsonNode["id"].Value);
        monsterId = jsonNode["monster_id"].AsInt;
        rarity = jsonNode["rarity"].AsInt;
        grade = jsonNode["grade"].AsInt;
        Level = jsonNode["level"].AsInt;
        CharacteristicId = jsonNode["characteristic"].AsInt;
        mutateFailCount = jsonNode["mutate_fail_count"].AsInt;
        caveIndex = jsonNode["cave_index"].AsInt;
        caveSlot = jsonNode["cave_slot"].AsInt;
    }

    public MonsterConfig MonsterConfig
    {
        get { return MonsterCollection.monsterConfigs[monsterId]; }
    }

    public MonsterCharacteristicConfig MonsterCharacteristicConfig
    {
        get { return MonsterCharacteristicCollection.monsterCharacteristicConfigs[CharacteristicId]; }
    }

    public RarityConfig RarityConfig
    {
        get { return RarityCollection.rarityConfigs[rarity]; }
    }

    public int Attack
    {
        // Attack, Defense and Stamina all pass the same five inputs to their formula.
        get { return MonsterCollection.Attack(MonsterConfig, rarity, grade, Level, MonsterCharacteristicConfig); }
    }

    public int Defense
    {
        get { return MonsterCollection.Defense(MonsterConfig, rarity, grade, Level, MonsterCharacteristicConfig); }
    }

    public int Stamina
    {
        get { return MonsterCollection.Stamina(MonsterConfig, rarity, grade, Level, MonsterCharacteristicConfig); }
    }

    /// <summary>
    /// Move speed depends only on the species and the characteristic, not on rarity, grade or
    /// level.
    /// </summary>
    public int MoveSpeed
    {
        get { return MonsterCollection.MoveSpeed(MonsterConfig, MonsterCharacteristicConfig); }
    }
}
