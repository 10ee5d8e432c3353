/*
 * Builds one holder per cave for each side, each showing that cave's three slotted monsters, and
 * keeps a two-digit count of the caves left. init sets up the holders and counts.
 * updateNextWaveImages then refreshes the first holder, hides one later holder and lowers the
 * count as waves go by. Two separate coroutines stretch each side's spawn-time bar horizontally,
 * based on the time since that bar was last reset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using StrongholdCombat;

public class ShowNextWaveMenu : Menu
{
	public NextWaveMonsterImageHolder leftUpcomingWaveHolderPrefab;
	public NextWaveMonsterImageHolder rightUpcomingWaveHolderPrefab;

	public GameObject leftUpcomingWaveContainer;
	public GameObject rightUpcomingWaveContainer;

	public Text playerRemainingMonsterCaveText;
	public Text playertotalMonsterCaveText;

	public Text enemyRemainingMonsterCaveText;
	public Text enemytotalMonsterCaveText;

    public Image playerRemainingSpawnTimeBar;
    public Image enemyRemainingSpawnTimeBar;


	public List<NextWaveMonsterImageHolder> myNextWaveMonsters;
	public List<NextWaveMonsterImageHolder> enemyNextWaveMonsters;



    //local
    private float playerTimeSpawned;
    /// <summary>
    /// Time.time values at which each bar's loop was last reset.
    /// </summary>
    private float enemyTimeSpawned;
    /// <summary>
    /// Handles to the running bar loops, kept so a reset can stop the old loop.
    /// </summary>
    private Coroutine playerTimeCoroutine;
    private Coroutine enemyTimeCoroutine;


    //============================================================
    // Public Functions
    //============================================================
    public override void init()
	{
		base.init();

		// Like the combat overlay, this menu is kept on the menu stack.
		canRemoveFromMenuStack = false;

		setUpcomingWavesContained();

		setUpMonsterCaveTexts();
	}
	
	public void setUpMonsterCaveTexts()
	{
		// PadLeft(2) right-aligns the count to two characters: 5 caves gives " 5" and 12 gives
		// "12".
		playertotalMonsterCaveText.text = GameState.me.playerCaves.Count.ToString().PadLeft(2);
		enemytotalMonsterCaveText.text = GameState.pvpTarget.playerCaves.Count.ToString().PadLeft(2);

		// The remaining count starts equal to the total; updateNextWaveImages lowers it.
		playerRemainingMonsterCaveText.text = playertotalMonsterCaveText.text;
		enemyRemainingMonsterCaveText.text = enemytotalMonsterCaveText.text;
	}

	public void setUpcomingWavesContained()
	{
		// Cave 0 uses the holder referenced by leftUpcomingWaveHolderPrefab itself; each later
		// cave clones it under leftUpcomingWaveContainer. This keeps myNextWaveMonsters[i] lined
		// up with playerCaves[i] only if the list started empty, because entries are appended.
		for (int i = 0; i < GameState.me.playerCaves.Count; i++)
		{
			PlayerCaveData playerCave = GameState.me.playerCaves[i];
			NextWaveMonsterImageHolder monsterInfo;
			if (i == 0)
			{
				monsterInfo = leftUpcomingWaveHolderPrefab;
			}
			else
			{
				// With worldPositionStays set to false, the clone keeps its local layout relative
				// to the container.
				monsterInfo = Instantiate(leftUpcomingWaveHolderPrefab, leftUpcomingWaveContainer.transform, false);
			}
			List<PlayerMonsterData> playerMonsterDatas = new List<PlayerMonsterData>();
			// Each cave needs at least three slotMonsterIds, and each must be a key in
			// playerMonsters, or this lookup throws.
			playerMonsterDatas.Add(GameState.me.playerMonsters[playerCave.slotMonsterIds[0]]);
			playerMonsterDatas.Add(GameState.me.playerMonsters[playerCave.slotMonsterIds[1]]);
			playerMonsterDatas.Add(GameState.me.playerMonsters[playerCave.slotMonsterIds[2]]);
			monsterInfo.Init(playerMonsterDatas);
			myNextWaveMonsters.Add(monsterInfo);
		}


		// The opponent side mirrors this, using the right-hand holder, container and list.
		for (int i = 0; i < GameState.pvpTarget.playerCaves.Count; i++)
		{
			PlayerCaveData playerCave = GameState.pvpTarget.playerCaves[i];
			NextWaveMonsterImageHolder monsterInfo;
			if (i == 0)
			{
				monsterInfo = rightUpcomingWaveHolderPrefab;
			}
			else
			{
				monsterInfo = Instantiate(rightUpcomingWaveHolderPrefab, rightUpcomingWaveContainer.transform, false);
			}
			List<PlayerMonsterData> playerMonsterDatas = new List<PlayerMonsterData>();
			playerMonsterDatas.Add(GameState.pvpTarget.playerMonsters[playerCave.slotMonsterIds[0]]);
			playerMonsterDatas.Add(GameState.pvpTarget.playerMonsters[playerCave.slotMonsterIds[1]]);
			playerMonsterDatas.Add(GameState.pvpTarget.playerMonsters[playerCave.slotMonsterIds[2]]);
			monsterInfo.Init(playerMonsterDatas);
			enemyNextWaveMonsters.Add(monsterInfo);
		}
	}


	/// <summary>
	/// Turns the incoming index 1-based. Example with four holders: index 0 becomes 1, so holder 0
	/// shows the given monsters, holder 1 is hidden and the text reads " 3". Index 3 becomes 4,
	/// which is not below Count 4, so nothing is hidden and the text reads " 0".
	/// </summary>
	public void updateNextWaveImages(int teamId, List<PlayerMonsterData> playerMonsterDatas, int nextWaveIndex)
	{
        nextWaveIndex++;
		List<NextWaveMonsterImageHolder> upcomingWaveList;
		Text remainingMonsterCaveText;
		int currentWaveDisplayed;
		int remainingWaveDisplayed;

        if (teamId == (int)Team.TEAM_PLAYER)
		{
			upcomingWaveList = myNextWaveMonsters;
			remainingMonsterCaveText = playerRemainingMonsterCaveText;
			currentWaveDisplayed = nextWaveIndex;
			remainingWaveDisplayed = GameState.me.playerCaves.Count - nextWaveIndex;
		}

		else
		{
			upcomingWaveList = enemyNextWaveMonsters;
			remainingMonsterCaveText = enemyRemainingMonsterCaveText;
			currentWaveDisplayed = nextWaveIndex;
			remainingWaveDisplayed = GameState.pvpTarget.playerCaves.Count - nextWaveIndex;
		}

		// Holder 0 always receives the new wave's monsters; the later holders keep their sprites.
		upcomingWaveList[0].Init(playerMonsterDatas);
		// The last wave has no later entry to hide.
		if (currentWaveDisplayed < upcomingWaveList.Count)
			upcomingWaveList[currentWaveDisplayed].gameObject.SetActive(false);
		remainingMonsterCaveText.text =  remainingWaveDisplayed.ToString().PadLeft(2);

	}

    /// <summary>
    /// Resets the start time to now and restarts the loop for the player's bar.
    /// </summary>
    public void setPlayerRemainingTimeBar()
    {
        playerTimeSpawned = Time.time;
        // The earlier running loop is stopped, so only one updates the bar.
        if (playerTimeCoroutine != null)
            StopCoroutine(playerTimeCoroutine);
        playerTimeCoroutine = StartCoroutine(calculatePlayerTime());
    }

    IEnumerator calculatePlayerTime()
    {
        while (true)
        {
            // The x scale is elapsed seconds divided by 10: 2.5 s after the reset gives 0.25, and
            // 10 s gives 1. The y and z scales are kept.
            playerRemainingSpawnTimeBar.transform.localScale = new Vector3((Time.time - playerTimeSpawned) / 10f, playerRemainingSpawnTimeBar.transform.localScale.y, playerRemainingSpawnTimeBar.transform.localScale.z);
            // The loop has no exit of its own; it ends only through StopCoroutine or when this
            // object stops running coroutines.
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Same as the player's version, using the enemy's start time, handle and bar.
    /// </summary>
    public void setEnemyRemainingTimeBar()
    {
        enemyTimeSpawned = Time.time;
        if (enemyTimeCoroutine != null)
            StopCoroutine(enemyTimeCoroutine);
        enemyTimeCoroutine = StartCoroutine(calculateEnemyTime());
    }

    IEnumerator calculateEnemyTime()
    {
        while (true)
        {
            enemyRemainingSpawnTimeBar.transform.localScale = new Vector3((Time.time - enemyTimeSpawned) / 10f, enemyRemainingSpawnTimeBar.transform.localScale.y, enemyRemainingSpawnTimeBar.transform.localScale.z);
            yield return new WaitForEndOfFrame();
        }
    }
}
