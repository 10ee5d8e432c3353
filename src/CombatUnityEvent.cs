/*
 * Serializable event carrying the monster concerned and the event's JSON data.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class CombatUnityEvent : UnityEvent<Monster, SimpleJSON.JSONNode>
{
}
