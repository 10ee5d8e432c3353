using UnityEngine;

/// <summary>
/// The ground above the caves; scenery with no behaviour of its own.
/// </summary>
public class SurfaceObject : MonoBehaviour
{
}
