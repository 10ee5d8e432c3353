/// <summary>
/// The two ways a skill visual can be drawn.
/// </summary>
public enum VisualType
{
    Sprite,
    Particle,
}
