/*
 * Menu manager for the splash scene. After base init it points the UI canvas at the scene's main
 * camera, then instantiates and initialises the overlay menu and then the account-creation menu
 * under that canvas.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Managers/SplashMenuManager")]
public class SplashMenuManager : MenuManager
{
    [HideInInspector] public SplashOverlayMenu splashOverlayMenu;
    [HideInInspector] public CreateAccountMenu createAccountMenu;

    [SerializeField] SplashOverlayMenu splashOverlayMenuPrefab;
    [SerializeField] CreateAccountMenu createAccountMenuPrefab;

    public SplashSceneProperties sceneProperties;

    public override void init()
    {
        base.init();

        uiCanvas.worldCamera = sceneProperties.mainCam.Value;

        splashOverlayMenu = Instantiate(splashOverlayMenuPrefab, uiCanvas.transform);
        splashOverlayMenu.init();

        createAccountMenu = Instantiate(createAccountMenuPrefab, uiCanvas.transform);
        createAccountMenu.init();
    }
}
