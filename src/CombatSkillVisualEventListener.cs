/// <summary>
/// Listener component that answers CombatSkillVisualEvent raises with its response.
/// </summary>
public class CombatSkillVisualEventListener : GameEventListener<CombatSkillVisualEvent, CombatSkillVisualUnityEvent>
{
}
