/// <summary>
/// The two sides of a combat, by team id.
/// </summary>
public enum SidesCombat
{
    MYPARTY = 0,
    ENEMYPARTY = 1,
}
