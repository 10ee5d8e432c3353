/*
 * Creates a UI canvas bound to the scene camera, with a loading menu inside it, and shows that
 * menu while a scene loads in the background. init must run before LoadSceneAsync, which is driven
 * as a coroutine.
 */
using UnityEngine;
using System.Collections;

public class SpecialEffectsMenuManager : ScriptableObject {
	public SceneProperties sceneProperties;

	[SerializeField]
	private Canvas uiCanvasPrefab;
	[HideInInspector]
	public Canvas uiCanvas;

	[SerializeField]
	private LoadingMenu loadingMenuPrefab;
	[HideInInspector]
	public LoadingMenu loadingMenu;

	public virtual void init() {
		uiCanvas = Instantiate (uiCanvasPrefab);
		uiCanvas.worldCamera = sceneProperties.mainCam.Value;

		loadingMenu = Instantiate(loadingMenuPrefab, uiCanvas.transform);
		loadingMenu.init ();
	}

	public IEnumerator LoadSceneAsync(string sceneName) {
		loadingMenu.show ();
		AsyncOperation operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync (sceneName);

		// The bar is updated once per frame until the load reports done.
		while (!operation.isDone) {
			loadingMenu.SetLoadingPercent (operation.progress);
			yield return null;
		}
	}
}
