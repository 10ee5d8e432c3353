using SimpleJSON;
using UnityEngine;

/// <summary>
/// Raised by a monster in combat (its death, a change of its HP) for every listener in the combat.
/// </summary>
[CreateAssetMenu(menuName = "SO/Events/CombatEvent")]
public class CombatEvent : GameEvent<CombatUnityEvent>
{
    public void Raise(Monster monster, JSONNode data)
    {
        foreach (CombatUnityEvent response in Responses)
        {
            response.Invoke(monster, data);
        }
    }
}
