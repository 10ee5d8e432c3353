/*
 * Profile sub-menu that fills in name, formatted combat power and join date when shown. Two
 * buttons each post the player token to the server: one for monster codex data, one for portrait
 * ownership. Each reply is passed to the matching menu on the BaseMenuManager, and that menu is
 * then shown.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using UniRx;


public class PlayerProfileSubMenu : SubMenu {
	public Text playerName;
	public Text combatPowerText;
	public Text playerId;
	public Text joinDate;


	public override void show () {
		base.show ();
		playerName.text = GameState.me.playerName;
		combatPowerText.text = GameUtil.FormatInteger (GameState.me.Power);
		// The id field always shows "---"; no player id is read here.
		playerId.text = "---";
		// Keeps the first ten characters of createdDate; Substring throws if the string is shorter
		// than ten.
		joinDate.text = GameState.me.createdDate.Substring (0, 10);
	}

	// Monster codex
	public void OnMondexButtonPress()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("player_token", GameState.me.GameAccessToken);
		GameDelegate callServerWithRetryFunc = null;
		// The self-referencing delegate lets ErrorResponse rerun the same request on failure.
		callServerWithRetryFunc = delegate() {
			NetworkManager.CreatePost ("/players/getMondexData", form, null, callServerWithRetryFunc).Subscribe (
				xs => {
					getMondexDataRes (xs);
				}, ex => {
					NetworkManager.ErrorResponse (callServerWithRetryFunc, "Error", ex);
				});
		};
		callServerWithRetryFunc ();
		
	}

	public void getMondexDataRes(string res){
		MessageDialogue.Hide ();
		var json = NetworkManager.DeserializeJson (res);
		if (json == null) return;
		// When mondex_obtained is absent, an empty string is passed to the codex menu instead.
		var obtainedMondexData = GameUtil.Present (json ["player"] ["mondex_obtained"]) ? json ["player"] ["mondex_obtained"].Value : string.Empty;
		((BaseMenuManager)currentMenuManager).monDexMenu.initializeMondexData ( obtainedMondexData);
		((BaseMenuManager)currentMenuManager).monDexMenu.show ();
	}


	public void OnPlayerPortraitButtonPress()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("player_token", GameState.me.GameAccessToken);
		GameDelegate callServerWithRetryFunc = null;
		callServerWithRetryFunc = delegate() {
			// Same retry pattern as the codex request, against the portrait data endpoint.
			NetworkManager.CreatePost ("/players/getPlayerAvailablePortraitsData", form, null, callServerWithRetryFunc).Subscribe (
				xs => {
					getPlayerPortraitDataRes (xs);
				}, ex => {
					NetworkManager.ErrorResponse (callServerWithRetryFunc, "Error", ex);
				});
		};
		callServerWithRetryFunc ();
		
	}

	public void getPlayerPortraitDataRes(string res){
		MessageDialogue.Hide ();
		var json = NetworkManager.DeserializeJson (res);
		if (json == null) return;
		// When portraits_obtained is absent, an empty string is passed to the portrait menu
		// instead.
		var obtainedPortraitData = GameUtil.Present (json ["player"] ["portraits_obtained"]) ? json ["player"] ["portraits_obtained"].Value : string.Empty;
		((BaseMenuManager)currentMenuManager).playerPortraitMenu.initializePortraitData ( obtainedPortraitData);
		((BaseMenuManager)currentMenuManager).playerPortraitMenu.show (); 
	}


	
}
