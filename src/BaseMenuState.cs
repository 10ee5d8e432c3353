/// <summary>
/// Whether the base menu is normal or changing a monster's position.
/// </summary>
public enum BaseMenuState
{
    Normal,
    MonsterPositionChange,
}
