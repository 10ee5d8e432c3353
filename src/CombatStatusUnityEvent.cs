/*
 * Serializable event carrying the CombatStatus that a combat moved to.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class CombatStatusUnityEvent : UnityEvent<CombatStatus>
{
}
