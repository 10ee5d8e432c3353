/*
 * Drives whole PvP combats against a simulated server and checks skill effects on monsters built
 * outside any combat. Each test starts from the state that the constructor's `TestHost.Fresh` call
 * resets. Most tests follow the same path: `FindMatch` edits the server's opponent and player and
 * opens the PvP menu, the start button loads the Combat scene, and `RunUntilCombat` and
 * `RunUntilEnd` advance the player loop until fighting starts or a result shows. The last test
 * calls the effect handler classes directly and steps combat time by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>PvP and combat: finding a match, starting, fighting, ending, panning and zooming; and the skill effects' rules.</summary>
public class CombatTests
{
    public CombatTests() { TestHost.Fresh(); }

    static BaseMenuManager Menus { get { return Host.assets.baseMenuManager; } }
    static CombatWorld World { get { return Host.assets.combatProperties.combatWorld; } }
    static CombatMenuManager CombatMenus { get { return Host.assets.combatMenuManager; } }

    /// <summary>Base with the PvP menu open against Grumblerock (two caves), every monster at the given levels.</summary>
    static ServerPlayer FindMatch(int myLevel, int theirLevel, Action<ServerPlayer> setUp = null)
    {
        // Dropping the second server opponent leaves one candidate at index 0, so the match always
        // lands on that opponent and the level edit below reaches every monster it fields.
        TestHost.serverState.opponents.RemoveAt(1);
        foreach (ServerMonster m in TestHost.serverState.opponents[0].monsters) m.level = theirLevel;
        ServerPlayer me = TestHost.StartPlayer("Kit", 2, p =>
        {
            // With hourly income at zero, gold and XP change only through combat, so the tests can
            // assert exact totals such as 4,000 before a win and 8,000 after.
            p.goldPerHour = p.xpPerHour = 0;
            foreach (ServerMonster m in p.monsters) m.level = myLevel;
            setUp?.Invoke(p);
        });
        TestHost.ClosePrompt();
        Menus.overlayMenu.onFindMatchButtonPress();
        TestHost.RunUntil(() => Menus.pvpMenu.gameObject.activeSelf);
        return me;
    }

    static void RunUntilCombat()
    {
        // The Combat scene can be active before its `CombatWorld` exists, so `World` must be
        // non-null before its status is read.
        TestHost.RunUntil(() => SceneManager.activeSceneName == "Combat" && World != null && World.currentCombatStatus == CombatStatus.StartCombat);
    }

    static void RunUntilEnd()
    {
        // Waits for a win menu, a lose menu or a message dialogue. A rejected result shows a
        // dialogue rather than either menu, so all three end the wait. The limit of 6000 gives a
        // full combat room to run out.
        TestHost.RunUntil(() => CombatMenus.winCombatMenu.gameObject.activeSelf || CombatMenus.loseCombatMenu.gameObject.activeSelf || MessageDialogue.isActive, 6000);
    }

    [Fact]
    public void FindingAMatchShowsBothSidesAndReusesThePanels()
    {
        FindMatch(1, 1);
        PvpMenu pvp = Menus.pvpMenu;
        Assert.Equal("Grumblerock", GameState.pvpTarget.playerName);
        Assert.Equal(2, GameState.pvpTarget.playerCaves.Count);
        List<NextWaveMonsterImageHolder> panels = TestHost.Field<List<NextWaveMonsterImageHolder>>(pvp, "pvpPanels");
        Assert.Equal(2, panels.Count(p => p.gameObject.activeSelf));
        PlayerMonsterData first = GameState.pvpTarget.playerMonsters[GameState.pvpTarget.playerCaves[0].slotMonsterIds[0]];
        Assert.Same(first.MonsterConfig.Portrait, panels[0].monsterImages[0].sprite);
        Assert.Same(GameState.LoadSprite(first.RarityConfig.frameUrl), panels[0].rarityImages[0].sprite);
        Assert.Equal(2, TestHost.Field<List<NextWaveMonsterImageHolder>>(pvp, "playerPanels").Count(p => p.gameObject.activeSelf));
        Assert.Equal(("Kit", "Grumblerock"), (pvp.playerProfileNameText.text, pvp.pvpTargetProfileNameText.text));
        Assert.Equal(GameUtil.FormatInteger(GameState.pvpTarget.Power), pvp.pvpTargetCombatPowerText.text);
        // The pillage amounts shown here are the same figures the win menu later reports and adds
        // to the player's resources.
        Assert.Equal(("4,000", "3,000"), (pvp.pillagableCoinResourceText.text, pvp.pillagableExpResourceText.text));

        pvp.onFindMatchButtonPress();
        TestHost.RunUntil(() => !MessageDialogue.isActive);
        // Searching again must keep the same panel list object, not build new panels for the new
        // target.
        Assert.Equal(panels, TestHost.Field<List<NextWaveMonsterImageHolder>>(pvp, "pvpPanels"));
    }

    [Fact]
    public void StartingAsksAboutTheShieldOrPaysWithAnEnergyAd()
    {
        long now = TestHost.serverState.Now;
        // The shield still runs for 600 seconds past the server's clock, which makes the start
        // button ask before it drops the shield.
        FindMatch(1, 1, p => p.shieldEndTime = (int)now + 600);
        Menus.pvpMenu.onStartCombatButtonPress();
        Assert.StartsWith("Your shield is still active.", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnConfirmButtonPress();
        TestHost.RunUntil(() => Host.assets.baseEffects.loadingMenu.gameObject.activeSelf);
        RunUntilCombat();
        ServerPlayer kit = TestHost.serverState.FindPlayer("Kit");
        // Confirming the prompt clears the shield (end time 0) and takes this combat's energy,
        // leaving 15.
        Assert.Equal((15, 0), (kit.energy, kit.shieldEndTime));
        Assert.Equal(kit.currentCombatKey, GameState.combatKey);

        kit.energy = 2;
        // The restart makes the client reload the server player, so it sees the lowered energy of
        // 2 and cannot pay for a combat.
        TestHost.Restart();
        TestHost.StartGame();
        TestHost.RunUntilBase();
        TestHost.ClosePrompt();
        Menus.overlayMenu.onFindMatchButtonPress();
        TestHost.RunUntil(() => Menus.pvpMenu.gameObject.activeSelf);
        Menus.pvpMenu.onStartCombatButtonPress();
        EnergyPurchaseTab energyTab = Menus.purchaseMenu.energyTab;
        Assert.True(energyTab.gameObject.activeSelf);
        Assert.Equal("Watch Ads (5/5)", energyTab.energyVideoText.text);
        energyTab.OnEnergyVideoButtonClicked();
        RunUntilCombat();
        // The ad pays for the combat in place of energy: energy stays at 2 and one of the five ad
        // views is used, leaving 4.
        Assert.Equal((2, 4), (kit.energy, kit.remainingEnergyVideoCount));
    }

    [Fact]
    public void ACombatSendsCavesInWavesUntilOneSideIsGoneThenPaysTheWinner()
    {
        // The first wave: Mudmole's fast skill hits with a particle, Sparkler's throws a sprite.
        FindMatch(60, 1, p => { p.monsters[0].monsterId = 1; p.monsters[1].monsterId = 3; p.monsters[2].monsterId = 1; });
        Menus.pvpMenu.onStartCombatButtonPress();
        TestHost.RunUntil(() => SceneManager.activeSceneName == "Combat" && Host.assets.combatEffects.startCombatEffectUi != null);
        // The start effect becomes active only after the scene has run two frames, while the
        // status is still `PreStartCombat`.
        PlayerLoop.RunFrames(2);
        Assert.True(Host.assets.combatEffects.startCombatEffectUi.gameObject.activeSelf);
        Assert.Equal(CombatStatus.PreStartCombat, World.currentCombatStatus);
        RunUntilCombat();
        PlayerLoop.RunFrame();
        // Each side fields one cave of three monsters per wave. With two caves each, " 1" means
        // one cave is still waiting to be sent.
        Assert.Equal((3, 3), (World.myMonstersInCombat.Count, World.enemyMonstersInCombat.Count));
        ShowNextWaveMenu waves = CombatMenus.showNextWaveMenu;
        Assert.Equal((" 1", " 1"), (waves.playerRemainingMonsterCaveText.text, waves.enemyRemainingMonsterCaveText.text));
        float mine = World.myMonstersInCombat.Values.First().transform.position.x;
        PlayerLoop.RunSeconds(1);
        Assert.True(World.myMonstersInCombat.Values.First().transform.position.x > mine);
        // One second into the wave, the spawn timer bar has refilled only a little, to between
        // 0.05 and 0.2 of its width.
        Assert.InRange(waves.playerRemainingSpawnTimeBar.transform.localScale.x, 0.05f, 0.2f);

        // This waits until the enemy has lost a combatant, either from the three now fighting or
        // from its six monsters in all.
        TestHost.RunUntil(() => World.enemyMonstersInCombat.Count < 3 || World.enemyMonsters.Count < 6, 1500);
        Assert.True(CombatMenus.combatSceneOverlayMenu.enemyMonsterHpImage.fillAmount < 1);
        TestHost.RunUntil(() => waves.enemyRemainingMonsterCaveText.text == " 0", 1500);
        RunUntilEnd();
        Assert.Equal(CombatStatus.WinCombat, World.currentCombatStatus);
        // The timer shows the seconds left out of 99, rounded down. For example, a combat time of
        // 41.7 shows "58".
        Assert.Equal((99 - Mathf.FloorToInt(Host.assets.combatTime.Value)).ToString(), CombatMenus.combatSceneOverlayMenu.timerText.text);
        Dictionary<SkillVisual, List<CombatSkillVisual>> visuals = SceneVisuals();
        Assert.Contains(visuals, v => v.Key.visualType == VisualType.Particle && v.Value.Count > 0);
        Assert.Contains(visuals, v => v.Key.visualType == VisualType.Sprite && v.Value.Count > 0);

        WinCombatMenu win = CombatMenus.winCombatMenu;
        Assert.Equal(("4,000", "3,000"), (win.goldText.text, win.expOrbText.text));
        Assert.Equal(3, win.stars.Count(s => s.activeSelf));
        // Both resources start at 4,000. The win adds the pillage of 4,000 gold and 3,000 XP,
        // giving 8,000 and 7,000.
        Assert.Equal((8000, 7000), (GameState.me.Gold, GameState.me.Xp));
        win.hide();
        TestHost.RunUntilBase();
        Assert.Equal("8,000", Menus.resourceMenu.goldResourceBar.resourceText.text);
    }

    static Dictionary<SkillVisual, List<CombatSkillVisual>> SceneVisuals()
    {
        // Skill visuals are pooled per `SkillVisual` by the manager inside the current combat
        // scene. A non-empty list means that kind of visual was spawned.
        CombatSkillVisualManager manager = Host.assets.combatProperties.currentScene.GetComponentInChildren<CombatSkillVisualManager>();
        return manager.combatSkillVisuals;
    }

    [Fact]
    public void ALostCombatShowsTheLoseMenuAndAWrongKeyEndsItWithoutAResult()
    {
        // Level 1 against level 200 forces a loss, which leaves gold and XP at their starting
        // 4,000.
        FindMatch(1, 200);
        Menus.pvpMenu.onStartCombatButtonPress();
        RunUntilCombat();
        RunUntilEnd();
        Assert.Equal(CombatStatus.LoseCombat, World.currentCombatStatus);
        Assert.True(CombatMenus.loseCombatMenu.gameObject.activeSelf);
        Assert.Equal((4000, 4000), (GameState.me.Gold, GameState.me.Xp));
        CombatMenus.loseCombatMenu.hide();
        TestHost.RunUntilBase();

        TestHost.RunUntil(() => !MessageDialogue.isActive);
        Menus.overlayMenu.onFindMatchButtonPress();
        TestHost.RunUntil(() => Menus.pvpMenu.gameObject.activeSelf);
        Menus.pvpMenu.onStartCombatButtonPress();
        RunUntilCombat();
        // Changing the client's key after combat has started makes the server reject the result.
        // The dialogue replaces both result menus, and closing it returns to the base.
        GameState.combatKey = "not the key";
        RunUntilEnd();
        Assert.Equal("Combat has ended, unable to process result.", TestHost.Dialog.messageText.text);
        TestHost.Dialog.OnCloseButtonPress();
        TestHost.RunUntilBase();
    }

    [Fact]
    public void AtNinetyNineSecondsTheHigherHpShareWins()
    {
        FindMatch(1, 1);
        Menus.pvpMenu.onStartCombatButtonPress();
        RunUntilCombat();
        // Setting the clock just under 99 makes the time limit arrive within a few frames, so the
        // equal-level sides are judged by their remaining HP share. A timed-out win earns one
        // star, against three for the knockout earlier.
        Host.assets.combatTime.SetValue(98.99f);
        RunUntilEnd();
        Assert.Equal(CombatStatus.WinCombat, World.currentCombatStatus);
        Assert.Equal(1, CombatMenus.winCombatMenu.stars.Count(s => s.activeSelf));
    }

    [Fact]
    public void OneFingerPansTwoFingersZoomAndADoubleTapTogglesZoom()
    {
        FindMatch(1, 1);
        Menus.pvpMenu.onStartCombatButtonPress();
        RunUntilCombat();
        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        void Touches(params Touch[] touches) { Input.SetTouches(touches); PlayerLoop.RunFrame(); }
        Touch At(int finger, Vector2 p, TouchPhase phase, Vector2 delta = default) { return new Touch { fingerId = finger, position = p, phase = phase, deltaPosition = delta }; }

        Touches(At(0, center, TouchPhase.Began));
        Touches(At(0, center + new Vector2(200, 0), TouchPhase.Moved));
        // A one-finger pan moves the world by the pixel drag times 10/Screen.height. For example,
        // on a 1000-pixel-high screen a 200-pixel drag moves it 2 units.
        Assert.Equal(200 * 10f / Screen.height, World.transform.position.x, 2);
        Touches(At(0, center + new Vector2(3000, 0), TouchPhase.Moved));
        // A 3000-pixel drag stops at the pan limit 9 − 5·width/height. On a 1920×1080 screen that
        // is 9 − 8.89 = 0.11.
        Assert.Equal(9 - 5f * Screen.width / Screen.height, World.transform.position.x, 2);
        Touches(At(0, center, TouchPhase.Ended));

        Touches(At(0, center - new Vector2(50, 0), TouchPhase.Began), At(1, center + new Vector2(50, 0), TouchPhase.Began));
        Touches(At(0, center - new Vector2(60, 0), TouchPhase.Moved, new Vector2(-10, 0)), At(1, center + new Vector2(60, 0), TouchPhase.Moved, new Vector2(10, 0)));
        // Spreading the two touches from 100 to 120 pixels apart already sets the scale to 3.5.
        // Pinching back by the same amount returns it to 1.
        Assert.Equal(3.5f, World.transform.localScale.x);
        Touches(At(0, center - new Vector2(50, 0), TouchPhase.Moved, new Vector2(10, 0)), At(1, center + new Vector2(50, 0), TouchPhase.Moved, new Vector2(-10, 0)));
        Assert.Equal(1f, World.transform.localScale.x);
        Touches(At(0, center, TouchPhase.Ended), At(1, center, TouchPhase.Ended));

        // Taps half a second apart are no double tap; two within 0.35 s are.
        PlayerLoop.RunFrames(15);
        Touches(At(0, center, TouchPhase.Began));
        Touches(At(0, center, TouchPhase.Ended));
        PlayerLoop.RunFrames(15);
        Touches(At(0, center, TouchPhase.Began));
        Touches(At(0, center, TouchPhase.Ended));
        // The two taps 15 frames apart leave the scale at 1. The next tap, right after the second,
        // falls within the double-tap window and zooms back to 3.5 over the next 60 frames.
        Assert.Equal(1f, World.transform.localScale.x, 2);
        Touches(At(0, center, TouchPhase.Began));
        Touches(At(0, center, TouchPhase.Ended));
        PlayerLoop.RunFrames(60);
        Assert.Equal(3.5f, World.transform.localScale.x, 2);
    }

    [Fact]
    public void EachTeamsSkillsHitTheOtherTeamAndHelpTheirOwn()
    {
        FindMatch(1, 30);
        Menus.pvpMenu.onStartCombatButtonPress();
        RunUntilCombat();
        PlayerLoop.RunFrame();
        // `SelectSkillTargets` is private, so it is called through reflection. It returns the
        // chosen targets grouped by `TargetType`.
        System.Reflection.MethodInfo select = typeof(MonsterCombat).GetMethod("SelectSkillTargets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        foreach (Monster caster in new[] { World.myMonstersInCombat.Values.First(), World.enemyMonstersInCombat.Values.First() })
        {
            int team = caster.monsterCombat.teamId;
            // The checks run once from each side. Config 5 must pick three opponents and config 6
            // two teammates, whichever team casts.
            var fireRain = (Dictionary<TargetType, List<MonsterCombat>>)select.Invoke(caster.monsterCombat, new object[] { SkillCollection.skillConfigs[5] });
            var bloom = (Dictionary<TargetType, List<MonsterCombat>>)select.Invoke(caster.monsterCombat, new object[] { SkillCollection.skillConfigs[6] });
            Assert.Equal(3, fireRain[TargetType.Enemy].Count);
            Assert.All(fireRain[TargetType.Enemy], t => Assert.NotEqual(team, t.teamId));
            Assert.Equal(2, bloom[TargetType.Ally].Count);
            Assert.All(bloom[TargetType.Ally], t => Assert.Equal(team, t.teamId));
        }

        // One enemy in range and more elsewhere: the skill still takes three, that one first. Both
        // sides are kept alive until the opponent's second wave has come.
        TestHost.RunUntil(() =>
        {
            // Every monster's HP is reset to 1,000,000 on each polled frame, so no one dies before
            // both of the opponent's waves are on the field together (four or more enemies).
            foreach (Monster m in World.myMonstersInCombat.Values.Concat(World.enemyMonstersInCombat.Values)) m.monsterCombat.attributes[AttributeType.CurrentHp].value = 1000000;
            return World.enemyMonstersInCombat.Count >= 4 && World.myMonstersInCombat.Count > 0;
        });
        MonsterCombat me = World.myMonstersInCombat.Values.First().monsterCombat;
        MonsterCombat near = World.enemyMonstersInCombat.Values.First().monsterCombat;
        List<MonsterCombat> inRange = TestHost.Field<List<MonsterCombat>>(TestHost.Field<MonsterAttackCollider>(me, "monsterAttackCollider"), "enemiesInRange");
        // The attack collider's list is replaced with a single enemy. The skill must still fill
        // its three targets from the rest of the field, with the in-range one placed first.
        inRange.Clear();
        inRange.Add(near);
        var targets = (Dictionary<TargetType, List<MonsterCombat>>)select.Invoke(me, new object[] { SkillCollection.skillConfigs[5] });
        Assert.Equal(3, targets[TargetType.Enemy].Count);
        Assert.Same(near, targets[TargetType.Enemy][0]);
    }

    [Fact]
    public void ACasterStunnedBeforeItsSkillLandsDropsWhatTheSkillQueued()
    {
        FindMatch(1, 1);
        Menus.pvpMenu.onStartCombatButtonPress();
        RunUntilCombat();
        PlayerLoop.RunFrame();
        MonsterCombat caster = World.myMonstersInCombat.Values.First().monsterCombat;
        MonsterCombat enemy = World.enemyMonstersInCombat.Values.First().monsterCombat;
        // Entering range starts the caster's skill, and the skill queues its effects on targets
        // before they land.
        caster.OnEnemyInRange();
        Assert.True(caster.isPerformingSkill);
        var handlers = TestHost.Field<Dictionary<SkillEffectType, CombatSkillEffect>>(caster, "combatSkillEffectHandlers");
        // The caster's own stun handler stuns the caster, with the enemy as the source. `Apply`
        // takes the source first and acts on the handler's owner.
        handlers[SkillEffectType.Stun].Apply(enemy, Effect("\"effect_type\": \"stun\", \"target_type\": \"enemy\", \"target_count\": 1"));

        // Once stunned, finishing the skill must leave no monster holding a non-empty queue of
        // effects from this caster.
        caster.PerformingSkill();
        foreach (Monster m in World.myMonstersInCombat.Values.Concat(World.enemyMonstersInCombat.Values))
        {
            var queued = TestHost.Field<Dictionary<MonsterCombat, List<SkillEffect>>>(m.monsterCombat, "receivedSkillEffects");
            Assert.False(queued.ContainsKey(caster) && queued[caster].Count > 0);
        }
    }

    static MonsterCombat Combatant(int monsterId, int team)
    {
        // A full monster is built from the cave manager's prefab outside any combat scene. Its
        // data id comes from the team, so the two sides get different ids.
        Monster monster = UnityEngine.Object.Instantiate(Host.assets.caveManager.monsterPrefab);
        var data = new PlayerMonsterData(JSONNode.Parse("{\"id\": " + (10 + team) + ", \"monster_id\": " + monsterId + ", \"rarity\": 1, \"grade\": 1, \"level\": 1, \"characteristic\": 1}"));
        monster.InitForCombat(data, team);
        return monster.monsterCombat;
    }

    static SkillEffect Effect(string json)
    {
        // Each test writes only an effect's own fields. The empty `skill_visuals` list completes
        // the JSON that `SkillEffect` parses.
        return new SkillEffect(JSONNode.Parse("{" + json + ", \"skill_visuals\": []}"));
    }

    [Fact]
    public void SkillEffectsFollowTypeEffectivenessCapsDurationsAndRemoval()
    {
        string data = System.IO.Path.Combine(AppContext.BaseDirectory, "data");
        // `Combatant` builds `PlayerMonsterData`, which reads monster and characteristic configs.
        // Those collections are loaded here from the data folder beside the test binaries.
        MonsterCollection.LoadData((JSONArray)JSONNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(data, "monsters.json"))));
        MonsterCharacteristicCollection.LoadData((JSONArray)JSONNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(data, "monster_characteristics.json"))));
        MonsterCombat air = Combatant(5, 0), melee = Combatant(1, 1), ranged = Combatant(3, 1);
        air.attributes[AttributeType.Attack].value = 100;
        foreach (MonsterCombat target in new[] { melee, ranged })
        {
            target.attributes[AttributeType.Defense].value = 50;
            target.attributes[AttributeType.CurrentHp].value = target.attributes[AttributeType.Stamina].value = 1000;
        }
        SkillEffect hit = Effect("\"effect_type\": \"dmg\", \"amount\": 1, \"amount_of_attribute\": \"attack\", \"owner_of_attribute\": \"self\", \"target_type\": \"enemy\", \"target_count\": 1");

        new CombatSkillEffectDamage(melee).Apply(air, hit);
        new CombatSkillEffectDamage(ranged).Apply(air, hit);
        // The same 100-attack hit against the same 50 defense takes 87 HP from the melee monster
        // but 48 from the ranged one. The gap comes from how the air attacker matches each type.
        Assert.Equal(1000 - 87, melee.attributes[AttributeType.CurrentHp].value);
        Assert.Equal(1000 - 48, ranged.attributes[AttributeType.CurrentHp].value);

        new CombatSkillEffectHeal(melee).Apply(air, Effect("\"effect_type\": \"heal\", \"amount\": 0.5, \"amount_of_attribute\": \"stamina\", \"owner_of_attribute\": \"target\", \"target_type\": \"ally\", \"target_count\": 1"));
        // Half of the target's 1000 stamina (500) would lift 913 HP to 1413. Healing stops at
        // 1000.
        Assert.Equal(1000, melee.attributes[AttributeType.CurrentHp].value);
        Assert.Equal(Color.green, melee.healedTween.currentSpriteRenderer.color);

        SkillEffect warCry = Effect("\"effect_type\": \"buff\", \"amount\": 0.2, \"amount_of_attribute\": \"attack\", \"owner_of_attribute\": \"self\", \"buff_attribute\": \"attack\", \"target_type\": \"self\", \"target_count\": 1");
        var buff = new CombatSkillEffectBuff(air);
        buff.UpdateCombatTime(10);
        buff.Apply(air, warCry);
        // The buff adds 0.2 of the caster's own attack: 100 + 20 = 120.
        Assert.Equal(120, air.attributes[AttributeType.Attack].value);
        buff.UpdateCombatTime(15.9f);
        Assert.Equal(120, air.attributes[AttributeType.Attack].value);
        buff.UpdateCombatTime(16.1f);
        // Applied at time 10, the buff still holds at 15.9 and is gone at 16.1, so it lasts about
        // six seconds before the attack drops back to 100.
        Assert.Equal(100, air.attributes[AttributeType.Attack].value);
        buff.Apply(air, warCry);
        new CombatSkillEffectRemoveBuff(air).Apply(melee, Effect("\"effect_type\": \"remove_buff\", \"target_type\": \"enemy\", \"target_count\": 1"));
        // Removing buffs undoes the reapplied +20 at once and clears the tracked end times,
        // without waiting for expiry.
        Assert.Equal(100, air.attributes[AttributeType.Attack].value);
        Assert.Empty(air.buffEndTimes);

        var stun = new CombatSkillEffectStun(melee);
        stun.UpdateCombatTime(10);
        melee.isPerformingSkill = true;
        stun.Apply(air, Effect("\"effect_type\": \"stun\", \"target_type\": \"enemy\", \"target_count\": 1"));
        Assert.True(stun.IsStun);
        stun.UpdateCombatTime(12.9f);
        Assert.True(stun.IsStun && melee.isPerformingSkill);
        stun.UpdateCombatTime(13.1f);
        // The stun from time 10 still holds at 12.9 and is over by 13.1. While it lasts the
        // target's `isPerformingSkill` is kept, and it is cleared when the stun ends.
        Assert.False(stun.IsStun || melee.isPerformingSkill);

        // The air sprite drops as far as its collider in the combat scale, so Center stays on it.
        Assert.Equal(0.8f * air.transform.lossyScale.y, air.monster.Center.y - air.monster.currentSpriteRenderer.transform.position.y, 3);

        // A hit while the damage flash runs starts no second flash.
        PlayerLoop.RunFrames(20);
        new CombatSkillEffectDamage(ranged).Apply(air, hit);
        PlayerLoop.RunFrames(20);
        // The color stays white in every one of these 20 frames, so the second hit did not restart
        // the flash.
        for (int i = 0; i < 20; i++)
        {
            PlayerLoop.RunFrame();
            Assert.Equal(Color.white, ranged.damagedTween.currentSpriteRenderer.color);
        }
    }
}
