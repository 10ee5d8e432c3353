/*
 * Serializable event with the skill visual, the monster it attaches on, caster and target.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class CombatSkillVisualUnityEvent : UnityEvent<SkillVisual, MonsterCombat, MonsterCombat, MonsterCombat>
{
}
