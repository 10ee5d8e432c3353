// Host example: what Unity's scene files would hold. Each scene builder makes the main camera and
// the scene object (the Scene with its PreloadManager, input component and audio player, and the
// idle detector in Base and Combat) and joins their events as the Inspector would.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class Host
{
    public static Assets assets;

    /// <summary>Declares the layers, makes the shared assets once and registers the three scenes.</summary>
    public static void Start()
    {
        for (int team = 0; team < Constants.MONSTER_TEAM_LAYERS.Length; team++)
        {
            int layer = 8 + team;
            LayerMask.Define(Constants.MONSTER_TEAM_LAYERS[team], layer);
            Physics2D.IgnoreLayerCollision(layer, layer);
        }
        assets = new Assets();
        SceneManager.Register("Splash", () => BuildScene<SplashScene>(false).splashSceneProperties = assets.splashProperties);
        SceneManager.Register("Base", () => BuildScene<BaseScene>(true).baseSceneProperties = assets.baseProperties);
        SceneManager.Register("Combat", BuildCombat);
    }

    static Camera MainCamera(Vector3 position)
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = position;
        return go.AddComponent<Camera>();
    }

    /// <summary>The scene object, built inactive and activated once joined, as a loaded scene would be.</summary>
    static T BuildScene<T>(bool idle, Vector3 cameraPosition = default) where T : Scene
    {
        MainCamera(cameraPosition == default ? new Vector3(0, 0, -10) : cameraPosition);
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T scene = go.AddComponent<T>();
        PreloadManager preload = go.AddComponent<PreloadManager>();
        scene.preloadEvent.AddListener(preload.PreloadGame);
        preload.preloadStatusUpdateEvent.AddListener(scene.OnPreloadStatusUpdateEvent);
        scene.stopGameEvent.AddListener(scene.StopScene);

        AudioPlayer audio = go.AddComponent<AudioPlayer>();
        audio.musicSource = Build.Child<AudioSource>(go, "Music");
        audio.soundSource = Build.Child<AudioSource>(go, "Sound");
        scene.audioEvent.AddListener(audio.Play);

        InputController input = go.AddComponent<InputController>();
        if (idle)
        {
            IdleDetector idleDetector = go.AddComponent<IdleDetector>();
            scene.tickPerSecondEvent.AddListener(idleDetector.perSecondTick);
            idleDetector.stopGameEvent.AddListener(scene.StopScene);
            input.anyInputEvent.AddListener(idleDetector.ResetTimer);
        }
        go.AddComponent<ConsoleKeyboard>();
        go.SetActive(true);
        return scene;
    }

    static void BuildCombat()
    {
        CombatScene scene = BuildScene<CombatScene>(true, new Vector3(0, -21, -10));
        GameObject go = scene.gameObject;
        go.SetActive(false);
        scene.combatSceneProperties = assets.combatProperties;
        scene.combatTime = assets.combatTime;
        scene.combatStatusEvent.AddListener(assets.combatStatus.Raise);
        Listen<CombatStatusEventListener, CombatStatusEvent, CombatStatusUnityEvent>(go, assets.combatStatus).AddListener(scene.onCombatStatusUpdate);
        Listen<CombatEventListener, CombatEvent, CombatUnityEvent>(go, assets.monsterHpChanged).AddListener(scene.OnMonsterHpChange);

        CombatSkillVisualManager visuals = Build.Child<CombatSkillVisualManager>(go, "SkillVisuals");
        visuals.sceneProperties = assets.combatProperties;
        Listen<CombatSkillVisualEventListener, CombatSkillVisualEvent, CombatSkillVisualUnityEvent>(visuals.gameObject, assets.skillVisualSpawned).AddListener(visuals.SpawnSkillVisual);
        Listen<TransformEventListener, TransformEvent, TransformUnityEvent>(visuals.gameObject, assets.skillVisualDone).AddListener(visuals.DespawnSkillVisual);
        go.SetActive(true);
    }

    static TResponse Listen<TListener, TEvent, TResponse>(GameObject go, TEvent gameEvent)
        where TListener : GameEventListener<TEvent, TResponse>
        where TEvent : GameEvent<TResponse>
        where TResponse : UnityEventBase
    {
        TListener listener = go.AddComponent<TListener>();
        listener.gameEvent = gameEvent;
        return listener.response;
    }
}
