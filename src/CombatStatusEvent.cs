using UnityEngine;

/// <summary>
/// Raised when the combat moves to another status, for the scene and the combat world.
/// </summary>
[CreateAssetMenu(menuName = "SO/Events/CombatStatusEvent")]
public class CombatStatusEvent : GameEvent<CombatStatusUnityEvent>
{
    public void Raise(CombatStatus combatStatus)
    {
        foreach (CombatStatusUnityEvent response in Responses)
        {
            response.Invoke(combatStatus);
        }
    }
}
