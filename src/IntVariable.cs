using UnityEngine;

/// <summary>
/// A shared int, such as a resource of the player, read by the menus that show it.
/// </summary>
[CreateAssetMenu(menuName = "SO/Variables/IntVariable")]
public class IntVariable : ScriptableObject
{
    public int Value;
}
