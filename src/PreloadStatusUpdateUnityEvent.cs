/*
 * A serializable Unity event that carries a preload stage and a flag.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class PreloadStatusUpdateUnityEvent : UnityEvent<PreloadStatus, bool>
{
}
