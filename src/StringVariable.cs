using UnityEngine;

/// <summary>
/// A shared string; null until something sets it.
/// </summary>
[CreateAssetMenu(menuName = "SO/Variables/StringVariable")]
public class StringVariable : ScriptableObject
{
    [System.NonSerialized]
    public string Value;
}
