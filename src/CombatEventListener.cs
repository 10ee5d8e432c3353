/// <summary>
/// A monster's (or the combat's) listener for combat events; a dying monster turns its own off.
/// </summary>
public class CombatEventListener : GameEventListener<CombatEvent, CombatUnityEvent>
{
}
