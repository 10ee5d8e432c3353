using UnityEngine;

/// <summary>
/// Raised when a value of the player changes; the transform, if any, is where the change came from.
/// </summary>
[CreateAssetMenu(menuName = "SO/Events/TransformEvent")]
public class TransformEvent : GameEvent<TransformUnityEvent>
{
    public void Raise(Transform fromObject)
    {
        foreach (TransformUnityEvent response in Responses)
        {
            response.Invoke(fromObject);
        }
    }
}
