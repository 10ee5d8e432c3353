using UnityEngine;

/// <summary>
/// A scene that takes touches and clicks. Down is reported when a touch starts (isNewInteraction)
/// and every frame it is held; up when it ends.
/// </summary>
public interface ControlInterface
{
    void OnMouseDownEvent(Vector3 position, bool isNewInteraction, int touchId);
    void OnMouseUpEvent(Vector3 position, bool isNewInteraction, int touchId);
}
