/*
 * Checks the game's data classes and rule helpers directly, without scenes: skill and monster
 * configs parsed from SimpleJSON, stat and cost formulas, rarity colors, player data loading with
 * its per-second timers, attribute modifiers, and NetworkManager.DeserializeJson's handling of
 * server replies. Each test resets static state through TestHost.Fresh. Some tests then set
 * statics such as GameState.serverTime or Constants.ENERGY_RECOVER_SECONDS themselves before
 * calling the code under test.
 */
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The game's rules, through its own classes.</summary>
public class RulesTests
{
    public RulesTests() { TestHost.Fresh(); }

    /// <summary>
    /// Wraps the given effect objects into a full skill JSON with id 7 and the name Bite, so each
    /// test writes only its skill_effects entries.
    /// </summary>
    static SkillConfig Skill(string effects)
    {
        return new SkillConfig(JSONNode.Parse("{\"id\": 7, \"name\": \"Bite\", \"description\": \"d\", \"skill_effects\": [" + effects + "]}"));
    }

    [Fact]
    public void SkillEffectsParseTypesTargetsOwnersAndDurations()
    {
        SkillConfig skill = Skill(
            "{\"effect_type\": \"dmg\", \"amount\": 1.5, \"amount_of_attribute\": \"attack\", \"owner_of_attribute\": \"self\", \"target_type\": \"enemy\", \"target_count\": 2," +
            " \"skill_visuals\": [{\"attach_on\": \"self\", \"visual_type\": \"sprite\", \"prefab_url\": \"Skills/Slash\"}]}," +
            "{\"effect_type\": \"buff\", \"amount\": 0.2, \"amount_of_attribute\": \"defense\", \"buff_attribute\": \"attack\", \"target_type\": \"self\", \"target_count\": 1, \"skill_visuals\": []}," +
            "{\"effect_type\": \"buff\", \"amount\": 0.2, \"buff_attribute\": \"move_speed\", \"target_type\": \"ally\", \"target_count\": 3, \"skill_visuals\": []}," +
            "{\"effect_type\": \"stun\", \"target_type\": \"enemy\", \"target_count\": 1, \"skill_visuals\": [{\"attach_on\": \"target\", \"visual_type\": \"particle\", \"prefab_url\": \"Skills/Stars\"}]}," +
            "{\"effect_type\": \"heal\", \"amount_of_attribute\": \"stamina\", \"target_type\": \"ally\", \"target_count\": 1, \"skill_visuals\": []}");

        Assert.Equal("Bite", skill.name);
        Assert.Equal(new[] { SkillEffectType.Dmg, SkillEffectType.Buff, SkillEffectType.Buff, SkillEffectType.Stun, SkillEffectType.Heal },
            skill.skillEffects.Select(e => e.effectType));
        Assert.Equal(new[] { TargetType.Enemy, TargetType.Self, TargetType.Ally, TargetType.Enemy, TargetType.Ally },
            skill.skillEffects.Select(e => e.targetType));
        // The JSON gives no durations, yet parsing sets them: the self buff gets 6, the ally buff
        // and the stun get 3, and damage and heal get 0.
        Assert.Equal(new[] { 0, 6, 3, 3, 0 }, skill.skillEffects.Select(e => e.effectDuration));
        Assert.Equal(AttributeType.Attack, skill.skillEffects[1].buffAttribute);
        // A missing buff_attribute or amount_of_attribute is read as AttributeType.None.
        Assert.Equal(AttributeType.None, skill.skillEffects[0].buffAttribute);
        Assert.Equal(AttributeType.None, skill.skillEffects[2].amountOfAttribute);

        SkillVisual onCaster = skill.skillEffects[0].skillVisuals[0];
        Assert.Equal((TargetType.Self, VisualType.Sprite, "Skills/Slash"), (onCaster.attachOn, onCaster.visualType, onCaster.prefabUrl));
        SkillVisual onTarget = skill.skillEffects[3].skillVisuals[0];
        // attach_on "target" maps to TargetType.Target.
        Assert.Equal((TargetType.Target, VisualType.Particle), (onTarget.attachOn, onTarget.visualType));
    }

