/// <summary>
/// Monster kinds, each pairing land or air with melee or ranged attacks.
/// </summary>
public enum MonsterType
{
    LAND_MELEE,
    LAND_RANGE,
    AIR_RANGE,
    AIR_MELEE,
}
