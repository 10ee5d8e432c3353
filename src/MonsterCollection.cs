/*
 * Keeps the loaded monster definitions in a static dictionary and computes progression costs and
 * combat stats from a MonsterConfig. Attack, defense and stamina share one pattern. The Base
 * method grows with an effective level of level plus 100 per grade. The Characteristic variant
 * returns only the bonus that a characteristic's percentage adds. The plain variant floors base
 * times one plus that percentage, then adds 1. Move speed ignores rarity, grade and level and gets
 * no plus one.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class GradeUpCostObj
{
    public int xpCost;
    public int goldCost;
    
    public GradeUpCostObj(int currentGrade)
    {
        // Cost grows with the square of the grade: grade 2 gives 2*2*4000 = 16000 XP and 16000
        // gold, and grade 0 costs nothing.
        xpCost = currentGrade * currentGrade * 4000;
        goldCost = currentGrade * currentGrade * 4000;
    }
}

public class MonsterCollection
{
    public static Dictionary<int, MonsterConfig> monsterConfigs;

    public static void LoadData(JSONArray jsonArray)
    {
        // Replaces any earlier set; a repeated id makes Add throw.
        monsterConfigs = new Dictionary<int, MonsterConfig>();
        foreach (JSONNode childNode in jsonArray)
        {
            MonsterConfig monsterConfig = new MonsterConfig(childNode);
            monsterConfigs.Add(monsterConfig.id, monsterConfig);
        }
    }
    
    public static int LevelUpXpCost(int currentLevel, int currentGrade)
    {
        // Grade counts twice, once as 100 levels and once in the multiplier: level 5 at grade 1
        // gives (5 + 100) * 10 * 2 = 2100.
        return (currentLevel + 100 * currentGrade) * 10 * (1 + currentGrade);
    }
    
    public static GradeUpCostObj GradeUpCost(int currentGrade)
    {
        return new GradeUpCostObj(currentGrade);
    }

    public static float BaseAttack(MonsterConfig monsterConfig, int rarity, int grade, int level)
    {
        // Rarity is added to the base stat before scaling, and a tenth of the base stat is added
        // on top regardless of level. Example: baseAttack 50, rarity 2, grade 1, level 10 gives 52
        // * 110 * 0.01 + 5 = 62.2.
        return (monsterConfig.baseAttack + rarity) * (level + 100 * grade)  * 0.01f + monsterConfig.baseAttack * 0.1f;
    }

    public static int CharacteristicAttack(MonsterConfig monsterConfig, int rarity, int grade, int level, MonsterCharacteristicConfig monsterCharacteristic)
    {
        return Mathf.FloorToInt(BaseAttack(monsterConfig, rarity, grade, level) * monsterCharacteristic.attackPercentage);
    }

    public static int Attack(MonsterConfig monsterConfig, int rarity, int grade, int level, MonsterCharacteristicConfig monsterCharacteristic)
    {
        // Flooring happens once on the whole product, so this is not always the base plus
        // CharacteristicAttack. With 62.2 and a percentage of 0.1: floor(68.42) + 1 = 69, while
        // CharacteristicAttack gives floor(6.22) = 6.
        return Mathf.FloorToInt(BaseAttack(monsterConfig, rarity, grade, level) * (1 + monsterCharacteristic.attackPercentage)) + 1;
    }

    public static float BaseDefense(MonsterConfig monsterConfig, int rarity, int grade, int level)
    {
        return (monsterConfig.baseDefense + rarity) * (level + 100 * grade)  * 0.01f + monsterConfig.baseDefense * 0.1f;
    }

    public static int CharacteristicDefense(MonsterConfig monsterConfig, int rarity, int grade, int level, MonsterCharacteristicConfig monsterCharacteristic)
    {
        return Mathf.FloorToInt(BaseDefense(monsterConfig, rarity, grade, level) * monsterCharacteristic.defensePercentage);
    }

    public static int Defense(MonsterConfig monsterConfig, int rarity, int grade, int level, MonsterCharacteristicConfig monsterCharacteristic)
    {
        return Mathf.FloorToInt(BaseDefense(monsterConfig, rarity, grade, level) * (1 + monsterCharacteristic.defensePercentage)) + 1;
    }

    public static float BaseStamina(MonsterConfig monsterConfig, int rarity, int grade, int level)
    {
        return (monsterConfig.baseStamina + rarity) * (level + 100 * grade)  * 0.01f + monsterConfig.baseStamina * 0.1f;
    }

    public static int CharacteristicStamina(MonsterConfig monsterConfig, int rarity, int grade, int level, MonsterCharacteristicConfig monsterCharacteristic)
    {
        return Mathf.FloorToInt(BaseStamina(monsterConfig, rarity, grade, level) * monsterCharacteristic.staminaPercentage);
    }

    public static int Stamina(MonsterConfig monsterConfig, int rarity, int grade, int level, MonsterCharacteristicConfig monsterCharacteristic)
    {
        return Mathf.FloorToInt(BaseStamina(monsterConfig, rarity, grade, level) * (1 + monsterCharacteristic.staminaPercentage)) + 1;
    }

    public static float BaseMoveSpeed(MonsterConfig monsterConfig)
    {
        return monsterConfig.baseMoveSpeed;
    }

    public static int CharacteristicMoveSpeed(MonsterConfig monsterConfig, MonsterCharacteristicConfig monsterCharacteristic)
    {
        return Mathf.FloorToInt(BaseMoveSpeed(monsterConfig) * monsterCharacteristic.speedPercentage);
    }

    public static int MoveSpeed(MonsterConfig monsterConfig, MonsterCharacteristicConfig monsterCharacteristic)
    {
        // Unlike the other stats there is no plus one, so a base move speed of 0 stays 0.
        return Mathf.FloorToInt(BaseMoveSpeed(monsterConfig) * (1 + monsterCharacteristic.speedPercentage));
    }
}
