/// <summary>
/// Target is first, so an owner or attachment the data leaves out means the target, not the caster.
/// </summary>
public enum TargetType
{
    Target,
    Self,
    Ally,
    Enemy,
    AllyAndEnemy,
}
