/*
 * Tutorial manager for the base scene. Init builds the add-cave tutorial menu, picks a state from
 * whether the player owns any caves, and shows that menu for AddCaveTutorial. HasTutorial lets
 * BaseScene hold back the doubling prompt. The other public methods perform single base-scene
 * actions by calling the scene's managers and buildings directly.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Managers/TutorialMenuManager")]
public class TutorialMenuManager : MenuManager
{
    [HideInInspector] public AddCaveTutorialMenu addCaveTutorialMenu;

    [SerializeField] AddCaveTutorialMenu addCaveTutorialMenuPrefab;

    public BaseSceneProperties sceneProperties;

    TutorialState tutorialState;

    public override void init()
    {
        base.init();

        uiCanvas.worldCamera = sceneProperties.mainCam.Value;

        addCaveTutorialMenu = Instantiate(addCaveTutorialMenuPrefab, uiCanvas.transform);
        addCaveTutorialMenu.init();

        // Zero caves gives AddCaveTutorial, and any cave gives None.
        if (GameState.me.playerCaves.Count < 1)
        {
            tutorialState = TutorialState.AddCaveTutorial;
        }
        else
        {
            tutorialState = TutorialState.None;
        }

        switch (tutorialState)
        {
            case TutorialState.AddCaveTutorial:
                addCaveTutorialMenu.show();
                break;
        }
    }

    public bool HasTutorial()
    {
        return tutorialState != TutorialState.None;
    }

    public override void OnMenuShow(Menu menu)
    {
        base.OnMenuShow(menu);
        sceneProperties.playSoundFx(showMenuSoundFx);
    }

    public override void OnMenuHide(Menu menu)
    {
        base.OnMenuHide(menu);
        sceneProperties.playSoundFx(hideMenuSoundFx);
    }

    public TutorialState currentTutorialState
    {
        get
        {
            return tutorialState;
        }
        set
        {
            tutorialState = value;
        }
    }

    /// <summary>
    /// -1000 is clamped by setNewCamYPosition to the lowest-cave bound, so the camera scrolls to
    /// the bottom. This requires currentScene to be a BaseScene, or the cast throws.
    /// </summary>
    public void setBaseSceneCameraToFirstCaveBottom()
    {
        ((BaseScene)sceneProperties.currentScene).setNewCamYPosition(-1000);
    }

    public void addFirstCave()
    {
        sceneProperties.caveManager.emptyCave.AddCave();
    }

    public void showFirstMonster()
    {
        // Requires at least one monster in caveManager.monsters.
        sceneProperties.caveManager.OnMonsterTap(sceneProperties.caveManager.monsters[0]);
    }

    public void showMutateMenu()
    {
        sceneProperties.baseMenuManager.monsterStatsMenu.OnMutateButtonPress();
    }

    public void closeMutateMenu()
    {
        sceneProperties.baseMenuManager.mutateMenu.hide();
        sceneProperties.baseMenuManager.monsterStatsMenu.hide();

        ((BaseScene)sceneProperties.currentScene).setNewCamYPosition(1000);
    }

    public void collectXp()
    {
        sceneProperties.xpGenerator.OnTap();
    }

    public void collectGold()
    {
        sceneProperties.goldGenerator.OnTap();
    }

    public void pvpButtonPress()
    {
        sceneProperties.baseMenuManager.pvpMenu.show();
    }

    public void closePvpMenu()
    {
        sceneProperties.baseMenuManager.pvpMenu.hide();
    }
}
