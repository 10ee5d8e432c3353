/// <summary>
/// The player's resource kinds: gold, orbs (Xp), gems and energy.
/// </summary>
public enum GameResource
{
    Gold,
    Xp,
    Gem,
    Energy,
}
