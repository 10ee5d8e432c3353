/*
 * Fills a monster detail panel from a Monster's playerMonsterData. show stores the monster and
 * then calls the virtual SetMonsterDetails. That method writes the rarity-coloured name, rarity
 * and characteristic texts, then runs the grade, sprite, type and speed helpers in turn. Every
 * helper reads the stored currentMonster, so it must be set before any of them runs. Subclasses
 * override show and SetMonsterDetails to add more fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MonsterMenu : Menu
{
    [Header("Monster Sprite")]
    public RectTransform monsterSpriteRectTrans;
    public Animator monsterDetailsAnimator;

    [Header("Monster Details")]
    public Text monsterNameText;
    public Text monsterRarityText;
    public Text monsterCharacteristicText;
    public GameObject[] gradeStars;

    [Header("Speed Icon")]
    public Image fastSpeedIcon;
    public Image moderateSpeedIcon;
    public Image slowSpeedIcon;

    [Header("Monster Type Icon")]
    public Image meleeIcon;
    public Image flyingIcon;
    public Image rangeIcon;

    /// <summary>
    /// Set by show and read by every Set method, including overrides in subclasses.
    /// </summary>
    protected Monster currentMonster;

    /// <summary>
    /// Base show runs first, then the monster is stored before SetMonsterDetails reads it; because
    /// SetMonsterDetails is virtual, a subclass override runs here too.
    /// </summary>
    public virtual void show(Monster currentMonster)
    {
        base.show();

        this.currentMonster = currentMonster;

        SetMonsterDetails();
    }

    public virtual void SetMonsterDetails()
    {
        PlayerMonsterData playerMonsterData = currentMonster.playerMonsterData;
        MonsterCharacteristicConfig monsterCharacteristic = currentMonster.playerMonsterData.MonsterCharacteristicConfig;
        // The rarity's hex colour goes inside a rich-text color tag on both the name and the
        // rarity label; rarityConfigs is indexed directly by the rarity value.
        string rarityColor = RarityCollection.RarityColor(playerMonsterData.rarity);
        monsterNameText.text = string.Format("<color='#{0}'>{1}</color>", rarityColor, playerMonsterData.MonsterConfig.name);
        monsterRarityText.text = string.Format("<color='#{0}'>{1}</color>", rarityColor, RarityCollection.rarityConfigs[playerMonsterData.rarity].name);
        monsterCharacteristicText.text = monsterCharacteristic.name;
        SetMonsterGrade();
        SetMonsterSprite();
        SetMonsterType();
        SetMonsterSpeed();
    }

    /// <summary>
    /// Turns on one star per grade from the start of gradeStars and turns the rest off, e.g. grade
    /// 3 with five stars shows the first three; a grade above the array length shows them all.
    /// </summary>
    private void SetMonsterGrade()
    {
        for (int i = 0; i < gradeStars.Length; i++)
        {
            if (i < currentMonster.playerMonsterData.grade)
            {
                gradeStars[i].SetActive(true);
            }
            else
            {
                gradeStars[i].SetActive(false);
            }
        }
    }

    private void SetMonsterSprite()
    {
        // Flying monsters sit lower in the panel (y 8) than land monsters and any other type (y
        // 68).
        switch (currentMonster.playerMonsterData.MonsterConfig.monsterType)
        {
            case MonsterType.AIR_RANGE:
                monsterSpriteRectTrans.anchoredPosition3D = new Vector3(0, 8, 0);
                break;
            case MonsterType.LAND_MELEE:
            case MonsterType.LAND_RANGE:
            default:
                monsterSpriteRectTrans.anchoredPosition3D = new Vector3(0, 68, 0);
                break;

        }

        // Plays the monster's fast skill at double speed, with the monster_id parameter choosing
        // which monster's animation runs.
        monsterDetailsAnimator.speed = 2;
        monsterDetailsAnimator.SetInteger("monster_id", currentMonster.playerMonsterData.monsterId);
        monsterDetailsAnimator.SetTrigger("fast_skill");
    }

    private void SetMonsterType()
    {
        // All three type icons are cleared first so exactly one stays visible; an unrecognised
        // type falls through to the range icon.
        meleeIcon.gameObject.SetActive(false);
        flyingIcon.gameObject.SetActive(false);
        rangeIcon.gameObject.SetActive(false);

        switch (currentMonster.playerMonsterData.MonsterConfig.monsterType)
        {
            case MonsterType.AIR_RANGE:
                flyingIcon.gameObject.SetActive(true);
                break;
            case MonsterType.LAND_MELEE:
                meleeIcon.gameObject.SetActive(true);
                break;
            case MonsterType.LAND_RANGE:
            default:
                rangeIcon.gameObject.SetActive(true);
                break;
        }
    }

    private void SetMonsterSpeed()
    {
        fastSpeedIcon.gameObject.SetActive(false);
        moderateSpeedIcon.gameObject.SetActive(false);
        slowSpeedIcon.gameObject.SetActive(false);

        Image activeSpeedIcon;
        int speed = currentMonster.playerMonsterData.MoveSpeed;

        // Speed buckets: above 66 is fast, 34 to 66 is moderate, 33 and below is slow, e.g. a
        // speed of 66 shows the moderate icon.
        if (speed > 66)
        {
            activeSpeedIcon = fastSpeedIcon;
        }
        else if (speed > 33)
        {
            activeSpeedIcon = moderateSpeedIcon;
        }
        else
        {
            activeSpeedIcon = slowSpeedIcon;
        }

        activeSpeedIcon.gameObject.SetActive(true);

        // The icon is tinted by the sign of the characteristic's speed modifier: up colour for
        // positive, down colour for negative, white for zero, so a reused icon never keeps an old
        // tint.
        if (currentMonster.playerMonsterData.MonsterCharacteristicConfig.speedPercentage > 0)
        {
            activeSpeedIcon.color = Constants.STATS_UP_COLOR;
        }
        else if (currentMonster.playerMonsterData.MonsterCharacteristicConfig.speedPercentage < 0)
        {
            activeSpeedIcon.color = Constants.STATS_DOWN_COLOR;
        }
        else
        {
            activeSpeedIcon.color = Color.white;
        }
    }
}
