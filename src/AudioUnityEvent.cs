/*
 * Serializable event carrying an AudioVariable, such as a clip for AudioPlayer.Play.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class AudioUnityEvent : UnityEvent<AudioVariable>
{
}
