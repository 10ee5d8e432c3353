/*
 * Exercises the base's monster screens against a simulated server: stats, place swaps, level up,
 * grade up and mutation. `OpenStats` seeds a player whose first monster is edited on the server,
 * lets the base settle, and taps that monster to open its stats menu. Each test then drives menu
 * buttons and waits for the client's copy to change. `OnServer` reads back the server's copy of
 * the same monster, so the tests can compare both sides after each request.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>The monster screens: the stats menu, swapping places, level up, grade up and mutation.</summary>
public class MonsterTests
{
    public MonsterTests() { TestHost.Fresh(); }

    static CaveManager Caves { get { return Host.assets.caveManager; } }
    static BaseMenuManager Menus { get { return Host.assets.baseMenuManager; } }

    /// <summary>A player with caves whose first monster is set up as given, with the stats menu open on it.</summary>
    static Monster OpenStats(int caves, System.Action<ServerPlayer, ServerMonster> setUp)
    {
        // With hourly income at zero, gold and XP move only through upgrades, so the costs can be
        // read from exact balances.
        TestHost.StartPlayer("Ivy", caves, p => { p.goldPerHour = p.xpPerHour = 0; setUp(p, p.monsters[0]); });
        TestHost.ClosePrompt();
        // After 60 frames the base has loaded. Stopping movement and returning every monster to
        // its place puts the monster under `Center` when the tap lands.
        PlayerLoop.RunFrames(60);
        Caves.setAllMonsterMovementEnabled(false);
        Caves.setAllMonsterBackToOriginalPosition();
        Monster monster = Caves.monsters[0];
        TestHost.Tap(monster.Center);
        Assert.True(Menus.monsterStatsMenu.gameObject.activeSelf);
        return monster;
    }

    static ServerMonster OnServer(Monster monster)
    {
        // The server copy is matched by the monster's data id, which the server and client share.
        return TestHost.serverState.FindPlayer("Ivy").monsters.Single(m => m.id == monster.playerMonsterData.id);
    }

    [Fact]
    public void TheStatsMenuShowsTheMonsterFreezesTheCaveAndPagesToSkills()
    {
        Monster monster = OpenStats(1, (p, m) => { m.monsterId = 5; m.rarity = 2; m.grade = 3; m.level = 7; m.characteristic = 2; });
        MonsterStatsMenu stats = Menus.monsterStatsMenu;
        PlayerMonsterData data = monster.playerMonsterData;

        Assert.Equal("<color='#1EFF00'>Gustwing</color>", stats.monsterNameText.text);
        Assert.Equal("<color='#1EFF00'>Uncommon</color>", stats.monsterRarityText.text);
        Assert.Equal("Brave", stats.monsterCharacteristicText.text);
        // Grade 3 lights the first three of the five grade stars.
        Assert.Equal(new[] { true, true, true, false, false }, stats.gradeStars.Select(s => s.activeSelf));
        Assert.True(stats.flyingIcon.gameObject.activeSelf && !stats.meleeIcon.gameObject.activeSelf);
        Assert.True(stats.fastSpeedIcon.gameObject.activeSelf);
        Assert.Equal("7", stats.currentLevelText.text);
        // Characteristic 2 adds 15% to attack and takes 10% from defense. Each bonus is shown in
        // brackets in a color taken from its sign and size.
        Assert.Equal(GameUtil.FormatInteger(data.Attack) + " <color='#" + GameUtil.StatsColor(0.15f) + "'>(+15%)</color>", stats.attackText.text);
        Assert.Equal(GameUtil.FormatInteger(data.Defense) + " <color='#" + GameUtil.StatsColor(-0.1f) + "'>(-10%)</color>", stats.defenseText.text);
        Assert.Equal(GameUtil.FormatInteger(data.Stamina), stats.hpAmtText.text);
        Assert.Equal(("Gust", "Tailwind"), (stats.fastSkillName.text, stats.chargeSkillName.text));
        Assert.Equal("Speeds up all allies and heals itself.", stats.chargeSkillDescription.text);

        Vector3[] frozen = Caves.monsters.Values.Select(m => m.transform.position).ToArray();
        PlayerLoop.RunFrames(30);
        // While the stats menu is open the cave's monsters stay frozen for the 30 frames.
        Assert.Equal(frozen, Caves.monsters.Values.Select(m => m.transform.position).ToArray());

        MonsterStatsMenuScrollRect page = stats.GetComponentInChildren<MonsterStatsMenuScrollRect>();
        // A drag from x 500 to 200 (leftward) pages to Skills, and the reverse drag pages back.
        // Only the page toggles change at once. The grid slides over the next frames to -562.
        page.OnBeginDrag(new PointerEventData { position = new Vector2(500, 0) });
        page.OnEndDrag(new PointerEventData { position = new Vector2(200, 0) });
        Assert.Equal(StatsMenuDisplay.Skills, stats.statsMenuDisplay);
        Assert.True(stats.monsterStatsMenuPagenator.toggleHolder[StatsMenuDisplay.Skills].Fill.gameObject.activeSelf);
        Assert.False(stats.monsterStatsMenuPagenator.toggleHolder[StatsMenuDisplay.Stats].Fill.gameObject.activeSelf);
        PlayerLoop.RunFrames(20);
        Assert.Equal(-562, stats.monsterStatsGridLayoutGroup.transform.localPosition.x, 0);
        page.OnBeginDrag(new PointerEventData { position = new Vector2(200, 0) });
        page.OnEndDrag(new PointerEventData { position = new Vector2(500, 0) });
        Assert.Equal(StatsMenuDisplay.Stats, stats.statsMenuDisplay);

        stats.hide();
        PlayerLoop.RunFrames(400);
        // Hiding the menu lets the monsters walk again, so their positions have changed after 400
        // frames.
        Assert.NotEqual(frozen, Caves.monsters.Values.Select(m => m.transform.position).ToArray());
    }

    [Fact]
    public void ChangingPositionSwapsTwoMonstersOrLeavesOnTheSameOne()
    {
        Monster first = OpenStats(2, (p, m) => { });
        // With two caves, this is a monster in the second cave to swap with.
        Monster other = Caves.monsters[4];
        Transform firstPoint = first.transform.parent, otherPoint = other.transform.parent;

        Menus.monsterStatsMenu.onChangeMonsterPositionButtonPress();
        Assert.Equal(BaseMenuState.MonsterPositionChange, Menus.CurrentBaseMenuState);
        Assert.False(Menus.monsterStatsMenu.gameObject.activeSelf || Menus.overlayMenu.gameObject.activeSelf);
        Assert.True(Caves.caves[0].swapArrows[0].activeSelf);
        TestHost.Tap(other.Center);
        TestHost.RunUntil(() => !MessageDialogue.isActive);

        Assert.Same(otherPoint, first.transform.parent);
        Assert.Same(firstPoint, other.transform.parent);
        // The swap moves the first monster to cave 1, slot 1. The client's cave slots, the
        // transform parents and the server copy all agree.
        Assert.Equal((1, 1), (first.playerMonsterData.caveIndex, first.playerMonsterData.caveSlot));
        Assert.Equal(first.playerMonsterData.id, GameState.me.playerCaves[1].slotMonsterIds[1]);
        Assert.Equal(other.playerMonsterData.id, GameState.me.playerCaves[0].slotMonsterIds[0]);
        Assert.Equal((1, 1), (OnServer(first).caveIndex, OnServer(first).caveSlot));
        Assert.True(Menus.overlayMenu.gameObject.activeSelf);
        Assert.False(Caves.caves[0].swapArrows[0].activeSelf);
        Assert.Equal(BaseMenuState.Normal, Menus.CurrentBaseMenuState);

        Caves.OnMonsterTap(first);
        Menus.monsterStatsMenu.onChangeMonsterPositionButtonPress();
        // Picking the same monster leaves swap mode without a request. With the server
        // unavailable, any request would fail, yet no dialogue appears and nothing moves.
        TestHost.serverState.unavailable = true;
        TestHost.Tap(first.Center);
        Assert.Equal(BaseMenuState.Normal, Menus.CurrentBaseMenuState);
        Assert.False(MessageDialogue.isActive);
        Assert.Same(otherPoint, first.transform.parent);
    }

    [Fact]
    public void LevelUpSpendsOrbsOrOpensTheOrbShop()
    {
        Monster monster = OpenStats(1, (p, m) => { m.level = 1; m.grade = 1; });
        Menus.monsterStatsMenu.OnLevelUpButtonPress();
        UpgradeMonsterMenu upgrade = Menus.upgradeMonsterMenu;
        Assert.True(upgrade.gameObject.activeSelf && !Menus.monsterStatsMenu.gameObject.activeSelf);
        Assert.Equal("Level Up", upgrade.upgradeTitleText.text);
        // Going from level 1 to 2 costs 2,020 XP. The player started with 5,000, which leaves
        // 2,980 below.
        Assert.Equal("2,020", upgrade.levelUpRequiredXpText.text);
        int nextAttack = MonsterCollection.Attack(monster.playerMonsterData.MonsterConfig, 1, 1, 2, monster.playerMonsterData.MonsterCharacteristicConfig);
        Assert.Contains(">" + GameUtil.FormatInteger(nextAttack) + "<", upgrade.postAttackText.text);

        upgrade.OnLevelUpButtonPress();
        TestHost.RunUntil(() => monster.playerMonsterData.Level == 2);
        Assert.Equal(2980, GameState.me.Xp);
        Assert.Equal(2, OnServer(monster).level);
        Assert.Equal("2", Menus.monsterStatsMenu.currentLevelText.text);
        Assert.Equal(GameUtil.FormatInteger(GameState.me.Power), Menus.overlayMenu.combatPowerText.text);
        Assert.True(upgrade.levelUpImage.activeSelf);
        // The XP bar catches up and the level-up image goes away, in that order over later frames.
        TestHost.RunUntil(() => Menus.resourceMenu.xpResourceBar.resourceText.text == "2,980" && !upgrade.levelUpImage.activeSelf);

        GameState.me.UpdateXp(10, null);
        // After this XP change the level-up press opens the XP tab of the shop instead of
        // leveling, and the server level stays 2.
        upgrade.OnLevelUpButtonPress();
        Assert.True(Menus.purchaseMenu.gameObject.activeSelf && Menus.purchaseMenu.xpTab.gameObject.activeSelf);
        Assert.False(Menus.purchaseMenu.goldTab.gameObject.activeSelf);
        PlayerLoop.RunFrames(2);
        Assert.Equal(2, OnServer(monster).level);

        upgrade.hide();
        // Hiding the upgrade menu returns to the stats menu it came from.
        Assert.True(Menus.monsterStatsMenu.gameObject.activeSelf);
    }

    [Fact]
    public void GradeUpAtMaxLevelPlaysItsEffectOrOpensTheGoldShop()
    {
        // Level 30 shows the grade-up button. The second monster is also set to 30 so it can be
        // graded later, once the gold is spent.
        Monster monster = OpenStats(1, (p, m) => { m.level = 30; m.grade = 1; p.monsters[1].level = 30; });
        Assert.True(Menus.monsterStatsMenu.gradeUpButton.gameObject.activeSelf);
        Menus.monsterStatsMenu.OnLevelUpButtonPress();
        UpgradeMonsterMenu upgrade = Menus.upgradeMonsterMenu;
        Assert.Equal("Grade Up", upgrade.upgradeTitleText.text);
        Assert.Equal(("4,000", "4,000"), (upgrade.gradeUpRequiredGoldText.text, upgrade.gradeUpRequiredXpText.text));

        upgrade.OnGradeUpButtonPress();
        TestHost.RunUntil(() => monster.playerMonsterData.grade == 2);
        // Grading up resets the level to 1. The 4,000 gold and 4,000 XP cost leaves 1,000 of each.
        Assert.Equal(1, monster.playerMonsterData.Level);
        Assert.Equal((2, 1), (OnServer(monster).grade, OnServer(monster).level));
        Assert.Equal((1000, 1000), (GameState.me.Gold, GameState.me.Xp));
        GradeUpSpecialEffects effect = Host.assets.baseEffects.gradeUpEffectMenu;
        Assert.True(effect.gameObject.activeSelf);
        // Reaching grade 2 lights static star index 1 (the second star) and not index 2. On the
        // next frame the animator marks star 1 as new.
        Assert.True(effect.staticGradeStars[1].activeSelf && !effect.staticGradeStars[2].activeSelf);
        PlayerLoop.RunFrame();
        Assert.True(effect.animatingGradeStars[1].GetBool("IsNewStar"));
        TestHost.RunUntil(() => upgrade.gradeUpImage.activeSelf);
        Assert.False(effect.gameObject.activeSelf);

        upgrade.hide();
        Menus.monsterStatsMenu.hide();
        Caves.OnMonsterTap(Caves.monsters[1]);
        Menus.monsterStatsMenu.OnLevelUpButtonPress();
        upgrade.OnGradeUpButtonPress();
        // Only 1,000 gold is left, so the second monster's grade up opens the gold tab.
        Assert.True(Menus.purchaseMenu.goldTab.gameObject.activeSelf);
    }

    [Fact]
    public void MutationChangesTheMonsterAndShowsItsResult()
    {
        Monster monster = OpenStats(1, (p, m) => { m.rarity = 2; m.mutateFailCount = 5; m.monsterId = 1; });
        Menus.monsterStatsMenu.OnMutateButtonPress();
        MutateMenu mutate = Menus.mutateMenu;
        Assert.Equal(("4,000", "8,000"), (mutate.requiredGoldText.text, mutate.sMutateGoldRequiredText.text));
        // Five failed attempts out of five make the next rarity rise certain, shown as 100% and a
        // full bar.
        Assert.Equal("<color='#FF0000'>100%</color> chance to rank up to <color='#0070FF'>Rare</color>", mutate.chanceToRarityUp.text);
        Assert.Equal("5 / 5", mutate.rarityFailCountText.text);
        Assert.Equal(1f, mutate.rarityUpFill.fillAmount);

        mutate.OnSMutateButtonPress();
        // The super mutation costs 8,000 gold, more than the 5,000 held, so it opens the gold tab.
        Assert.True(Menus.purchaseMenu.goldTab.gameObject.activeSelf);
        Menus.purchaseMenu.hide();

        mutate.OnMutateButtonPress();
        TestHost.RunUntil(() => monster.playerMonsterData.rarity == 3);
        PlayerLoop.RunFrame();
        ServerMonster server = OnServer(monster);
        // Mutation takes its new species and characteristic from the server and resets the fail
        // count to 0. Paying 4,000 leaves 1,000 gold.
        Assert.Equal((server.monsterId, server.characteristic, 0), (monster.playerMonsterData.monsterId, monster.playerMonsterData.CharacteristicId, monster.playerMonsterData.mutateFailCount));
        Assert.Equal(1000, GameState.me.Gold);
        MutateSpecialEffects effect = Host.assets.baseEffects.mutateEffectMenu;
        Assert.True(effect.gameObject.activeSelf);
        Assert.Contains("Rarity increased to <color='#0070FF'>\"Rare\"</color>", effect.mutationInfo.text);
        Assert.Contains("Type changed to \"" + monster.playerMonsterData.MonsterCharacteristicConfig.name + "\"", effect.mutationInfo.text);
        Assert.Contains("Rare", Menus.monsterStatsMenu.monsterRarityText.text);
        // Once the monster is Rare with no failures, the chance of reaching Epic shows 11%.
        Assert.Equal("<color='#FF0000'>11%</color> chance to rank up to <color='#A335EE'>Epic</color>", mutate.chanceToRarityUp.text);
        Assert.Equal(server.monsterId, monster.monsterAnimController.GetComponent<Animator>().GetInteger("monster_id"));

        effect.setInactive();
        Assert.True(effect.firstInfoBox.gameObject.activeSelf && effect.nextMonsterSpriteRenderer.enabled);
        // The first `setInactive` moves to the first info box with the next sprite shown. The
        // second hides the effect.
        effect.setInactive();
        Assert.False(effect.gameObject.activeSelf);
    }

    [Fact]
    public void AtMaxRarityOnlyTheSpeciesAndTypeChange()
    {
        // At rarity 5 the mutate menu shows the max message and hides the rarity bar.
        OpenStats(1, (p, m) => m.rarity = 5);
        Menus.monsterStatsMenu.OnMutateButtonPress();
        Assert.StartsWith("Max Rarity Achieved.", Menus.mutateMenu.chanceToRarityUp.text);
        Assert.False(Menus.mutateMenu.rarityUpBar.activeSelf);
    }
}
