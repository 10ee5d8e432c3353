/*
 * Keeps the showing menus in a list ordered from oldest to newest. The topmost removable menu can
 * be closed from it. init must run first, since it creates the canvas and the list that the other
 * methods use.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuManager : ScriptableObject {
	[SerializeField]
	private Canvas uiCanvasPrefab;
	[HideInInspector]
	public Canvas uiCanvas;
	public AudioVariable showMenuSoundFx;
	public AudioVariable hideMenuSoundFx;

	protected List<Menu> showingMenuStack;

	public virtual void init () {
		uiCanvas = Instantiate (uiCanvasPrefab);

		showingMenuStack = new List<Menu> ();
	}
	/* main menu stack */
	public virtual void OnMenuShow(Menu menu) {
		// Removing before adding moves a menu that is shown again to the top, so it is never
		// listed twice.
		showingMenuStack.Remove (menu);
		showingMenuStack.Add (menu);
	}
	public virtual void OnMenuHide(Menu menu) {
		if (menu.canRemoveFromMenuStack) {
			showingMenuStack.Remove (menu);
		}
	}
	public bool CloseHighestMenu() {
		bool closeResult = false;
		// Scans from the top down and skips menus that can't be removed; false means nothing was
		// closed.
		for (int i = showingMenuStack.Count - 1; i >= 0; --i) {
			if (showingMenuStack [i].canRemoveFromMenuStack) {
				showingMenuStack [i].hide ();
				closeResult = true;
				break;
			}
		}
		return closeResult;
	}
}