    [Fact]
    public void SkillEffectOwnerIsTheCasterOnlyForSelf()
    {
        // The third effect has an unknown type and an unknown target. Parsing logs both instead of
        // throwing, which the last two asserts check.
        SkillConfig skill = Skill(
            "{\"effect_type\": \"dmg\", \"owner_of_attribute\": \"self\", \"target_type\": \"enemy\", \"skill_visuals\": []}," +
            "{\"effect_type\": \"dmg\", \"target_type\": \"enemy\", \"skill_visuals\": []}," +
            "{\"effect_type\": \"warp\", \"target_type\": \"nowhere\", \"skill_visuals\": []}");
        var caster = new GameObject("caster").AddComponent<MonsterCombat>();
        var target = new GameObject("target").AddComponent<MonsterCombat>();

        // Only owner_of_attribute "self" makes the caster own the attribute; without that field
        // the target owns it.
        Assert.Same(caster, skill.skillEffects[0].OwnerOfAttribute(caster, target));
        Assert.Same(target, skill.skillEffects[1].OwnerOfAttribute(caster, target));
        Assert.Contains(Debug.messages, m => m.Contains("Invalid skill effect type: warp"));
        Assert.Contains(Debug.messages, m => m.Contains("Invalid target type: nowhere"));
    }

    [Fact]
    public void MonsterConfigReadsTypeSkillsAndDefaults()
    {
        // Skill 1 is named Fast and skill 2 Charge, while the config below sets fast_skill_id 2
        // and charge_skill_id 1, so the names show which id each slot reads.
        SkillCollection.LoadData((JSONArray)JSONNode.Parse(
            "[{\"id\": 1, \"name\": \"Fast\", \"skill_effects\": []}, {\"id\": 2, \"name\": \"Charge\", \"skill_effects\": []}]"));
        var bare = new MonsterConfig(JSONNode.Parse("{\"id\": 4, \"name\": \"Mole\", \"type\": \"air_range\", \"fast_skill_id\": 2, \"charge_skill_id\": 1, \"story\": null}"));

        Assert.Equal(MonsterType.AIR_RANGE, bare.monsterType);
        // Missing collider fields default to offset zero and size one, and to attack collider
        // position 0 and scale 1.
        Assert.Equal((Vector2.zero, Vector2.one), (bare.colOffset, bare.colSize));
        Assert.Equal((0f, 1f), (bare.attackColXPos, bare.attackColXScale));
        // A null story falls back to the fixed text, and a missing portrait reads as null.
        Assert.Equal("Making In Progress", bare.storyDescription);
        Assert.Null(bare.portraitSprite);
        // Skill(0) returns the fast skill (id 2, Charge) and Skill(1) the charge skill (id 1,
        // Fast). Index 2 gives null.
        Assert.Equal("Charge", bare.Skill(0).name);
        Assert.Equal("Fast", bare.Skill(1).name);
        Assert.Null(bare.Skill(2));

        // Each collider axis is read on its own: col_x_size 0.6 keeps the y size at 1, and
        // col_y_offset 0.3 keeps the x offset at 0.
        var full = new MonsterConfig(JSONNode.Parse("{\"type\": \"land_melee\", \"col_x_size\": 0.6, \"col_y_offset\": 0.3, \"attack_col_x_pos\": 0.8, \"story\": \"Dug up.\", \"display_portrait_sprite\": \"Portraits/mole\"}"));
        Assert.Equal(MonsterType.LAND_MELEE, full.monsterType);
        Assert.Equal(new Vector2(0.6f, 1), full.colSize);
        Assert.Equal(new Vector2(0, 0.3f), full.colOffset);
        Assert.Equal(0.8f, full.attackColXPos);
        Assert.Equal("Dug up.", full.storyDescription);
        Assert.Equal("Portraits/mole", full.portraitSprite);
    }

    [Fact]
    public void StatFormulasFollowRarityGradeLevelAndCharacteristic()
    {
        var monster = new MonsterConfig(JSONNode.Parse("{\"base_attack\": 50, \"base_defense\": 40, \"base_stamina\": 100, \"base_move_speed\": 45}"));
        var strong = new MonsterCharacteristicConfig(JSONNode.Parse("{\"attack\": 0.2, \"speed\": -0.2}"));
        var plain = new MonsterCharacteristicConfig(JSONNode.Parse("{}"));

        // Rarity 2, grade 0 and level 10 give a base attack of 10.2, checked to three decimals,
        // while Attack returns whole numbers.
        Assert.Equal(10.2f, MonsterCollection.BaseAttack(monster, 2, 0, 10), 3);
        // With the +0.2 attack characteristic the attack is 13, of which CharacteristicAttack
        // supplies 2. An empty characteristic gives 11.
        Assert.Equal(13, MonsterCollection.Attack(monster, 2, 0, 10, strong));
        Assert.Equal(2, MonsterCollection.CharacteristicAttack(monster, 2, 0, 10, strong));
        Assert.Equal(11, MonsterCollection.Attack(monster, 2, 0, 10, plain));
        // A grade counts as 100 levels.
        Assert.Equal(MonsterCollection.Defense(monster, 1, 1, 1, plain), MonsterCollection.Defense(monster, 1, 0, 101, plain));
        // Speed -0.2 lowers the base move speed of 45 to 36, that is 45 × 0.8. With no speed
        // entry, the base of 45 is returned.
        Assert.Equal(36, MonsterCollection.MoveSpeed(monster, strong));
        Assert.Equal(45, MonsterCollection.MoveSpeed(monster, plain));
    }

