/// <summary>
/// Stages of a combat: before start, started, won, lost, or none.
/// </summary>
public enum CombatStatus
{
    None,
    PreStartCombat,
    StartCombat,
    WinCombat,
    LoseCombat,
}
