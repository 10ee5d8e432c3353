using UnityEngine;

/// <summary>
/// The scene's main camera, taken again by each scene's properties when the scene starts.
/// </summary>
[CreateAssetMenu(menuName = "SO/Variables/CameraVariable")]
public class CameraVariable : ScriptableObject
{
    [System.NonSerialized]
    public Camera Value;

    public void init()
    {
        Value = Camera.main;
    }
}
