/*
 * Builds the base scene's menus on a shared UI canvas and passes show/hide sounds and purchase-tab
 * requests through to them. init must run before anything else here. It calls the MenuManager
 * setup first so uiCanvas exists, then points the canvas at the scene's main camera. Next it
 * instantiates each prefab as a child of the canvas and calls that menu's init. The state property
 * holds a mode flag that other code, such as the cave manager, reads to decide what a monster tap
 * does. The tab methods and OnIapInitialized forward to the purchase menu that init creates.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu (menuName = "SO/Managers/BaseMenuManager")]
public class BaseMenuManager : MenuManager {
	public BaseSceneProperties sceneProperties;

	[SerializeField]
	private BaseSceneOverlayMenu overlayMenuPrefab;
	[SerializeField]
	private ResourceMenu resourceMenuPrefab;
	[SerializeField]
	private MonsterStatsMenu monsterStatsMenuPrefab;
	[SerializeField]
	private MonDexMenu monDexMenuPrefab;
	[SerializeField]
	private PlayerPortraitMenu playerPortraitMenuPrefab;
	[SerializeField]
	private PvpMenu pvpMenuPrefab;
	[SerializeField]
	private UpgradeMonsterMenu upgradeMonsterMenuPrefab;
	[SerializeField]
	private MutateMenu mutateMenuPrefab;
	[SerializeField]
	private PurchaseMenu purchaseMenuPrefab;
	
	[HideInInspector]
	public BaseSceneOverlayMenu overlayMenu;
	[HideInInspector]
	public ResourceMenu resourceMenu;
	[HideInInspector]
	public MonsterStatsMenu monsterStatsMenu;
	[HideInInspector]
	public MonDexMenu monDexMenu;
	[HideInInspector]
	public PlayerPortraitMenu playerPortraitMenu;
	[HideInInspector]
	public PvpMenu pvpMenu;
	[HideInInspector]
	public UpgradeMonsterMenu upgradeMonsterMenu;
	[HideInInspector]
	public MutateMenu mutateMenu;
	[HideInInspector]
	public PurchaseMenu purchaseMenu;
	

	private BaseMenuState baseMenuState;


	public BaseMenuManager() {
	}

	public override void init() {
		base.init();

		// The camera is assigned before any menu is created, so each instantiated menu renders
		// against the scene's current main camera.
		uiCanvas.worldCamera = sceneProperties.mainCam.Value;

		overlayMenu = Instantiate(overlayMenuPrefab, uiCanvas.transform);
		overlayMenu.init();

		monsterStatsMenu = Instantiate(monsterStatsMenuPrefab, uiCanvas.transform);
		monsterStatsMenu.init();

		pvpMenu = Instantiate(pvpMenuPrefab, uiCanvas.transform);
		pvpMenu.init();
		
		upgradeMonsterMenu = Instantiate(upgradeMonsterMenuPrefab, uiCanvas.transform);
		upgradeMonsterMenu.init();

		monDexMenu = Instantiate (monDexMenuPrefab, uiCanvas.transform);
		monDexMenu.init ();

		playerPortraitMenu = Instantiate(playerPortraitMenuPrefab, uiCanvas.transform);
		playerPortraitMenu.init();

		mutateMenu = Instantiate(mutateMenuPrefab, uiCanvas.transform);
		mutateMenu.init();

		purchaseMenu = Instantiate(purchaseMenuPrefab, uiCanvas.transform);
		purchaseMenu.init();

		// The resource menu is created last, so it is the last child of the canvas; Unity UI draws
		// later siblings on top of earlier ones.
		resourceMenu = Instantiate(resourceMenuPrefab, uiCanvas.transform);
		resourceMenu.init();



		// Every init resets the mode to Normal, so a swap mode left over from before a rebuild
		// does not carry into the new menus.
		baseMenuState = BaseMenuState.Normal;
	}

	/// <summary>
	/// The base handling runs first, then the show sound plays; OnMenuHide follows the same order
	/// with the hide sound.
	/// </summary>
	public override void OnMenuShow(Menu menu) {
		base.OnMenuShow(menu);
		sceneProperties.playSoundFx(showMenuSoundFx);
	}

	public override void OnMenuHide(Menu menu) {
		base.OnMenuHide(menu);
		sceneProperties.playSoundFx(hideMenuSoundFx);
	}

	public BaseMenuState CurrentBaseMenuState {
		get {
			return this.baseMenuState;
		}
		set {
			this.baseMenuState = value;
		}
	}


	/// <summary>
	/// The four tab methods need init to have run, because they call purchaseMenu directly without
	/// a null check.
	/// </summary>
	public void ShowGoldTab() {
		purchaseMenu.ShowGoldTab();
	}

	public void ShowXpTab() {
		purchaseMenu.ShowXpTab();
	}

	public void ShowGemTab() {
		purchaseMenu.ShowGemTab();
	}

	public void ShowEnergyTab() {
		purchaseMenu.ShowEnergyTab();
	}

	public void OnIapInitialized() {
		// If this is called before init has created the purchase menu, the call does nothing and
		// the gem tab is not set up by it.
		if (purchaseMenu != null) {
			purchaseMenu.InitGemTab();
		}
	}
}
