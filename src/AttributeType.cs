/// <summary>
/// Kinds of monster combat stat an Attribute can hold, plus None.
/// </summary>
public enum AttributeType
{
    None,
    Attack,
    Defense,
    Stamina,
    CurrentHp,
    MoveSpeed,
}
