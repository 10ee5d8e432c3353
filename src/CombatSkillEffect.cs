/*
 * Skill effects bound to one MonsterCombat target, each applying one kind of SkillEffect when
 * Apply is called with the caster. Damage, buff and heal amounts scale an attribute of the
 * MonsterCombat that SkillEffect.OwnerOfAttribute returns. Buffs and stuns keep their own combat
 * clock, fed through UpdateCombatTime, which also expires them. Buffs record their end times in
 * the target's buffEndTimes dictionary, which the buff-removal effect clears outright.
 */
using System;
using System.Collections.Generic;
using Models;
using UnityEngine;

public abstract class CombatSkillEffect
{
    /// <summary>
    /// The monster every Apply call on this instance acts on; only the caster changes from call to
    /// call.
    /// </summary>
    public MonsterCombat target;

    public abstract void Apply(MonsterCombat caster, SkillEffect skillEffect);

    public CombatSkillEffect(MonsterCombat target)
    {
        this.target = target;
    }
}

public class CombatSkillEffectDamage : CombatSkillEffect
{
    public CombatSkillEffectDamage(MonsterCombat target)
        : base(target)
    {
    }

    public override void Apply(MonsterCombat caster, SkillEffect skillEffect)
    {
        float typeEffectiveness = CalculateTypeEffectiveness(caster);
        MonsterCombat owner = skillEffect.OwnerOfAttribute(caster, target);
        // Damage is amount times A*A/(A+D) times the type multiplier, rounded up, where A is the
        // scaling attribute and D the target's Defense. Example: amount 1.5, A 20, D 20 gives
        // 400/40 = 10, then 15, then 19.5 with a 1.3 multiplier, rounded up to 20.
        int damage = Mathf.CeilToInt(skillEffect.amount * (owner.attributes[skillEffect.amountOfAttribute].value * owner.attributes[skillEffect.amountOfAttribute].value / (owner.attributes[skillEffect.amountOfAttribute].value + target.attributes[AttributeType.Defense].value)) * typeEffectiveness);
        // The extra point means a hit whose product rounds to 0 still deals 1; the example above
        // ends at 21.
        damage += 1;
        // HP is floored at 0 rather than going negative.
        target.attributes[AttributeType.CurrentHp].value = Mathf.Max(0, target.attributes[AttributeType.CurrentHp].value - damage);
        target.damagedTween.StartTween();
    }

    /// <summary>
    /// Looks up a multiplier from the caster's and target's monster types; any pair without a case
    /// keeps 1, so a LAND_MELEE caster is always neutral. The table is one-sided: AIR_RANGE hitting
    /// LAND_RANGE gives 0.7, while LAND_RANGE hitting AIR_RANGE gives 1.2.
    /// </summary>
    float CalculateTypeEffectiveness(MonsterCombat caster)
    {
        float effectiveness = 1f;
        MonsterType casterType = caster.playerMonsterData.MonsterConfig.monsterType;
        MonsterType targetType = target.playerMonsterData.MonsterConfig.monsterType;
        switch (casterType)
        {
            case MonsterType.AIR_RANGE:
                switch (targetType)
                {
                    case MonsterType.LAND_MELEE:
                        effectiveness = 1.3f;
                        break;
                    case MonsterType.LAND_RANGE:
                        effectiveness = 0.7f;
                        break;
                }
                break;
            case MonsterType.AIR_MELEE:
                switch (targetType)
                {
                    case MonsterType.LAND_RANGE:
                        effectiveness = 1.3f;
                        break;
                    case MonsterType.AIR_RANGE:
                        effectiveness = 0.7f;
                        break;
                }
                break;
            case MonsterType.LAND_RANGE:
                switch (targetType)
                {
                    case MonsterType.AIR_RANGE:
                        effectiveness = 1.2f;
                        break;
                    case MonsterType.AIR_MELEE:
                        effectiveness = 0.6f;
                        break;
                }
                break;
        }
        return effectiveness;
    }
}

public class CombatSkillEffectBuff : CombatSkillEffect
{
    /// <summary>
    /// Last time passed to UpdateCombatTime; it stays 0 until the first call, and Apply computes
    /// buff end times from it.
    /// </summary>
    float combatTime;
    public CombatSkillEffectBuff(MonsterCombat target)
        : base(target)
    {
    }

