/*
 * Builds the player's caves and the monsters in them from GameState, and handles taps that either
 * open a monster's stats or swap two monsters through the server. init creates one Cave per
 * playerCaves entry, stacked downward 2.8 units apart, and fills each cave's slots with monster
 * instances. While the player is under the cave limit, init also adds an empty-cave placeholder
 * below the last cave. Two dictionaries track the instances: caves keyed by index, and monsters
 * keyed by caveIndex * SLOT_COUNT + slot. The swap handler keeps those keys and GameState's slot
 * ids in step. A swap relies on CurrentBaseMenuState and on currentSelectedMonster having been set
 * by an earlier tap.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;
using UniRx;
using DG.Tweening;

public class BuyCaveCostObj
{
    public int xpCost;
    public int goldCost;

    public BuyCaveCostObj(int currentCaveCount)
    {
        // The cost grows with the square of the caves owned: 3 caves gives 3 * 3 * 1000 = 9000 xp
        // and 9000 gold, and 0 caves costs nothing.
        this.xpCost = currentCaveCount * currentCaveCount * 1000;
        this.goldCost = currentCaveCount * currentCaveCount * 1000;
    }
}

[CreateAssetMenu(menuName = "SO/Managers/CaveManager")]
public class CaveManager : ScriptableObject
{
    public BaseSceneProperties baseSceneProperties;
    public Cave cavePrefab;
    public EmptyCave emptyCavePrefab;
    public Monster monsterPrefab;
    public int numOfCaves;

    [HideInInspector]
    public Dictionary<int, Cave> caves = new Dictionary<int, Cave>();
    [HideInInspector]
    public Dictionary<int, Monster> monsters = new Dictionary<int, Monster>();
    [HideInInspector]
    public EmptyCave emptyCave;
    [HideInInspector]
    public bool isInitialized;

    [HideInInspector]
    public Monster currentSelectedMonster;
    private Monster[] interChangeMonsters;

    public void init()
    {
        // Fresh dictionaries let a second init after destroyAllCaveAndMonsters start empty. Any
        // numOfCaves value set in the inspector is then replaced by the live cave count.
        caves = new Dictionary<int, Cave>();
        monsters = new Dictionary<int, Monster>();

        numOfCaves = GameState.me.playerCaves.Count;

        for (int i = 0; i < numOfCaves; i++)
        {
            InitCave(i);
        }

        // The placeholder takes the next free index, one step below the last cave. With 3 caves it
        // sits at y = -3 * 2.8 = -8.4 and is initialised with index 3.
        if (numOfCaves < Constants.MAX_CAVE_ALLOWED)
        {
            Vector3 emptyCavePos = emptyCavePrefab.transform.position;
            emptyCavePos.y = -caves.Count * 2.8f;

            this.emptyCave = Instantiate(emptyCavePrefab, emptyCavePos, Quaternion.identity);
            this.emptyCave.init(caves.Count);
        }
    }

    /// <summary>
    /// Preconditions: playerCaves has an entry at caveIndex, and caves has no key for it yet,
    /// because Dictionary.Add throws on a duplicate key. Every slot's monster id must also exist in
    /// playerMonsters.
    /// </summary>
    public void InitCave(int caveIndex)
    {
        // create cave at caveIndex
        PlayerCaveData playerCaveData = GameState.me.playerCaves[caveIndex];

        Vector3 localPos = cavePrefab.transform.position;
        // Cave i sits at y = -2.8 * i, so cave 0 is at 0 and cave 2 at -5.6. The x and z values
        // come from the prefab.
        localPos.y = -caveIndex * 2.8f;

        Cave cave = Instantiate(cavePrefab, localPos, Quaternion.identity);
        cave.init(caveIndex);
        caves.Add(caveIndex, cave);

        for (int j = 0; j < playerCaveData.slotMonsterIds.Length; j++)
        {
            int monPosRandom = UnityEngine.Random.Range(1, 5);

            long monsterId = playerCaveData.slotMonsterIds[j];
            PlayerMonsterData monsterData = GameState.me.playerMonsters[monsterId];

            // The monster is a child of the slot's reside point with its local transform kept, so
            // it sits on that point. The cave needs at least as many reside points as slot ids.
            Monster monster = Instantiate(monsterPrefab, cave.monsterResidePoints[j].transform, false);
            monster.Init(monsterData, false);
            monster.InitRandomMovement();

            // Key is caveIndex * SLOT_COUNT + slot; for example, cave 2 slot 1 gives key 7.
            monsters.Add(caveIndex * PlayerCaveData.SLOT_COUNT + j, monster);
        }
    }

    /// <summary>
    /// In MonsterPositionChange mode, the tapped monster becomes the swap partner of the one
    /// selected earlier. In any other mode, the tapped monster becomes the selection and its stats
    /// open.
    /// </summary>
    public void OnMonsterTap(Monster monster) {
        switch (baseSceneProperties.baseMenuManager.CurrentBaseMenuState) {
            case BaseMenuState.MonsterPositionChange: {
                changeMonsterPosition(currentSelectedMonster, monster);
                break;
            }
            default: {
                // show monster stats menu
                currentSelectedMonster = monster;
                baseSceneProperties.baseMenuManager.monsterStatsMenu.show(currentSelectedMonster);

                break;
            }
        }
    }

    public void changeMonsterPosition(Monster monA, Monster monB) {
        // Tapping the selected monster again cancels swap mode. It restores Normal state,
        // movement, arrows and the overlay without calling the server.
        if (monA.playerMonsterData.id == monB.playerMonsterData.id) {
            baseSceneProperties.baseMenuManager.CurrentBaseMenuState = BaseMenuState.Normal;
            setAllMonsterMovementEnabled(true);
            hideSwapArrows();
            
            // set overlayMenu to active
            baseSceneProperties.baseMenuManager.overlayMenu.gameObject.SetActive(true);
            return;
        }

        // Both monsters are kept in a field because the response handler runs later and needs them
        // both.
        interChangeMonsters = new Monster[] { monA, monB };

        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("player_monster_one", monA.playerMonsterData.id.ToString());
        form.AddField("player_monster_two", monB.playerMonsterData.id.ToString());
        
        // The delegate is declared as null first so the lambda can refer to itself. That lets it
        // pass itself to CreatePost and ErrorResponse, so the same request with the same form can
        // be issued again.
        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = (() => {
            NetworkManager.CreatePost("players/changeMonsterPosition", form, null, callServerWithRetryFunc, true)
                .Subscribe(xs => changeMonsterPositionRes(xs), ex => NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex));
        });
        
        callServerWithRetryFunc();
    }

    private void changeMonsterPositionRes(string res) {
        MessageDialogue.Hide();
        JSONNode json = NetworkManager.DeserializeJson(res, true);
        // If DeserializeJson returns null, nothing is swapped and the menu stays in swap mode.
        if (json == null) return;
        Monster monA = interChangeMonsters[0];
        Monster monB = interChangeMonsters[1];

        PlayerMonsterData pmdA = monA.playerMonsterData;
        PlayerMonsterData pmdB = monB.playerMonsterData;
        // explicitly exchange monDataA with monDataB
        int caveIndex_a = pmdA.caveIndex;
        int caveSlot_a = pmdA.caveSlot;

        int caveIndex_b = pmdB.caveIndex;
        int caveSlot_b = pmdB.caveSlot;

        // Reparenting with the local transform kept puts the monster on the reside point of its
        // new slot.
        monA.transform.SetParent(caves[caveIndex_b].monsterResidePoints[caveSlot_b].transform, false);
        pmdA.caveIndex = caveIndex_b;
        pmdA.caveSlot = caveSlot_b;
        // Uses the same caveIndex * SLOT_COUNT + slot key as InitCave, so the lookup stays in step
        // with the new positions.
        this.monsters[pmdA.caveIndex * PlayerCaveData.SLOT_COUNT + pmdA.caveSlot] = monA;
        GameState.me.playerCaves[caveIndex_b].slotMonsterIds[caveSlot_b] = pmdA.id;

        monB.transform.SetParent(caves[caveIndex_a].monsterResidePoints[caveSlot_a].transform, false);
        pmdB.caveIndex = caveIndex_a;
        pmdB.caveSlot = caveSlot_a;
        this.monsters[pmdB.caveIndex * PlayerCaveData.SLOT_COUNT + pmdB.caveSlot] = monB;
        GameState.me.playerCaves[caveIndex_a].slotMonsterIds[caveSlot_a] = pmdB.id;

        // After a successful swap this performs the same reset as the cancel path.
        baseSceneProperties.baseMenuManager.CurrentBaseMenuState = BaseMenuState.Normal;
        setAllMonsterMovementEnabled(true);
        hideSwapArrows();
        
        // set overlayMenu to active
        baseSceneProperties.baseMenuManager.overlayMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears both lookups, destroys the empty-cave slot and resets isInitialized so init() can
    /// rebuild everything.
    /// </summary>
    public void destroyAllCaveAndMonsters()
    {
        // The null check is needed because init only creates the placeholder while the player is
        // under the cave limit.
        if (emptyCave != null)
        {
            Destroy(emptyCave.gameObject);
        }

        foreach (KeyValuePair<int, Monster> kvp in this.monsters)
        {
            Destroy(kvp.Value.gameObject);
        }

        foreach (KeyValuePair<int, Cave> kvp in this.caves)
        {
            Destroy(kvp.Value.gameObject);
        }

        // The dictionaries are cleared only after the loops, because changing a Dictionary while
        // enumerating it throws.
        caves.Clear();
        monsters.Clear();
        isInitialized = false;
    }

    public void setAllMonsterMovementEnabled(bool setEnabled)
    {
        // Disabling stops each monster's randomMovementCoroutine and shows its idle visual;
        // enabling calls InitRandomMovement again.
        foreach (KeyValuePair<int, Monster> kvp in this.monsters)
        {
            if (setEnabled)
            {
                kvp.Value.InitRandomMovement();
            }
            else
            {
                kvp.Value.StopCoroutine(kvp.Value.randomMovementCoroutine);
                kvp.Value.VisualIdle();
            }
        }
    }

    public void hideSwapArrows() {
        foreach (KeyValuePair<int, Cave> kvp in this.caves) {
            for (int i = 0; i < kvp.Value.swapArrows.Length; i++) {
                kvp.Value.swapArrows[i].SetActive(false);
            }
        }
    }

    public void setAllMonsterBackToOriginalPosition() {
        foreach (KeyValuePair<int, Monster> kvp in this.monsters)
        {
            // Each monster is a child of its reside point, so a zero local position puts it back
            // on that point.
            kvp.Value.transform.localPosition = Vector3.zero;
        }
    }

    public static BuyCaveCostObj BuyCaveCost(int currentCaveCount)
    {
        return new BuyCaveCostObj(currentCaveCount);
    }

    public void showSwapArrow() {
        // When nothing is selected this does nothing. Otherwise only the selected monster's slot
        // arrow is shown, and hideSwapArrows clears the arrows in every cave.
        if (currentSelectedMonster == null) {
            return;
        }
        
        int caveIndex = currentSelectedMonster.playerMonsterData.caveIndex;
        int caveSlot = currentSelectedMonster.playerMonsterData.caveSlot;

        caves[caveIndex].swapArrows[caveSlot].SetActive(true);
    }
}
