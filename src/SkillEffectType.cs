/// <summary>
/// Kinds of skill effect, from damage and healing to buff removal.
/// </summary>
public enum SkillEffectType
{
    Dmg,
    Heal,
    Stun,
    Confuse,
    Poison,
    Buff,
    RemoveBuff,
    RemoveStatusEffect,
}
