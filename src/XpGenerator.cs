/*
 * On tap, collects generated xp into the player's xp. Init must run first, or the generated value
 * passed on is null.
 */
using UnityEngine;

public class XpGenerator : Building
{
    private IntVariable generatedXp;

    public void Init()
    {
        generatedXp = GameState.me.generatedXp;
    }

    public override void OnTap()
    {
        CollectResource("xp", generatedXp, GameState.me.UpdateXp, baseSceneProperties.collectExpOrbSoundFx);
    }
}
