/*
 * A Unity event that passes a Transform, made serializable for the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class TransformUnityEvent : UnityEvent<Transform>
{
}
