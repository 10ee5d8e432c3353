/*
 * PvP matchmaking screen. findMatch asks the server for a random enemy and loads it into
 * GameState.pvpTarget. It then lays out one panel per cave for the target and for the player,
 * reusing pooled panels and cloning the prefab when more are needed, and fills in both profiles
 * and the gold and xp that can be pillaged. Starting a combat checks the shield and energy first,
 * and may route through the purchase menu's energy tab. It then posts combats/start, stores the
 * combat key and energy state, and loads the Combat scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;

public class PvpMenu : Menu {
	public Transform pvpPanelContainer;
	public Transform playerPanelContainer;
	public NextWaveMonsterImageHolder pvpPanelPrefab;
	public NextWaveMonsterImageHolder playerPanelPrefab;
	public Text pillagableCoinResourceText;
	public Text pillagableExpResourceText;

	public Image playerProfileImage;
	public Image pvpTargetProfileImage;
	public Text playerProfileNameText;
	public Text pvpTargetProfileNameText;
	public Text playerCombatPowerText;
	public Text pvpTargetCombatPowerText;

	/// <summary>
	/// Each pool starts with the scene's prefab instance as element 0, so that panel is reused
	/// first.
	/// </summary>
	private List<NextWaveMonsterImageHolder> pvpPanels; 
	private List<NextWaveMonsterImageHolder> playerPanels; 

	public override void init(){
		base.init ();
		pvpPanels =  new List<NextWaveMonsterImageHolder> { pvpPanelPrefab };
		playerPanels =  new List<NextWaveMonsterImageHolder> { playerPanelPrefab };
	}

	public void findMatch(){
		WWWForm form = new WWWForm ();
		form.AddField ("player_token", GameState.me.GameAccessToken);
		GameDelegate callServerWithRetryFunc = null;
		callServerWithRetryFunc = delegate() {
			NetworkManager.CreatePost ("combats/randomEnemy", form, null,callServerWithRetryFunc).Subscribe (
				xs => {
					findMatchRes (xs);
			}, ex => {
				NetworkManager.ErrorResponse (callServerWithRetryFunc, "Error", ex);	
			});
		};
		callServerWithRetryFunc ();
	}

	private void findMatchRes(string res){
		MessageDialogue.Hide ();
		JSONNode json = NetworkManager.DeserializeJson (res);
		if (json == null) return;

		// All panels are hidden first so that extras left from an earlier, larger match stay
		// hidden.
		for (int i = 0; i < pvpPanels.Count; i++) {
			pvpPanels [i].gameObject.SetActive (false);
		}
		for (int j = 0; j < playerPanels.Count; j++) {
			playerPanels [j].gameObject.SetActive (false);
		}

		PlayerData pvpTarget = GameState.pvpTarget;
		pvpTarget.LoadData (json ["target_data"]);

		// With 4 target caves and 3 pooled panels, three are reused and one is instantiated under
		// pvpPanelContainer, growing the pool to 4.
		for(int i = 0; i < GameState.pvpTarget.playerCaves.Count ; i++){
			NextWaveMonsterImageHolder nextWaveMonsterImageHolder;
			if (i < pvpPanels.Count) {
				nextWaveMonsterImageHolder = pvpPanels [i];
			} else {
				nextWaveMonsterImageHolder = Instantiate (pvpPanelPrefab, pvpPanelContainer);
				pvpPanels.Add (nextWaveMonsterImageHolder);
			}

			nextWaveMonsterImageHolder.gameObject.SetActive (true);


			// Each cave's first three slot ids are resolved through the owner's playerMonsters
			// into the panel's three slots.
			List<PlayerMonsterData> monsterSlots = new List<PlayerMonsterData> {
				pvpTarget.playerMonsters[pvpTarget.playerCaves[i].slotMonsterIds[0]],
				pvpTarget.playerMonsters[pvpTarget.playerCaves[i].slotMonsterIds[1]],
				pvpTarget.playerMonsters[pvpTarget.playerCaves[i].slotMonsterIds[2]]
			};

			nextWaveMonsterImageHolder.Init(monsterSlots);

		}

		// The player's own caves use the same reuse-or-instantiate scheme with the separate player
		// pool.
		for(int i = 0; i < GameState.me.playerCaves.Count ; i++){
			NextWaveMonsterImageHolder nextWaveMonsterImageHolder;
			if (i < playerPanels.Count) {
				nextWaveMonsterImageHolder = playerPanels [i];
			} else {
				nextWaveMonsterImageHolder = Instantiate (playerPanelPrefab,playerPanelContainer);
				playerPanels.Add (nextWaveMonsterImageHolder);
			}
			nextWaveMonsterImageHolder.gameObject.SetActive (true);


			List<PlayerMonsterData> monsterSlots = new List<PlayerMonsterData> {
				GameState.me.playerMonsters[GameState.me.playerCaves[i].slotMonsterIds[0]],
				GameState.me.playerMonsters[GameState.me.playerCaves[i].slotMonsterIds[1]],
				GameState.me.playerMonsters[GameState.me.playerCaves[i].slotMonsterIds[2]]
			};

			nextWaveMonsterImageHolder.Init(monsterSlots);

		}

		playerProfileImage.sprite = GameState.PortraitImage (GameState.me.playerPortraitId);
		pvpTargetProfileImage.sprite = GameState.PortraitImage (pvpTarget.playerPortraitId);
		playerProfileNameText.text =  GameState.me.playerName;
		pvpTargetProfileNameText.text = pvpTarget.playerName;
		playerCombatPowerText.text = GameUtil.FormatInteger( GameState.me.Power);
		pvpTargetCombatPowerText.text = GameUtil.FormatInteger( GameState.pvpTarget.Power);

		// A missing pillagable field reads as 0 through AsInt.
		int pillagableGoldResource = json ["pillagable_resource"] ["gold"].AsInt;
		int pillagableXpResource = json ["pillagable_resource"] ["xp"].AsInt;
		pillagableCoinResourceText.text = GameUtil.FormatInteger(pillagableGoldResource);
		pillagableExpResourceText.text = GameUtil.FormatInteger(pillagableXpResource);
		// show comes last so the menu appears already filled in.
		show ();
	}


	public void onStartCombatButtonPress(){
		// Check if player has active shield
		if (GameState.me.IsShieldActive()) {
			var message = "Your shield is still active. Starting combat will remove your shield, proceed?";
			MessageDialogue.ShowMessage (message, MessageDialogue.Type.Confirm, OnConfirmStartCombat);

		} else if (GameState.me.Energy < Constants.ENERGY_PER_COMBAT) {
			((BaseMenuManager)currentMenuManager).purchaseMenu.ShowEnergyTab();
			((BaseMenuManager)currentMenuManager).purchaseMenu.energyTab.onRecoverEnergyCallback = OnConfirmStartCombat;
		} else {
			OnConfirmStartCombat ();
		}
	}

	private void OnConfirmStartCombat () {
		var form = new WWWForm ();
		form.AddField ("player_token", GameState.me.GameAccessToken);
		// videoKey is still set only when an ad finished through the callback path; it is hashed
		// for the request and cleared so it goes out once.
		if (GameState.me.videoKey != null) {
			form.AddField("encrypted_video_key", GameUtil.SHA256HexHashString(GameState.me.videoKey));
			GameState.me.videoKey = null;
		}

		GameDelegate callServerWithRetryFunc = null;
		// The self-referencing delegate lets a failed start be retried with the same form.
		callServerWithRetryFunc = delegate() {
			NetworkManager.CreatePost ("combats/start", form, null,callServerWithRetryFunc).Subscribe (
				xs => {
					StartCombatRes (xs);
			}, ex => {
				NetworkManager.ErrorResponse (callServerWithRetryFunc, "Error", ex);	
			});
		};
		callServerWithRetryFunc ();
	}



	private void StartCombatRes(string res){
		var json = NetworkManager.DeserializeJson (res);
		if (json == null) {
			return;
		}
		// In this handler the dialog is hidden only after the reply parses.
		MessageDialogue.Hide ();
		// The combat key is kept on GameState so it outlives this menu once the Combat scene
		// loads.
		GameState.combatKey = json["player"]["current_combat_key"].Value;


		GameState.me.UpdateEnergy(json["player"]["energy"].AsInt, null);
		GameState.me.EnergyRegenStartTime = json["player"]["energy_regen_start_time"].AsInt;
		GameState.me.ShieldEndTime = json["player"]["shield_end_time"].AsInt;
		GameState.me.RemainingEnergyVideoCount = json["player"]["remaining_energy_video_count"].AsInt;
		GameState.me.LastEnergyVideoUnix = json["player"]["last_energy_video_unix"].AsInt;

		JSONObject dataToServer = new JSONObject ();
		dataToServer.AddField ("attacker_player_token", GameState.me.GameAccessToken);
		dataToServer.AddField ("combat_key", GameState.combatKey);
		// The scene load runs as a coroutine started on this menu.
		StartCoroutine(((BaseMenuManager)currentMenuManager).sceneProperties.specialEffectsMenuManager.LoadSceneAsync("Combat"));



	}

	public void onFindMatchButtonPress(){
		findMatch ();
	}
}
