namespace StrongholdCombat
{
    /// <summary>
    /// Team ids of a combat: the player's monsters and the opponent's.
    /// </summary>
    public enum Team
    {
        TEAM_PLAYER = 0,
        TEAM_OPPONENT = 1,
    }
}
