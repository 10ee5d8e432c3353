/*
 * Builds one monster definition from a JSON record: its type, base stats, collider geometry, two
 * skill ids and display text. The constructor only stores ids and names. Skill resolves an id
 * through SkillCollection's dictionary, and the portrait properties load sprites through
 * GameState, so those lookups work only once skills and sprites are available.
 */
using SimpleJSON;
using UnityEngine;

public class MonsterConfig
{
    public int id;
    public string name;
    public MonsterType monsterType;
    public string portraitSprite;
    public int baseAttack;
    public int baseDefense;
    public int baseStamina;
    public int baseMoveSpeed;
    public Vector2 colOffset;
    public Vector2 colSize;
    public float attackColXPos;
    public float attackColXScale;
    public int[] skillIds;
    public string storyDescription;

    public MonsterConfig(JSONNode jsonNode)
    {
        id = jsonNode["id"].AsInt;
        name = jsonNode["name"].Value;
        string monsterTypeStr = jsonNode["type"].Value;
        // A type string other than these three leaves monsterType at the enum's default value.
        if (monsterTypeStr == "land_melee")
            monsterType = MonsterType.LAND_MELEE;
        else if (monsterTypeStr == "land_range")
            monsterType = MonsterType.LAND_RANGE;
        else if (monsterTypeStr == "air_range")
            monsterType = MonsterType.AIR_RANGE;
        // Without a present portrait key the field stays null, and both portrait properties then
        // fall back to the new-player portrait.
        portraitSprite = !GameUtil.Present(jsonNode["display_portrait_sprite"]) ? null : jsonNode["display_portrait_sprite"].Value;
        baseAttack = jsonNode["base_attack"].AsInt;
        baseDefense = jsonNode["base_defense"].AsInt;
        baseStamina = jsonNode["base_stamina"].AsInt;
        baseMoveSpeed = jsonNode["base_move_speed"].AsInt;
        // Offsets default to 0 and sizes to 1, so a record without collider keys gets a unit box
        // centred on the origin.
        colOffset = new Vector2
        {
            x = jsonNode["col_x_offset"] == null ? 0 : jsonNode["col_x_offset"].AsFloat,
            y = jsonNode["col_y_offset"] == null ? 0 : jsonNode["col_y_offset"].AsFloat
        };
        colSize = new Vector2
        {
            x = jsonNode["col_x_size"] == null ? 1 : jsonNode["col_x_size"].AsFloat,
            y = jsonNode["col_y_size"] == null ? 1 : jsonNode["col_y_size"].AsFloat
        };
        attackColXPos = jsonNode["attack_col_x_pos"] == null ? 0 : jsonNode["attack_col_x_pos"].AsFloat;
        attackColXScale = jsonNode["attack_col_x_scale"] == null ? 1 : jsonNode["attack_col_x_scale"].AsFloat;
        // Index 0 holds the fast skill and index 1 the charge skill; Skill(index) relies on this
        // order.
        skillIds = new[] {jsonNode["fast_skill_id"].AsInt, jsonNode["charge_skill_id"].AsInt};
        // The literal text "null" is treated like a missing key and replaced with the placeholder
        // text.
        storyDescription = jsonNode["story"] == null || jsonNode["story"].Value == "null"
            ? "Making In Progress"
            : jsonNode["story"].Value;
    }
    
    public SkillConfig Skill(int index)
    {
        // An index outside 0..1 returns null instead of throwing, but a stored id missing from
        // SkillCollection.skillConfigs makes the dictionary indexer throw.
        return 0 <= index && index < skillIds.Length ? SkillCollection.skillConfigs[skillIds[index]] : null;
    }

    public Sprite Portrait
    {
        get
        {
            // Element 1 of the sprite sheet is the portrait crop; FullBodyPortrait below takes
            // element 0.
            return portraitSprite == null ? GameState.LoadSprite(Constants.NEW_PLAYER_PORTRAIT) : GameState.LoadSpriteSheets(portraitSprite)[1];
        }
    }

    public Sprite FullBodyPortrait
    {
        get
        {
            return portraitSprite == null ? GameState.LoadSprite(Constants.NEW_PLAYER_PORTRAIT) : GameState.LoadSpriteSheets(portraitSprite)[0];
        }
    }
}
