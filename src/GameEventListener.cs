using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Listens to an event asset while enabled and answers with its response.
/// </summary>
public class GameEventListener<TEvent, TResponse> : MonoBehaviour
    where TEvent : GameEvent<TResponse>
    where TResponse : UnityEventBase
{
    public TEvent gameEvent;
    public TResponse response;

    void OnEnable()
    {
        if (gameEvent != null)
        {
            gameEvent.Register(response);
        }
    }

    void OnDisable()
    {
        if (gameEvent != null)
        {
            gameEvent.Unregister(response);
        }
    }
}
