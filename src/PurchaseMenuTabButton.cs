/*
 * Toggles a purchase-menu tab button between its active and inactive backgrounds, keeping exactly
 * one of them visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseMenuTabButton : MonoBehaviour {
	public Image activeBg;
	public Image inActiveBg;

	public void setBgActive(bool isActive){
		activeBg.gameObject.SetActive (isActive);
		inActiveBg.gameObject.SetActive (!isActive);
	}
}
