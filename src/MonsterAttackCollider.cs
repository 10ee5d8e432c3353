/*
 * Tracks which monsters overlap a monster's attack zone and tells its MonsterCombat when one
 * enters or when the enemy castle front is reached. MonsterCombat reads the tracked list back
 * through GetEnemiesInRange when choosing targets.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class MonsterAttackCollider : MonoBehaviour
{
    [Header("Monster Components")]
    [SerializeField]
    private MonsterCombat monsterCombat;

    [Header("Graphics")]
    [SerializeField]
    private SpriteRenderer spriteRenderer;

    private List<MonsterCombat> enemiesInRange;

    /// <summary>
    /// Must run before any trigger fires, since it creates the list the trigger handlers use. The
    /// zone's width and x position come from the monster's config.
    /// </summary>
    public void Init(MonsterConfig monsterConfig, int teamId)
    {
        transform.localPosition = new Vector3(monsterConfig.attackColXPos, 1, 0);
        transform.localScale = new Vector3(monsterConfig.attackColXScale, 300, 0); //scaleX changes up to the monster, but for scaleY always 300 and any z=0
        spriteRenderer.enabled = false; //disable sprite on gameplay / on play
        gameObject.layer = LayerMask.NameToLayer(Constants.MONSTER_TEAM_LAYERS[teamId]);

        enemiesInRange = new List<MonsterCombat>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        switch (other.tag)
        {
            case "Monster":
                MonsterCombat enemyMonster = other.GetComponent<MonsterCombat>();
                enemiesInRange.Add(enemyMonster);

                monsterCombat.OnEnemyInRange();
                break;
            case "CastleFront":
                monsterCombat.OnReachEnemyCastle();
                break;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        switch (other.tag)
        {
            case "Monster":
                MonsterCombat enemyMonster = other.GetComponent<MonsterCombat>();
                // Removes one matching entry, so an entry added twice needs two exits.
                enemiesInRange.Remove(enemyMonster);
                break;
        }
    }

    /// <summary>
    /// Drops destroyed entries, then returns the first count in entry order as a new list. For
    /// example, count 3 with 2 left gives 2, and count 0 gives none.
    /// </summary>
    public List<MonsterCombat> GetEnemiesInRange(int count)
    {
        //to avoid null monster (monster already died)
        enemiesInRange.RemoveAll(item => item == null);

        count = Mathf.Min(count, enemiesInRange.Count);
        return enemiesInRange.GetRange(0, count);
    }
}
