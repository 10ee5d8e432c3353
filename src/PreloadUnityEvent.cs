/*
 * A serializable Unity event that carries only a preload stage.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class PreloadUnityEvent : UnityEvent<PreloadStatus>
{
}
