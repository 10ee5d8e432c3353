/*
 * Drives a combat scene. It pans and zooms its own transform within two border markers, and runs
 * the battle between the player's caves and the PvP target's caves. StartCombat fills a per-team
 * set with every monster id and starts one wave coroutine per team, which spawns cave after cave
 * every 10 seconds. OnMonsterDie shrinks those sets, ends the combat when a team's set empties, or
 * brings the next wave in early when the field is clear. Ending stops spawning, posts the result
 * to the server and shows the win or lose menu from its reply.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UniRx;
using UnityEngine;

using StrongholdCombat;

public class CombatWorld : MonoBehaviour {

    public CombatSceneProperties combatSceneProperties;

    [Header("Combat variables")]
    public CombatStatusUnityEvent combatStatusUnityEvent;
    public FloatVariable combatTime;
    public CombatStatus currentCombatStatus;

	public Transform minXPositionBorder, maxXPositionBorder;
	Vector2 screenBounds;

    [Header("Monsters")]
	public Transform[] spawnPoints;
	[SerializeField] Monster monsterPrefab;

    /// <summary>
    /// Ids of every monster each team has yet to lose, spawned or not; an empty set decides the
    /// combat.
    /// </summary>
    public HashSet<long> myMonsters, enemyMonsters;
    /// <summary>
    /// Only the monsters currently on the field, keyed by player monster id.
    /// </summary>
    public Dictionary<long, Monster> myMonstersInCombat, enemyMonstersInCombat;
    /// <summary>
    /// Next cave index keyed by team id; only keys 0 and 1 exist, so the lookups need team ids to
    /// be one of those.
    /// </summary>
    Dictionary<int, int> currentCaveIndexes;
    /// <summary>
    /// Created once in Init and reused; starting the same enumerator again resumes it where it
    /// stopped instead of restarting from the first cave.
    /// </summary>
    IEnumerator spawnMyMonsterWave, spawnEnemyMonsterWave;

	float targetZoom;

	public void Init() {
        currentCombatStatus = CombatStatus.None;
		// World position of the screen's top-right corner; its x serves as the half-width of the
		// view, with the left edge at -x.
		screenBounds = Camera.main.ScreenToWorldPoint (new Vector2(Screen.width, Screen.height));
		targetZoom = transform.localScale.x;

		// Borders that sit inside the view are moved out to its edges before any pan correction
		// runs.
		if (minXPositionBorder.position.x > -screenBounds.x) {
			minXPositionBorder.position = new Vector3 (-screenBounds.x, minXPositionBorder.position.y, minXPositionBorder.position.z);
		}

		if (maxXPositionBorder.position.x < screenBounds.x) {
			maxXPositionBorder.position = new Vector3 (screenBounds.x, maxXPositionBorder.position.y, maxXPositionBorder.position.z);
		}

        myMonsters = new HashSet<long>();
        enemyMonsters = new HashSet<long>();
        myMonstersInCombat = new Dictionary<long, Monster>();
        enemyMonstersInCombat = new Dictionary<long, Monster>();

        currentCaveIndexes = new Dictionary<int, int> {
            { 0, 0 },
            { 1, 0 }
        };
        spawnMyMonsterWave = SpawnMonsterWave((int)Team.TEAM_PLAYER);
        spawnEnemyMonsterWave = SpawnMonsterWave((int)Team.TEAM_OPPONENT);
	}

	public void PanObject(Vector2 newPosition) {
        // Panning is horizontal only; the y position is kept.
        newPosition.y = transform.position.y;
		transform.position = newPosition;
		ReadjustPanPosition ();
	}

	public void ZoomObject(float newZoom) {
		// The zoom change is relative to the current scale and clamped to 1–3.5; LateUpdate moves
		// the scale toward it.
		newZoom = Mathf.Clamp (transform.localScale.x + newZoom, 1f, 3.5f);
		targetZoom = newZoom;
	}

	public void ToggleZoom() {
		float toMin = Mathf.Abs (transform.localScale.x - 1);
		float toMax = Mathf.Abs (transform.localScale.x - 3.5f);

		if (toMin < toMax) {
			// A delta of ±10 always clamps to the opposite extreme: at scale 1.2, toMin 0.2 is
			// below toMax 2.3, so 11.2 clamps to 3.5.
			ZoomObject (10);
		} else {
			ZoomObject (-10);
		}
	}

	void LateUpdate()
	{
		float actualScale;
		if (!combatSceneProperties.hasDrag) {
			// Without drag the scale covers 20% of the remaining gap each frame, e.g. from 1 to
			// 1.5 when the target is 3.5.
			actualScale = Mathf.Lerp (transform.localScale.x, targetZoom, 0.2f);
		} else {
			// if the player can drag, the zooming should be less nice
			actualScale = targetZoom;
		}
		transform.localScale = new Vector3 (actualScale, actualScale, 1f);

		ReadjustPanPosition ();
	}

	/// <summary>
	/// If the left border has come inside the view, the world shifts left by the gap; otherwise, if
	/// the right border has, it shifts right. With a half-width of 5 and the left border at -3, the
	/// offset is 2 and the world moves 2 units left.
	/// </summary>
	void ReadjustPanPosition() {
		float offset = 0;

		if (minXPositionBorder.position.x > -screenBounds.x) {
			offset = minXPositionBorder.position.x + screenBounds.x;
		} else if(maxXPositionBorder.position.x < screenBounds.x) {
			offset = maxXPositionBorder.position.x - screenBounds.x;
		}

		if (offset != 0) {
			transform.position = new Vector3 (transform.position.x - offset, transform.position.y, transform.position.z);
		}
	}

    public void OnCombatStatusUpdate(CombatStatus combatStatus)
    {
        // Repeated statuses are ignored, so each transition starts or ends the combat once.
        if (currentCombatStatus == combatStatus) return;

        currentCombatStatus = combatStatus;
        switch (combatStatus)
        {
            case CombatStatus.StartCombat:
                InitCombat();
                break;
            case CombatStatus.WinCombat:
                StopCombat();
                OnEndCombat(1);
                break;
            case CombatStatus.LoseCombat:
                StopCombat();
                OnEndCombat(0);
                break;
        }
        
    }

    void StopCombat()
    {
        // Each monster still on the field is set to 0 HP and idled; the wave coroutines and the
        // next-wave menu's coroutines are then stopped so nothing new spawns.
        List<long> myMonsterIds = new List<long>(myMonstersInCombat.Keys);
        foreach (long monsterId in myMonsterIds)
        {
            myMonstersInCombat[monsterId].monsterCombat.attributes[AttributeType.CurrentHp].value = 0;
            myMonstersInCombat[monsterId].VisualIdle();
        }
        List<long> enemyMonsterIds = new List<long>(enemyMonstersInCombat.Keys);
        foreach (long monsterId in enemyMonsterIds)
        {
            enemyMonstersInCombat[monsterId].monsterCombat.attributes[AttributeType.CurrentHp].value = 0;
            enemyMonstersInCombat[monsterId].VisualIdle();
        }
        StopCoroutine(spawnMyMonsterWave);
        StopCoroutine(spawnEnemyMonsterWave);
        combatSceneProperties.combatMenuManager.showNextWaveMenu.StopAllCoroutines();
    }

    void OnEndCombat(int isWin)
    {
        StartCoroutine(DoOnEndCombat(isWin));
    }

    IEnumerator DoOnEndCombat(int isWin)
    {
        // The result is sent half a second after the status change.
        yield return new WaitForSeconds(0.5f);
        // Combat time is floored to whole seconds, e.g. 73.8 becomes 73; the same number goes into
        // the hashed key and the battle_seconds field.
        int battleSeconds = Mathf.FloorToInt(combatTime.Value);
        // The key joins GameState.combatKey, the win flag and the seconds with underscores, so a
        // win after 73 seconds ends in _1_73; it is sent only as its hash.
        string combatKey = string.Format("{0}_{1}_{2}", GameState.combatKey, isWin, battleSeconds);
        string encryptedKey = GameUtil.SHA256HexHashString(combatKey);
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("encrypted_key", encryptedKey);
        form.AddField("is_win", isWin);
        form.AddField("battle_seconds", battleSeconds);
        // Declared as null first so the lambda can refer to itself; the same delegate goes to
        // CreatePost and ErrorResponse as the retry action, resending the same form.
        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate
        {
            NetworkManager.CreatePost("combats/end", form, null, callServerWithRetryFunc, true)
                .Subscribe(xs =>
                {
                    OnEndCombatRes(xs);
                }, ex =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                });
        };
        callServerWithRetryFunc();
    }

    private void OnEndCombatRes(string res)
    {
        MessageDialogue.Hide();
        var jsonObj = NetworkManager.DeserializeJson(res, true);
        // A response that fails to parse leaves both menus unshown.
        if (jsonObj == null) return;
        var player = jsonObj["player"];
        GameState.me.UpdateGold(player["gold"].AsInt, transform);
        GameState.me.UpdateXp(player["xp"].AsInt, transform);
        // The pillage key is cleared when the reply lacks a current_pillage_key.
        GameState.me.pillageKey = !GameUtil.Present(player["current_pillage_key"]) ? null : player["current_pillage_key"].Value;

        var pillageInfo = jsonObj["pillage"];
        int gold = pillageInfo["gold"].AsInt;
        int xp = pillageInfo["xp"].AsInt;
        int stars = pillageInfo["combat_star"].AsInt;
        // The menu is chosen from the stars in the reply, not from the local win flag.
        if (stars > 0)
        {
            combatSceneProperties.combatMenuManager.showWinCombatMenu(gold, xp, stars);
        }
        else
        {
            combatSceneProperties.combatMenuManager.showLoseCombatMenu();
        }
    }

    void InitCombat()
    {
        currentCaveIndexes[0] = 0;
        currentCaveIndexes[1] = 0;
        // Sets and cave indices are reset so a new combat starts from cave 0 with the full
        // rosters.
        myMonsters.Clear();
        enemyMonsters.Clear();
        myMonstersInCombat.Clear();
        enemyMonstersInCombat.Clear();
        // Every cave slot of each side is counted up front, so the combat lasts until monsters in
        // caves not yet spawned are defeated too; duplicate ids collapse in the set.
        foreach (KeyValuePair<int, PlayerCaveData> entry in GameState.me.playerCaves)
        {
            for (int i = 0; i < entry.Value.slotMonsterIds.Length; ++i)
            {
                myMonsters.Add(entry.Value.slotMonsterIds[i]);
            }
        }

        foreach (KeyValuePair<int, PlayerCaveData> entry in GameState.pvpTarget.playerCaves) {
            for (int i = 0; i < entry.Value.slotMonsterIds.Length; ++i) {
                enemyMonsters.Add(entry.Value.slotMonsterIds[i]);
            }
        }
        StartCoroutine(spawnMyMonsterWave);
        StartCoroutine(spawnEnemyMonsterWave);
    }

    IEnumerator SpawnMonsterWave(int teamId)
    {
        while (true)
        {
            bool hasCaveToSpawn = false;
            Dictionary<int, PlayerCaveData> playerCaves;
            Dictionary<long, PlayerMonsterData> playerMonsters;
            if (teamId == (int)Team.TEAM_PLAYER)
            {
                playerCaves = GameState.me.playerCaves;
                playerMonsters = GameState.me.playerMonsters;
            }
            else
            {
                playerCaves = GameState.pvpTarget.playerCaves;
                playerMonsters = GameState.pvpTarget.playerMonsters;
            }
            // Caves are taken by consecutive index from 0; the first missing index ends the loop
            // and so ends spawning for that team.
            if (playerCaves.ContainsKey(currentCaveIndexes[teamId]))
            {
                long[] currentCaveMonsterIds = playerCaves[currentCaveIndexes[teamId]].slotMonsterIds;
                List<PlayerMonsterData> currentCaveMonsterDataList = new List<PlayerMonsterData>();

                for (int i = 0; i < currentCaveMonsterIds.Length; i++)
                {
                    // Every slot id must exist in that side's playerMonsters, or the lookup
                    // throws.
                    var playerMonsterData = playerMonsters[currentCaveMonsterIds[i]];
                    currentCaveMonsterDataList.Add(playerMonsterData);
                    SpawnMonster(playerMonsterData, teamId);
                }

                combatSceneProperties.combatMenuManager.showNextWaveMenu.updateNextWaveImages(teamId, currentCaveMonsterDataList, currentCaveIndexes[teamId]);
                if (teamId == (int)Team.TEAM_PLAYER)
                {
                    combatSceneProperties.combatMenuManager.showNextWaveMenu.setPlayerRemainingTimeBar();
                }
                else
                {
                    combatSceneProperties.combatMenuManager.showNextWaveMenu.setEnemyRemainingTimeBar();
                }

                currentCaveIndexes[teamId]++;
                hasCaveToSpawn = true;
            }

            if (hasCaveToSpawn)
            {
                // The next cave comes 10 seconds later, unless OnMonsterDie restarts the coroutine
                // sooner.
                yield return new WaitForSeconds(10);
            } else
            {
                break;
            }
        }
    }

    Monster SpawnMonster(PlayerMonsterData playerMonsterData, int teamId) {
		Vector3 spawnPoint;
        if (teamId == (int)Team.TEAM_PLAYER)
        {
            spawnPoint = spawnPoints[0].position;
        } else
        {
            spawnPoint = spawnPoints[1].position;
        }
		// Monsters are parented to this world so they pan and zoom with it.
		Monster newMonster = Instantiate(monsterPrefab, spawnPoint, Quaternion.identity, transform);
        newMonster.InitForCombat(playerMonsterData, teamId);
        if (teamId == (int)Team.TEAM_PLAYER)
        {
            // Add throws if a monster with the same id is already on the field.
            myMonstersInCombat.Add(playerMonsterData.id, newMonster);
        }
        else
        {
            enemyMonstersInCombat.Add(playerMonsterData.id, newMonster);
        }
        if (teamId == (int)Team.TEAM_OPPONENT)
        {
            newMonster.Flip();
        }
        newMonster.VisualWalk();
        return newMonster;
	}

    public void OnMonsterDie(Monster monster, SimpleJSON.JSONNode data)
    {
        var playerMonsterId = monster.playerMonsterData.id;
        if (monster.monsterCombat.teamId == (int)Team.TEAM_PLAYER)
        {
            myMonsters.Remove(playerMonsterId);
            myMonstersInCombat.Remove(playerMonsterId);
            // An empty roster set means the side has no monsters left anywhere, which ends the
            // combat; otherwise an empty field only brings the next wave in early.
            if (myMonsters.Count == 0)
            {
                combatStatusUnityEvent.Invoke(CombatStatus.LoseCombat);
                return;
            } else if (myMonstersInCombat.Count == 0)
            {
                // Stopping and restarting the same enumerator resumes it past its pending
                // 10-second wait, so the next cave spawns at once; if the coroutine has already
                // run out of caves, nothing spawns.
                StopCoroutine(spawnMyMonsterWave);
                StartCoroutine(spawnMyMonsterWave);
            }
        } else
        {
            enemyMonsters.Remove(playerMonsterId);
            enemyMonstersInCombat.Remove(playerMonsterId);
            if (enemyMonsters.Count == 0)
            {
                combatStatusUnityEvent.Invoke(CombatStatus.WinCombat);
                return;
            }
            else if (enemyMonstersInCombat.Count == 0)
            {
                StopCoroutine(spawnEnemyMonsterWave);
                StartCoroutine(spawnEnemyMonsterWave);
            }
        }
    }

    private void OnGUI()
    {
    }
}
