/*
 * Holds per-scene camera, tap, drag and background-music state as a ScriptableObject shared by
 * scene scripts. init must be called with the active Scene before playSoundFx, because that method
 * forwards to the stored scene.
 */
using UnityEngine;


public class SceneProperties : ScriptableObject {
	[HideInInspector]
	public Scene currentScene;
	public CameraVariable mainCam;

	[HideInInspector]
	public long lastTapTime = 0;
	[HideInInspector]
	public bool hasDrag = false;
	[HideInInspector]
	public Vector3 initialDragPosition;
	[HideInInspector]
	public Vector3 onDragPosition;
	[HideInInspector]
	public long initialTapTime = 0;

	[HideInInspector]
	public Vector3 camToFollow;

	[Header("Audio")]
	public AudioVariable BGMAudioVariable;

	public virtual void init(Scene currentScene) {
		mainCam.init ();
		this.currentScene = currentScene;

		this.currentScene.playBGM (BGMAudioVariable);
	}

	public virtual void playSoundFx(AudioVariable soundFxAudioVariable) {
		currentScene.playSoundFx (soundFxAudioVariable);
	}
}
