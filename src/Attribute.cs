using System.Collections.Generic;

/// <summary>
/// A combat stat of a monster. Each buff adds its amount to the value until it is removed; the same
/// buff applied again replaces its amount instead of stacking.
/// </summary>
public class Attribute
{
    public AttributeType attributeType;
    public int value;

    private Dictionary<SkillEffect, int> skillEffectModifiers = new Dictionary<SkillEffect, int>();

    public Attribute(AttributeType attributeType, int value)
    {
        this.attributeType = attributeType;
        this.value = value;
    }

    public void AddSkillEffectModifiers(SkillEffect skillEffect, int amount)
    {
        RemoveSkillEffectModifiers(skillEffect);
        skillEffectModifiers.Add(skillEffect, amount);
        value += amount;
    }

    public void RemoveSkillEffectModifiers(SkillEffect skillEffect)
    {
        int amount;
        if (skillEffectModifiers.TryGetValue(skillEffect, out amount))
        {
            skillEffectModifiers.Remove(skillEffect);
            value -= amount;
        }
    }
}
