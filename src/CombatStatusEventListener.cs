/// <summary>
/// Listener component that answers CombatStatusEvent raises with the new status.
/// </summary>
public class CombatStatusEventListener : GameEventListener<CombatStatusEvent, CombatStatusUnityEvent>
{
}
