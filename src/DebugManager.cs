/*
 * Loads debug switches once from a bundled JSON text asset into static fields that other code can
 * read. After the first call, Init returns at once. If the asset is missing or parsing throws,
 * debug mode is turned off.
 */
using SimpleJSON;
using UnityEngine;

public class DebugManager {
	public static bool isInit = false;
	public static bool isDebugMode = false;

//	my stuff
	public static int myMonsterId = 0;
	public static int myMonsterSkillIndex = 0;
	public static bool myMonsterCanDie;

//	enemy stuff
	public static int enemyMonsterId = 0;
	public static int enemyMonsterSkillIndex = 0;
	public static bool enemyMonsterCanDie;
	
	public static void Init() {
		if (isInit) {
			return;
		}

		// The flag is set before loading, so a failed load is not retried on later calls.
		isInit = true;

		TextAsset debugModeAsset = Resources.Load<TextAsset>("hardcodeJson/debug_mode");
		try {
			JSONNode json = NetworkManager.DeserializeJson(debugModeAsset.text, true);
			isDebugMode = json["is_debug"].AsBool;

			myMonsterId = json["my_monster_id"].AsInt;
			myMonsterSkillIndex = json["my_monster_skill_index"].AsInt;
			myMonsterCanDie = json["my_monster_can_die"].AsBool;

			enemyMonsterId = json["enemy_monster_id"].AsInt;
			enemyMonsterSkillIndex = json["enemy_monster_skill_index"].AsInt;
			enemyMonsterCanDie = json["enemy_monster_can_die"].AsBool;
		} catch (System.Exception) {
			// Only isDebugMode is reset here; any fields read before the failure keep the values
			// they were given.
			isDebugMode = false;
		}
	}
}