    [Fact]
    public void CostsGrowWithSquares()
    {
        // For the same first argument 5, the cost is 2100 when the second argument is 1 and 50
        // when it is 0.
        Assert.Equal(2100, MonsterCollection.LevelUpXpCost(5, 1));
        Assert.Equal(50, MonsterCollection.LevelUpXpCost(5, 0));
        Assert.Equal((16000, 16000), (MonsterCollection.GradeUpCost(2).xpCost, MonsterCollection.GradeUpCost(2).goldCost));
        // Cave index 2 costs 4000 xp and 4000 gold, and index 0 costs nothing. A grade-up at 2
        // costs 16000 of each.
        Assert.Equal((4000, 4000), (CaveManager.BuyCaveCost(2).xpCost, CaveManager.BuyCaveCost(2).goldCost));
        Assert.Equal((0, 0), (CaveManager.BuyCaveCost(0).xpCost, CaveManager.BuyCaveCost(0).goldCost));
    }

    [Fact]
    public void RarityColorIsHexWithoutHashAndWhiteWhenUnknown()
    {
        // Colors are six hex digits with no leading '#'. A rarity with no entry, here 9, gives
        // white.
        Assert.Equal("FF8000", RarityCollection.RarityColor(5));
        Assert.Equal("1EFF00", RarityCollection.RarityColor(2));
        Assert.Equal("FFFFFF", RarityCollection.RarityColor(9));
    }

    [Fact]
    public void PlayerDataBuildsCavesFromMonsterSlots()
    {
        var data = new PlayerData();
        // Three monsters are listed out of order, filling slots 2 and 0 of cave 0 and slot 0 of
        // cave 1.
        data.LoadData(JSONNode.Parse("{\"player\": {\"name\": \"Ann\", \"gold\": 500, \"power\": 77, \"game_status\": \"in_game\"}, \"player_monsters\": [" +
            "{\"id\": 11, \"monster_id\": 1, \"cave_index\": 0, \"cave_slot\": 2}, {\"id\": 12, \"monster_id\": 2, \"cave_index\": 1, \"cave_slot\": 0}," +
            "{\"id\": 13, \"monster_id\": 1, \"cave_index\": 0, \"cave_slot\": 0}]}"));

        Assert.Equal(("Ann", 500, 77), (data.playerName, data.Gold, data.Power));
        Assert.Equal(2, data.playerCaves.Count);
        // Cave 0's slots follow cave_slot order, and the unfilled slot 1 holds 0.
        Assert.Equal(new long[] { 13, 0, 11 }, data.playerCaves[0].slotMonsterIds);
        Assert.Equal(12, data.playerCaves[1].slotMonsterIds[0]);
        // playerMonsters is keyed by the player-monster id (12), not by monster_id.
        Assert.Equal(1, data.playerMonsters[12].caveIndex);
    }

    [Fact]
    public void EnergyRegeneratesUpToCapacityAndCountdownsFollowTheServerClock()
    {
        // Energy recovers every 600 seconds. At server time 100000 the player has 10 of 20 energy,
        // and regeneration started 1250 seconds earlier.
        Constants.ENERGY_RECOVER_SECONDS = 600;
        GameState.serverTime = 100000;
        var data = new PlayerData();
        data.energyCapacity.Value = 20;
        data.UpdateEnergy(10, null);
        data.EnergyRegenStartTime = 100000 - 1250;
        data.ShieldEndTime = 100030;

        data.perSecondMethod();
        // One tick at 1250 seconds elapsed: two full periods (1200 s) add 2 energy, and the start
        // moves forward 1200 to 50 seconds ago. That leaves 600 − 50 = 550 seconds to the next
        // point.
        Assert.Equal((12, 100000 - 50, 550), (data.Energy, data.EnergyRegenStartTime, data.remainingEnergyRegenTime.Value));
        Assert.Equal(30, data.remainingShieldTime.Value);
        Assert.True(data.IsShieldActive());

        GameState.serverTime = 100000 + 6000;
        data.perSecondMethod();
        // 6000 seconds later, energy stops at the capacity of 20 and the regen countdown reads -1
        // while full. The shield countdown stops at 0 and the shield is off.
        Assert.Equal((20, -1, 0), (data.Energy, data.remainingEnergyRegenTime.Value, data.remainingShieldTime.Value));
        Assert.False(data.IsShieldActive());
    }

