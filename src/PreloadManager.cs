/*
 * Drives game start-up as a chain of steps keyed by PreloadStatus. Each step records itself in
 * GameState.preloadStatus and raises preloadStatusUpdateEvent. Each network step calls PreloadGame
 * with the next status once its reply arrives. Static data comes first: version numbers, constants
 * and server time, then each config whose server version is newer than the one cached in
 * PlayerPrefs. After that, a stored token leads to fetching player data, and otherwise the flow
 * stops at GameLoginNoAccount. GameLogin posts login details to obtain a token. Every network step
 * is wrapped in a self-referencing delegate so error dialogs can rerun it.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;


public class PreloadManager : MonoBehaviour {
	private const float FB_TIMEOUT_TIME = 10f;
	private const float FB_API_TIMEOUT_TIME = 10f;

	public PreloadStatusUpdateUnityEvent preloadStatusUpdateEvent;

	public void PreloadGame(PreloadStatus newPreloadStatus) {
		// Once preloading is Done, any request collapses to Done, so the sequence can't be started
		// over.
		if (GameState.preloadStatus == PreloadStatus.Done) {
			newPreloadStatus = PreloadStatus.Done;
		}

		switch (newPreloadStatus) {
		case PreloadStatus.PreloadStaticData:
			GameState.isInitialLogin = true;
			GameState.me.Init ();
			// The fetch starts only from NotStarted, so a repeated request resets the login flags
			// but does not fetch again.
			if (GameState.preloadStatus == PreloadStatus.NotStarted) {
				UpdatePreloadStatus (newPreloadStatus, true);
				PreloadStaticData ();
			}
			break;
		case PreloadStatus.CompletePreloadStaticData:
			// A token already held skips login and goes straight to fetching player data.
			if (GameState.me.GameAccessToken != null) {
				PreloadGame (PreloadStatus.GameRetrievePlayerData);
			} else {
				PreloadGame (PreloadStatus.GameLoginNoAccount);
			}
			break;
		case PreloadStatus.GameLogin:
			GameLogin ();
			break;
		case PreloadStatus.GameLoginNoAccount:
			UpdatePreloadStatus (newPreloadStatus, true);
			break;
		case PreloadStatus.GameRetrievePlayerData:
			GameRetrievePlayerData ();
			break;
		case PreloadStatus.Done:
			UpdatePreloadStatus (newPreloadStatus, true);
			break;
		}
	}

	/// <summary>
	/// isDoing is passed to listeners unchanged; only SetupPlayerData sends false, when no player
	/// came back.
	/// </summary>
	private void UpdatePreloadStatus(PreloadStatus newPreloadStatus, bool isDoing) {
		GameState.preloadStatus = newPreloadStatus;
		preloadStatusUpdateEvent.Invoke (newPreloadStatus, isDoing);
	}

	private void LoadLocalVersions () {
	}

	private void PreloadStaticData () {
		DebugManager.Init ();
		GameState.versions = new Dictionary<string, int> ();
		// Cached versions default to 0, so on a first run any server version above 0 counts as
		// newer and is downloaded.
		GameState.versions ["monsters"] = PlayerPrefs.GetInt ("vmonsters", 0);
		GameState.versions ["monster_characteristics"] = PlayerPrefs.GetInt ("vmonster_characteristics", 0);
		GameState.versions ["skills"] = PlayerPrefs.GetInt ("vskills", 0);

		GameDelegate callServerWithRetryFunc = null;
		// Declared first and assigned afterwards, so the delegate can hand itself to ErrorResponse
		// as the retry action.
		callServerWithRetryFunc = delegate {
			// The three results arrive as one array in this order: versions, constants, time.
			// PreloadStaticData_LoadInitialData reads them by index.
			Observable.WhenAll(
				NetworkManager.CreateGet("gameDatas/versions"),
				NetworkManager.CreateGet("gameDatas/constants"),
				NetworkManager.CreateGet("time")
			).Subscribe (xs => {
				var allLoaded = NetworkManager.CheckResArrayLoaded(xs);
				if (allLoaded == false) {
					NetworkManager.ErrorResponse(callServerWithRetryFunc, "You have lost your connection to the server. Please check your internet connection and try again.");
				} else {
					PreloadStaticData_LoadInitialData (xs);
				}
			}, ex => {
				NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
			});
		};
		callServerWithRetryFunc ();
	}

	private void PreloadStaticData_LoadInitialData(string[] res) {
		var verRes = res [0];
		var verResJson = NetworkManager.DeserializeJson (verRes) as JSONArray;
		// Null means DeserializeJson showed a dialog or the reply wasn't an array; start-up stops
		// here without advancing.
		if (verResJson == null) return;
		PreloadStaticData_CheckDataToLoad (verResJson);

		var constantRes = res [1];
		var constantJson = NetworkManager.DeserializeJson (constantRes) as JSONArray;
		if (constantJson == null) return;
		for (int i = 0; i < constantJson.Count; ++i) {
			var name = constantJson [i] ["name"].Value;
			if (name != null) {
				// Names not listed are ignored. Numeric entries are read with AsInt, while the two
				// package entries keep the raw JSON node.
				switch (name) {
					case "max_grade":
						Constants.MAX_MONSTER_GRADE = constantJson [i] ["value"].AsInt;
						break;
					case "max_level":
						Constants.MAX_MONSTER_LEVEL = constantJson [i] ["value"].AsInt;
						break;
					case "max_cave":
						Constants.MAX_CAVE_ALLOWED = constantJson [i] ["value"].AsInt;
						break;
					case "max_rarity":
						Constants.MAX_MONSTER_RARITY = constantJson [i] ["value"].AsInt;
						break;
					case "energy_per_combat":
						Constants.ENERGY_PER_COMBAT = constantJson [i] ["value"].AsInt;
						break;
					case "energy_recover_seconds":
						Constants.ENERGY_RECOVER_SECONDS = constantJson [i] ["value"].AsInt;							
						break;
					case "energy_video_limit":
						Constants.ENERGY_VIDEO_LIMIT = constantJson [i] ["value"].AsInt;							
						break;
					case "energy_video_recover_amount":
						Constants.ENERGY_VIDEO_RECOVER_AMOUNT = constantJson [i] ["value"].AsInt;							
						break;
					case "resource_packages":
						Constants.RESOURCE_PACKAGES = constantJson [i] ["value"];
						break;
					case "pillage_constants":
						Constants.PILLAGE_CONSTANTS = constantJson [i] ["value"];
						break;
					case "mutate_rarity_up_fail_limit":
						ProcessMutateRarityUpFailLimit (constantJson [i] ["value"].AsObject);
						break;
				}
			}
		}

		var timeRes = res [2];
		GameState.GetServerTimeRes (timeRes);
		GameState.InitSyncTime ();
	}

	private void ProcessMutateRarityUpFailLimit(JSONClass jsonNode) {
		// Each key is a rarity written as text. For example, key "3" with value 5 sets rarity 3's
		// limit to 5. int.Parse throws on a non-numeric key.
		foreach (var key in jsonNode.keys) {
			var rarity = int.Parse (key);
			RarityCollection.rarityConfigs [rarity].mutateRarityUpFailLimit = jsonNode[key].AsInt;
		}
	}

	private void PreloadStaticData_CheckDataToLoad(JSONArray resVersionArray) {
		var networkCalls = new List<IObservable<string>>();
		var configNames = new List<string> ();
		var configVersions = new List<int> ();
		var isServerDatas = new List<bool> ();
		// Only names already in GameState.versions are kept, which keeps networkCalls and the
		// three lists index-aligned.
		foreach (JSONNode vArray in resVersionArray) {
			var name = vArray["name"].Value;
			var vNew = vArray["version"].AsInt;
			if (GameState.versions.ContainsKey (name)) {
				configNames.Add (name);
				configVersions.Add (vNew);
				// Example: the cached monsters version is 2. If the server says 3, the data is
				// downloaded; if it says 2 or lower, the copy cached under "dmonsters" is used.
				if (vNew > GameState.versions [name]) { //load from new version
					networkCalls.Add( NetworkManager.CreateGet ("gameDatas/" + name) );
					isServerDatas.Add (true);
				} else { //local version put into network Call
					networkCalls.Add( NetworkManager.LoadLocalConfig ("d" + name) );
					isServerDatas.Add (false);
				}
			}
		}
		GameDelegate callServerWithRetryFunc = null;
		callServerWithRetryFunc = delegate {
			// WhenAll keeps the order of networkCalls, so result i belongs to configNames[i].
			Observable.WhenAll(networkCalls)
			.Subscribe (xs => {
				var allLoaded = NetworkManager.CheckResArrayLoaded(xs);
				if (allLoaded == false) {
					NetworkManager.ErrorResponse(callServerWithRetryFunc, "You have lost your connection to the server. Please check your internet connection and try again.");
				} else {
					PreloadStaticData_OnDataLoaded(xs, configNames, configVersions, isServerDatas);
				}
			}, ex => {
				NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
			});
		};
		callServerWithRetryFunc ();
	}

	private void PreloadStaticData_OnDataLoaded(string[] resArray, List<string> configNames, List<int> configVersions, List<bool> isServerDatas) {
		for (int i = 0, length = resArray.Length; i < length; ++i) {
			var json = NetworkManager.DeserializeJson (resArray [i]) as JSONArray;
			// A reply that isn't a JSON array ends the method before PreloadGame is reached, so
			// start-up halts. Entries handled before it keep their updated versions.
			if (json == null) return;

			var configName = configNames [i];
			var configVersion = configVersions [i];
			var isServerData = isServerDatas [i];
			switch (configName) {
				case "monsters":
					MonsterCollection.LoadData (json);
					break;
				case "monster_characteristics":
					MonsterCharacteristicCollection.LoadData (json);
					break;
				case "skills":
					SkillCollection.LoadData (json);
					break;
			}
			// The version and data are written to PlayerPrefs only for server downloads; cached
			// entries just refresh the in-memory version.
			GameState.versions [configName] = configVersion;
			if (isServerData) {
				PlayerPrefs.SetInt ("v" + configName, configVersion);
				PlayerPrefs.SetString ("d" + configName, json.ToString ());
			}
		}

		PreloadGame (PreloadStatus.CompletePreloadStaticData);
	}

	private void GameLogin() {
		UpdatePreloadStatus (PreloadStatus.GameLogin, true);
		var form = new WWWForm ();

		// Facebook link fields are sent only when an id is known.
		if (GameState.me.facebookId.Value != null) {
			form.AddField ("link_platform", "FB");
			form.AddField ("link_id", GameState.me.facebookId.Value);
			form.AddField ("link_token", GameState.me.facebookTokenForBusiness.Value);
			form.AddField ("link_name", GameState.me.facebookName.Value);
			form.AddField ("link_email", GameState.me.facebookEmail.Value);
		}
		if (GameState.createAccountPlayerName != null) {
			form.AddField ("player_name", GameState.createAccountPlayerName.Trim());
		}

		form.AddField ("platform_name", SystemInfo.graphicsDeviceName);
		GameDelegate callServerWithRetryFunc = null;
		// isShowLoading is false, so no loading dialog appears, and the retry delegate makes
		// failures show a Reconnect dialog.
		callServerWithRetryFunc = delegate {
			NetworkManager.CreatePost("players/login", form, null, callServerWithRetryFunc, false)
			.Subscribe (xs => {
				OnGameLoginSuccess(xs);
			}, ex => {
				NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
			});
		};
		callServerWithRetryFunc ();
	}

	private void OnGameLoginSuccess(string res) {
		var json = NetworkManager.DeserializeJson (res);
		if (json == null) return;
		// A token moves on to fetching player data. Otherwise the player has no account, and any
		// warning message from the server is shown.
		if (GameUtil.Present (json ["player_token"])) {
			GameState.me.GameAccessToken = json ["player_token"].Value;
			PreloadGame (PreloadStatus.GameRetrievePlayerData);
		} else {
			PreloadGame (PreloadStatus.GameLoginNoAccount);
			if (json ["warning"] != null) {
				MessageDialogue.ShowMessage (json ["warning"] ["message"], MessageDialogue.Type.Close, null, null, false, null);
			}
		}

	}

	private void GameRetrievePlayerData() {
		UpdatePreloadStatus (PreloadStatus.GameRetrievePlayerData, true);
		var form = new WWWForm ();
		form.AddField ("player_token", GameState.me.GameAccessToken);

		GameDelegate callServerWithRetryFunc = null;
		callServerWithRetryFunc = delegate {
			NetworkManager.CreatePost("players/me", form, null, callServerWithRetryFunc, false)
			.Subscribe (xs => {
				SetupPlayerData(xs);
			}, ex => {
				NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
			});
		};
		callServerWithRetryFunc ();
	}

	private void SetupPlayerData(string res) {
		var rootNode = NetworkManager.DeserializeJson (res);
		if (rootNode == null) return;
		var playerNode = rootNode ["player"];
		// A missing value and the literal text "null" both mean no player. The status then becomes
		// GameLoginNoAccount with isDoing false.
		if (playerNode.Value != null && playerNode.Value != "null") {
			GameState.me.LoadData (rootNode);
			PreloadGame (PreloadStatus.Done);
		} else {
			UpdatePreloadStatus (PreloadStatus.GameLoginNoAccount, false);
		}
	}
}
