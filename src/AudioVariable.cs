using UnityEngine;

/// <summary>
/// A clip to play, either as background music or as a sound effect.
/// </summary>
[CreateAssetMenu(menuName = "SO/Variables/AudioVariable")]
public class AudioVariable : ScriptableObject
{
    public AudioClip clip;
    public bool isMusic;
}
