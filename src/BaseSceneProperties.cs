/*
 * Scene settings asset for the base scene. Its init spawns the gold and xp generators and the
 * surface at fixed positions, sets the camera's starting y, then initialises the cave, base menu,
 * special-effects and tutorial managers in that order. BaseScene calls init before any of its own
 * logic, then uses the generator transforms and the managers from here.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/SceneProperties/BaseSceneProperties")]
public class BaseSceneProperties : SceneProperties
{
    [Header("Buildings")]
    [SerializeField] GoldGenerator goldGeneratorPrefab;
    [SerializeField] XpGenerator xpGeneratorPrefab;
    [SerializeField] MondexBuilding mondexBuildingPrefab;
    /// <summary>
    /// Set by init and read elsewhere: BaseScene passes their transforms to the xp and gold
    /// updates, and TutorialMenuManager taps them.
    /// </summary>
    [HideInInspector] public GoldGenerator goldGenerator;
    [HideInInspector] public XpGenerator xpGenerator;
    MondexBuilding mondexBuilding;

    [Header("Surface")]
    [SerializeField] SurfaceObject surfacePrefab;
    SurfaceObject surfaceObject;

    [Header("Managers")]
    public CaveManager caveManager;
    public BaseMenuManager baseMenuManager;
    public TutorialMenuManager tutorialMenuManager;
    public BaseSpecialEffectsMenuManager specialEffectsMenuManager;

    // Buildings
    static Vector3 XP_GENERATOR_POS = new Vector3(1.0f, 2.8f, -0.1f);
    static Vector3 GOLD_GENERATOR_POS = new Vector3(-1.0f, 2.8f, -0.1f);
    static Vector3 MONDEX_BUILDING_POS = new Vector3(1.84f, 2.8f, -0.1f);

    // Surface
    static Vector3 SURFACE_POS = new Vector3(0f, 6.1f);


    [Header("Audio")]
    // Popup menu show/hide handled by BaseMenuManager
    public AudioVariable collectGoldSoundFx;
    public AudioVariable collectExpOrbSoundFx;
    public AudioVariable monsterLevelUpSoundFx;
    public AudioVariable monsterGradeUpSoundFx;
    public AudioVariable monsterMutateSoundFx;

    public override void init(Scene currentScene)
    {
        base.init(currentScene);

        // Set after base init, so this is the starting y that BaseScene's LateUpdate moves the
        // camera toward.
        camToFollow.y = 2.35f;

        // Spawn buildings
        goldGenerator = Instantiate(goldGeneratorPrefab, GOLD_GENERATOR_POS, Quaternion.identity);
        goldGenerator.Init();

        xpGenerator = Instantiate(xpGeneratorPrefab, XP_GENERATOR_POS, Quaternion.identity);
        xpGenerator.Init();

        // Surface
        surfaceObject = Instantiate(surfacePrefab, SURFACE_POS, Quaternion.identity);

        // Caves monsters
        caveManager.init();

        baseMenuManager.init();

        specialEffectsMenuManager.init();

        // Initialised last. It reads GameState.me.playerCaves to choose a tutorial, and
        // BaseScene.init calls HasTutorial right after this returns.
        tutorialMenuManager.init();
    }
}
