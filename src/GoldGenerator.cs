/*
 * Collects the player's generated gold through CollectResource on a tap; Init must run before any
 * tap.
 */
using UnityEngine;

public class GoldGenerator : Building
{
    private IntVariable generatedGold;

    public void Init()
    {
        generatedGold = GameState.me.generatedGold;
    }

    public override void OnTap()
    {
        CollectResource("gold", generatedGold, GameState.me.UpdateGold, baseSceneProperties.collectGoldSoundFx);
    }
}