    [Fact]
    public void BuffsAddUntilRemovedAndDoNotStack()
    {
        // The same effect object is passed to every add and remove call below.
        var buff = Skill("{\"effect_type\": \"buff\", \"target_type\": \"self\", \"target_count\": 1, \"skill_visuals\": []}").skillEffects[0];
        var attack = new Attribute(AttributeType.Attack, 30);

        attack.AddSkillEffectModifiers(buff, 5);
        attack.AddSkillEffectModifiers(buff, 8);
        // The second add with the same effect replaces the first: 30 + 8 = 38, not 30 + 5 + 8 =
        // 43.
        Assert.Equal(38, attack.value);
        attack.RemoveSkillEffectModifiers(buff);
        attack.RemoveSkillEffectModifiers(buff);
        // Removing the effect a second time keeps the value at its base of 30.
        Assert.Equal(30, attack.value);
    }

    [Fact]
    public void DeserializeJsonHandlesMaintenanceOutdatedAndErrors()
    {
        // Each handled reply returns null and opens the dialog. Maintenance selects
        // NoCloseGoForum, whose confirm opens the Discord address while the dialog stays open.
        Assert.Null(NetworkManager.DeserializeJson("{\"maintenance\": 1}"));
        Assert.Equal(MessageDialogue.Type.NoCloseGoForum, DialogType());
        MessageDialogue.Instance.OnConfirmButtonPress();
        Assert.True(MessageDialogue.isActive);
        Assert.Equal(Constants.DISCORD_URL, Application.openedUrls.Last());

        Assert.Null(NetworkManager.DeserializeJson("{\"version_outdate\": true}"));
        Assert.Equal(MessageDialogue.Type.Update, DialogType());
        // An outdated version shows the Update dialog with both the close and confirm buttons
        // hidden.
        Assert.False(MessageDialogue.Instance.closeButton.gameObject.activeSelf || MessageDialogue.Instance.confirmButton.gameObject.activeSelf);

        // The error message "suspend" is replaced by a fixed text, while other messages appear
        // within the Error dialog's text.
        Assert.Null(NetworkManager.DeserializeJson("{\"error\": {\"message\": \"suspend\"}}"));
        Assert.Equal("Account suspended.", MessageDialogue.Instance.messageText.text);

        Assert.Null(NetworkManager.DeserializeJson("{\"error\": {\"message\": \"not enough gold\"}}"));
        Assert.Equal(MessageDialogue.Type.Error, DialogType());
        Assert.Contains("not enough gold", MessageDialogue.Instance.messageText.text);

        string loaded = null;
        // Register makes loading "Base" record the active scene name, so the later check proves
        // Base was loaded.
        SceneManager.Register("Base", () => loaded = SceneManager.activeSceneName);
        Assert.Null(NetworkManager.DeserializeJson("{\"error\": {\"message\": \"invalid combat\"}}"));
        // Closing the "invalid combat" error loads Base on the next frame and leaves no dialog
        // open.
        MessageDialogue.Instance.OnCloseButtonPress();
        PlayerLoop.RunFrame();
        Assert.Equal("Base", loaded);
        Assert.False(MessageDialogue.isActive);

        // With false as the second argument, an error reply is returned instead of null.
        Assert.NotNull(NetworkManager.DeserializeJson("{\"error\": {\"message\": \"x\"}}", false));
        Assert.True(NetworkManager.HasDbDuplicate("{\"error\": {\"message\": \"ER_DUP_ENTRY\"}}"));
        // A reply without those keys is returned as parsed JSON.
        Assert.Equal(3, NetworkManager.DeserializeJson("{\"player\": {\"gold\": 3}}")["player"]["gold"].AsInt);
    }

    static MessageDialogue.Type DialogType()
    {
        // currentType is non-public, so it is read by reflection from the shared dialog instance.
        return (MessageDialogue.Type)typeof(MessageDialogue).GetField("currentType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MessageDialogue.Instance);
    }
}
