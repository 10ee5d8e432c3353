using UnityEngine;

/// <summary>
/// Raised by a monster in combat when a skill visual should appear on a monster.
/// </summary>
[CreateAssetMenu(menuName = "SO/Events/CombatSkillVisualEvent")]
public class CombatSkillVisualEvent : GameEvent<CombatSkillVisualUnityEvent>
{
    public void Raise(SkillVisual skillVisual, MonsterCombat attachOn, MonsterCombat caster, MonsterCombat target)
    {
        foreach (CombatSkillVisualUnityEvent response in Responses)
        {
            response.Invoke(skillVisual, attachOn, caster, target);
        }
    }
}
