using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An event asset that carries a call from data or a prefab to every listener component registered
/// with it.
/// </summary>
public class GameEvent<TResponse> : ScriptableObject where TResponse : UnityEventBase
{
    private readonly List<TResponse> responses = new List<TResponse>();

    public void Register(TResponse response)
    {
        responses.Add(response);
    }

    public void Unregister(TResponse response)
    {
        responses.Remove(response);
    }

    protected TResponse[] Responses
    {
        get { return responses.ToArray(); }
    }
}
