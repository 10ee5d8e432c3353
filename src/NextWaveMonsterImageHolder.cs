/*
 * Fills a row of monster portraits and rarity frames, one pair per given monster.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NextWaveMonsterImageHolder : MonoBehaviour
{
    public List<Image> monsterImages;
    public List<Image> rarityImages;

    //============================================================
    // Public Functions
    //============================================================
    public void Init(List<PlayerMonsterData> playerMonsterDatas)
    {
        // The loop runs over the data, not the image lists, so both lists need at least as many
        // entries as playerMonsterDatas. Entry i gets monster i's portrait and the frame sprite
        // loaded from its rarity's frameUrl.
        for (int i = 0; i < playerMonsterDatas.Count; i++)
        {
            monsterImages[i].sprite = playerMonsterDatas[i].MonsterConfig.Portrait;
            rarityImages[i].sprite = GameState.LoadSprite(playerMonsterDatas[i].RarityConfig.frameUrl);
        }
    }
}
