/*
 * Parses a skill record into a SkillConfig holding its name, its description and an ordered list
 * of SkillEffect entries, each of which parses its own list of SkillVisual entries. SkillEffect
 * maps string codes onto enum values for effect type, attributes, owner and target. It then
 * derives a duration from the effect type and target count. An unknown effect or target string is
 * reported through GameUtil.EditorError and leaves the field at its default, while an unknown
 * attribute string becomes AttributeType.None.
 */
using System.Collections.Generic;
using SimpleJSON;

public class SkillConfig
{
    public int id;
    public string name;
    public string description;
    public List<SkillEffect> skillEffects;

    public SkillConfig(JSONNode jsonNode)
    {
        id = jsonNode["id"].AsInt;
        name = jsonNode["name"].Value;
        description = jsonNode["description"].Value;
        skillEffects = new List<SkillEffect>();
        // The as cast yields null if skill_effects is missing or not an array, and the loop would
        // then throw, so each record needs this key as an array, even an empty one.
        JSONArray skillEffectsJsonNode = (jsonNode["skill_effects"] as JSONArray);
        for (int i = 0; i < skillEffectsJsonNode.Count; i++)
        {
            SkillEffect skillEffect = new SkillEffect(skillEffectsJsonNode[i]);
            skillEffects.Add(skillEffect);
        }
    }
}

public class SkillEffect
{
    public List<SkillVisual> skillVisuals;

    public SkillEffectType effectType;
    public float amount;
    public AttributeType amountOfAttribute;
    /// <summary>
    /// Kept private and read only through OwnerOfAttribute, which turns it into a concrete
    /// combatant.
    /// </summary>
    private TargetType _ownerOfAttribute;
    public AttributeType buffAttribute;
    public TargetType targetType;
    public int targetCount;
    public int effectDuration;

    public SkillEffect(JSONNode jsonNode)
    {
        string effectTypeStr = jsonNode["effect_type"].Value;
        switch (effectTypeStr)
        {
            case "dmg":
                effectType = SkillEffectType.Dmg;
                break;
            case "heal":
                effectType = SkillEffectType.Heal;
                break;
            case "stun":
                effectType = SkillEffectType.Stun;
                break;
            case "confuse":
                effectType = SkillEffectType.Confuse;
                break;
            case "poison":
                effectType = SkillEffectType.Poison;
                break;
            case "buff":
                effectType = SkillEffectType.Buff;
                break;
            case "remove_buff":
                effectType = SkillEffectType.RemoveBuff;
                break;
            case "remove_status_effect":
                effectType = SkillEffectType.RemoveStatusEffect;
                break;
            default:
                GameUtil.EditorError("Invalid skill effect type: " + jsonNode["effect_type"].Value);
                break;
        }
        amount = jsonNode["amount"].AsFloat;
        // This accepts current_hp, which buff_attribute below does not.
        string amountOfAttributeStr = jsonNode["amount_of_attribute"].Value;
        switch (amountOfAttributeStr)
        {
            case "attack":
                amountOfAttribute = AttributeType.Attack;
                break;
            case "stamina":
                amountOfAttribute = AttributeType.Stamina;
                break;
            case "defense":
                amountOfAttribute = AttributeType.Defense;
                break;
            case "move_speed":
                amountOfAttribute = AttributeType.MoveSpeed;
                break;
            case "current_hp":
                amountOfAttribute = AttributeType.CurrentHp;
                break;
            default:
                amountOfAttribute = AttributeType.None;
                break;
        }
        string ownerOfAttributeStr = jsonNode["owner_of_attribute"].Value;
        // Any other string leaves the field at its default value, and OwnerOfAttribute then
        // returns the caster only if that default equals TargetType.Self.
        switch (ownerOfAttributeStr)
        {
            case "self":
                _ownerOfAttribute = TargetType.Self;
                break;
            case "target":
                _ownerOfAttribute = TargetType.Target;
                break;
        }
        string buffAttributeStr = jsonNode["buff_attribute"].Value;
        switch (buffAttributeStr)
        {
            case "attack":
                buffAttribute = AttributeType.Attack;
                break;
            case "stamina":
                buffAttribute = AttributeType.Stamina;
                break;
            case "defense":
                buffAttribute = AttributeType.Defense;
                break;
            case "move_speed":
                buffAttribute = AttributeType.MoveSpeed;
                break;
            default:
                buffAttribute = AttributeType.None;
                break;
        }
        string targetTypeStr = jsonNode["target_type"].Value;
        switch (targetTypeStr)
        {
            case "self":
                targetType = TargetType.Self;
                break;
            case "ally":
                targetType = TargetType.Ally;
                break;
            case "enemy":
                targetType = TargetType.Enemy;
                break;
            case "ally_and_enemy":
                targetType = TargetType.AllyAndEnemy;
                break;
            default:
                GameUtil.EditorError("Invalid target type: " + jsonNode["target_type"].Value);
                break;
        }
        targetCount = jsonNode["target_count"].AsInt;
        // This must run after effectType and targetCount are set. A buff on one target lasts 6, a
        // buff on more targets lasts 3, stun, confuse and poison last 3, and damage, heal and the
        // remove effects get 0.
        switch (effectType)
        {
            case SkillEffectType.Buff:
                effectDuration = targetCount == 1 ? 6 : 3;
                break;
            case SkillEffectType.Stun:
            case SkillEffectType.Confuse:
            case SkillEffectType.Poison:
                effectDuration = 3;
                break;
            default:
                effectDuration = 0;
                break;
        }
        skillVisuals = new List<SkillVisual>();
        // Like skill_effects, skill_visuals must be present as an array or the loop throws.
        JSONArray skillVisualsJsonNode = (jsonNode["skill_visuals"] as JSONArray);
        for (int i = 0; i < skillVisualsJsonNode.Count; i++)
        {
            SkillVisual skillVisual = new SkillVisual(skillVisualsJsonNode[i]);
            skillVisuals.Add(skillVisual);
        }
    }
    
    public MonsterCombat OwnerOfAttribute(MonsterCombat caster, MonsterCombat target)
    {
        // Returns the caster when the owner is Self and the target in every other case.
        return _ownerOfAttribute == TargetType.Self ? caster : target;
    }
}

public class SkillVisual
{
    public TargetType attachOn;
    public VisualType visualType;
    public string prefabUrl;

    /// <summary>
    /// Only "self"/"target" and "sprite"/"particle" are recognised; any other value leaves that
    /// field at its default with no error reported.
    /// </summary>
    public SkillVisual(JSONNode jsonNode)
    {
        string attachOnStr = jsonNode["attach_on"].Value;
        switch (attachOnStr)
        {
            case "self":
                attachOn = TargetType.Self;
                break;
            case "target":
                attachOn = TargetType.Target;
                break;
        }
        string visualTypeStr = jsonNode["visual_type"].Value;
        switch (visualTypeStr)
        {
            case "sprite":
                visualType = VisualType.Sprite;
                break;
            case "particle":
                visualType = VisualType.Particle;
                break;
        }
        // The prefab path is stored as given.
        prefabUrl = jsonNode["prefab_url"].Value;
    }
}