    public override void Apply(MonsterCombat caster, SkillEffect skillEffect)
    {
        MonsterCombat owner = skillEffect.OwnerOfAttribute(caster, target);
        // The buff size is the skill amount times the owner's scaling attribute, rounded up; for
        // example 0.25 times 50 gives 12.5, so 13.
        int amount = Mathf.CeilToInt(skillEffect.amount * owner.attributes[skillEffect.amountOfAttribute].value);
        target.attributes[skillEffect.buffAttribute].AddSkillEffectModifiers(skillEffect, amount);
        float endTime = combatTime + skillEffect.effectDuration;
        // Reapplying the same SkillEffect overwrites its end time, so the duration is refreshed
        // rather than a second entry being added.
        if (target.buffEndTimes.ContainsKey(skillEffect))
        {
            target.buffEndTimes[skillEffect] = endTime;
        } else
        {
            target.buffEndTimes.Add(skillEffect, endTime);
        }
    }

    public void UpdateCombatTime(float combatTime)
    {
        this.combatTime = combatTime;
        // Keys are copied first because removing from a dictionary while enumerating it throws.
        List<SkillEffect> keys = new List<SkillEffect>(target.buffEndTimes.Keys);
        for (int i = 0; i < keys.Count; ++i)
        {
            SkillEffect key = keys[i];
            // The comparison is strict, so a buff ending exactly at the current time expires on
            // the next update.
            if (combatTime > target.buffEndTimes[key])
            {
                target.buffEndTimes.Remove(key);
                target.attributes[key.buffAttribute].RemoveSkillEffectModifiers(key);
            }
        }
    }
}

public class CombatSkillEffectRemoveBuff : CombatSkillEffect
{
    public CombatSkillEffectRemoveBuff(MonsterCombat target)
        : base(target)
    {
    }

    /// <summary>
    /// Strips every buff recorded on the target, removing both its end time and its attribute
    /// modifiers, whatever SkillEffect or caster is passed.
    /// </summary>
    public override void Apply(MonsterCombat caster, SkillEffect skillEffect)
    {
        List<SkillEffect> keys = new List<SkillEffect>(target.buffEndTimes.Keys);
        for (int i = 0; i < keys.Count; ++i)
        {
            SkillEffect key = keys[i];
            target.buffEndTimes.Remove(key);
            target.attributes[key.buffAttribute].RemoveSkillEffectModifiers(key);
        }
    }
}

public class CombatSkillEffectStun : CombatSkillEffect
{
    /// <summary>
    /// Starts at -1; any value of 0 or below means not stunned. Apply sets it to an end time and
    /// UpdateCombatTime resets it to 0 once that time passes.
    /// </summary>
    public float stunEndTime;
    float combatTime;
    public CombatSkillEffectStun(MonsterCombat target)
        : base(target) {
        stunEndTime = -1;
    }

    public override void Apply(MonsterCombat caster, SkillEffect skillEffect)
    {
        // The stun ends effectDuration after the last combat time received; for example 12.0 plus
        // 2.5 ends at 14.5.
        stunEndTime = combatTime + skillEffect.effectDuration;
        // A skill in progress is cancelled visually before the monster is put into its idle pose.
        if (target.isPerformingSkill)
        {
            target.monster.VisualCancelSkill();
        }
        target.monster.VisualIdle();
    }

    public void UpdateCombatTime(float combatTime)
    {
        this.combatTime = combatTime;
        // Once past the end time the value drops to 0, so IsStun turns false and PostPerformSkill
        // runs just once per stun.
        if (IsStun && combatTime > stunEndTime)
        {
            stunEndTime = 0;
            target.PostPerformSkill();
        }
    }

    public bool IsStun
    {
       get { return stunEndTime > 0f; }
    }
}

public class CombatSkillEffectHeal : CombatSkillEffect
{
    public CombatSkillEffectHeal(MonsterCombat target)
        : base(target)
    {
    }

    public override void Apply(MonsterCombat caster, SkillEffect skillEffect)
    {
        MonsterCombat owner = skillEffect.OwnerOfAttribute(caster, target);
        int healAmount = Mathf.CeilToInt(skillEffect.amount * owner.attributes[skillEffect.amountOfAttribute].value);
        // HP is capped at the target's Stamina attribute; with HP 80, Stamina 100 and a heal of 30
        // the result is 100.
        target.attributes[AttributeType.CurrentHp].value = Math.Min(target.attributes[AttributeType.CurrentHp].value + healAmount, target.attributes[AttributeType.Stamina].value);
        target.healedTween.StartTween();
    }
}
