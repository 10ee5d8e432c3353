/*
 * Builds the combat scene's menus on the shared UI canvas and plays the result sounds. init sets
 * the canvas camera, creates the overlay, next-wave, win and lose menus, and hides the lose menu.
 * It then shows the overlay and the next-wave menu, so combat opens with both visible. Showing and
 * hiding through OnMenuShow and OnMenuHide adds the generic menu sounds, and the win and lose
 * methods play their own sound first.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "SO/Managers/CombatMenuManager")]
public class CombatMenuManager : MenuManager {
	public CombatSceneProperties sceneProperties;

	[SerializeField]
	private CombatSceneOverlayMenu combatSceneOverlayMenuPrefab;
	[SerializeField]
	private ShowNextWaveMenu showNextWaveMenuPrefab;
	[SerializeField]
	private WinCombatMenu winCombatMenuPrefab;
	[SerializeField]
	private LoseCombatMenu loseCombatMenuPrefab;

	[HideInInspector]
	public CombatSceneOverlayMenu combatSceneOverlayMenu;
	[HideInInspector]
	public ShowNextWaveMenu showNextWaveMenu;
	[HideInInspector]
	public WinCombatMenu winCombatMenu;
	[HideInInspector]
	public LoseCombatMenu loseCombatMenu;

	[Header("Audio")]
	public AudioVariable winSoundFx;
	public AudioVariable loseSoundFx;


	public override void init() {
		base.init();

		uiCanvas.worldCamera = sceneProperties.mainCam.Value;

		combatSceneOverlayMenu = Instantiate(combatSceneOverlayMenuPrefab, uiCanvas.transform);
		combatSceneOverlayMenu.init();

		showNextWaveMenu = Instantiate(showNextWaveMenuPrefab, uiCanvas.transform);
		showNextWaveMenu.init();

		winCombatMenu = Instantiate(winCombatMenuPrefab, uiCanvas.transform);
		winCombatMenu.init();

		loseCombatMenu = Instantiate(loseCombatMenuPrefab, uiCanvas.transform);
		loseCombatMenu.init();
		// The lose menu is deactivated here; the win menu's starting visibility is left to its own
		// init.
		loseCombatMenu.gameObject.SetActive(false);

		combatSceneOverlayMenu.show();
		showNextWaveMenu.show();
	}

	public void showWinCombatMenu (int pillageGold, int pillageXp, int numOfStars) {
		sceneProperties.playSoundFx(winSoundFx);

		// The details are set before show, so the menu opens with the given gold, xp and star
		// count.
		winCombatMenu.setWinDetails(pillageGold, pillageXp, numOfStars);
		winCombatMenu.show();
	}
	
	public override void OnMenuShow(Menu menu) {
		base.OnMenuShow(menu);
		sceneProperties.playSoundFx(showMenuSoundFx);
	}

	public override void OnMenuHide(Menu menu) {
		base.OnMenuHide(menu);
		sceneProperties.playSoundFx(hideMenuSoundFx);
	}

	public void showLoseCombatMenu () {
		sceneProperties.playSoundFx(loseSoundFx);
		loseCombatMenu.show();
	}
}
