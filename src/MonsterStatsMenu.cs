/*
 * Extends the monster detail panel with stats, skills, level and grade buttons and a two-page
 * swipe view between Stats and Skills. show freezes cave monster movement and resets the view to
 * the Stats page; hide re-enables movement and hides the swap arrows. Touch callbacks pick a page
 * and a target x position, which LateUpdate eases the layout group toward on each frame while
 * startSnap is true. Buttons either hand the current monster on to the upgrade or mutate menu, or
 * switch the base menu into monster position change mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MonsterStatsMenu : MonsterMenu
{
    [Header("Paginator")]
    public MonsterStatsMenuPagenator monsterStatsMenuPagenator;

    [Header("Monster Stats")]
    public Text hpAmtText;
    public Text attackText;
    public Text defenseText;
    public Text currentLevelText;

    [Header("Skill Description")]
    public Text fastSkillName;
    public Text fastSkillDescription;
    public Text chargeSkillName;
    public Text chargeSkillDescription;

    [Header("Level Up Button")]
    public Button levelUpButton;
    public Button gradeUpButton;

    [Header("Scroll Value")]
    public ScrollRect monsterDetailScrollRect;
    public GridLayoutGroup monsterStatsGridLayoutGroup;
    public StatsMenuDisplay statsMenuDisplay;

    public float statsOffsetX = -182.1f;
    public float snapToPosX;
    public bool startSnap;

    public Vector2 touchDownVect;
    public Vector2 touchUpVect;
    public float offsetValueThreshold = 0.1f;

    public override void show(Monster currentMonster)
    {
        // base.show ends in the overridden SetMonsterDetails, so stats and skills are filled
        // before the page state is reset below.
        base.show(currentMonster);

        CaveManager caveManager = (currentMenuManager as BaseMenuManager).sceneProperties.caveManager;
        caveManager.setAllMonsterMovementEnabled(false);

        monsterStatsGridLayoutGroup.padding.left = 374;
        // init only builds the toggles on its first call, so reopening the panel reuses them.
        monsterStatsMenuPagenator.init();
        statsMenuDisplay = StatsMenuDisplay.Stats;
        monsterStatsMenuPagenator.setToggleActive(statsMenuDisplay);
        // -186 is the x position used for the Stats page; setting startSnap lets LateUpdate slide
        // the grid there.
        snapToPosX = -186;
        startSnap = true;
    }

    public override void SetMonsterDetails()
    {
        base.SetMonsterDetails();

        PlayerMonsterData playerMonsterData = currentMonster.playerMonsterData;
        MonsterCharacteristicConfig monsterCharacteristic = currentMonster.playerMonsterData.MonsterCharacteristicConfig;

        currentLevelText.text = playerMonsterData.Level.ToString();
        hpAmtText.text = StatsString(playerMonsterData.Stamina, monsterCharacteristic.staminaPercentage);
        attackText.text = StatsString(playerMonsterData.Attack, monsterCharacteristic.attackPercentage);
        defenseText.text = StatsString(playerMonsterData.Defense, monsterCharacteristic.defensePercentage);

        // Level below max shows the level-up button; level at max with grade below max shows the
        // grade-up button; both at max hides both buttons.
        if (playerMonsterData.Level < Constants.MAX_MONSTER_LEVEL || playerMonsterData.grade < Constants.MAX_MONSTER_GRADE)
        {
            if (playerMonsterData.Level < Constants.MAX_MONSTER_LEVEL)
            {
                levelUpButton.gameObject.SetActive(true);
                gradeUpButton.gameObject.SetActive(false);
            }
            else
            {
                levelUpButton.gameObject.SetActive(false);
                gradeUpButton.gameObject.SetActive(true);
            }
        }
        else
        {
            levelUpButton.gameObject.SetActive(false);
            gradeUpButton.gameObject.SetActive(false);
        }

        // Skill(0) supplies the fast skill text and Skill(1) the charge skill text.
        SkillConfig fastSkillConfig = playerMonsterData.MonsterConfig.Skill(0);
        fastSkillName.text = fastSkillConfig.name;
        fastSkillDescription.text = fastSkillConfig.description;

        SkillConfig chargeSkillConfig = playerMonsterData.MonsterConfig.Skill(1);
        chargeSkillName.text = chargeSkillConfig.name;
        chargeSkillDescription.text = chargeSkillConfig.description;
    }


    public void onChangeMonsterPositionButtonPress()
    {
        (currentMenuManager as BaseMenuManager).CurrentBaseMenuState = BaseMenuState.MonsterPositionChange;
        // hide() re-enables monster movement and hides the swap arrows, so the calls after it must
        // come second: they freeze the monsters again, return them to their original positions and
        // show the swap arrows.
        hide();

        BaseSceneProperties baseSceneProperties = (currentMenuManager as BaseMenuManager).sceneProperties;
        baseSceneProperties.caveManager.setAllMonsterMovementEnabled(false);
        baseSceneProperties.caveManager.setAllMonsterBackToOriginalPosition();
        baseSceneProperties.caveManager.showSwapArrow();
        baseSceneProperties.baseMenuManager.overlayMenu.gameObject.SetActive(false);
    }

    public void OnLevelUpButtonPress()
    {
        if (currentMonster.playerMonsterData.Level < Constants.MAX_MONSTER_LEVEL || currentMonster.playerMonsterData.grade < Constants.MAX_MONSTER_GRADE)
        {
            // Uses the same condition as the button visibility. The panel is deactivated through
            // SetActive rather than hide(), so monsters stay frozen while the upgrade menu is
            // open.
            gameObject.SetActive(false);
            (currentMenuManager as BaseMenuManager).upgradeMonsterMenu.show(currentMonster);
        }
    }

    public void OnMutateButtonPress()
    {
        // Deactivated without hide() for the same reason; MutateMenu.hide reactivates this panel
        // and refreshes its details.
        gameObject.SetActive(false);
        (currentMenuManager as BaseMenuManager).mutateMenu.show(currentMonster);
    }

    public override void hide()
    {
        base.hide();
        (currentMenuManager as BaseMenuManager).sceneProperties.caveManager.setAllMonsterMovementEnabled(true);
        (currentMenuManager as BaseMenuManager).sceneProperties.caveManager.hideSwapArrows();
        // Resetting to Stats keeps the page state in step with show, which also starts on Stats.
        statsMenuDisplay = StatsMenuDisplay.Stats;
    }

    public void LateUpdate()
    {
        if (startSnap)
        {
            // A lerp factor of 0.5 halves the remaining x distance on each frame, e.g. going from
            // -562 to -186 the gap of 376 becomes 188, then 94, while y and z stay put; it keeps
            // running until a touch clears startSnap.
            monsterStatsGridLayoutGroup.transform.localPosition = Vector3.Lerp(
                monsterStatsGridLayoutGroup.transform.localPosition,
                new Vector3(snapToPosX, monsterStatsGridLayoutGroup.transform.localPosition.y, monsterStatsGridLayoutGroup.transform.localPosition.z),
                0.5f
            );
        }
    }

    public void onTouchDown(Vector2 touchDownVec)
    {
        touchDownVect = touchDownVec;
        // Stops the snap so the scroll follows the finger.
        startSnap = false;
    }

    public void onTouchUp(Vector2 touchUpVec)
    {
        // A drag to the right (positive x delta) selects Stats; anything else, including a
        // zero-length tap, selects Skills.
        if (touchUpVec.x - touchDownVect.x > 0)
        {
            statsMenuDisplay = StatsMenuDisplay.Stats;
        }
        else
        {
            statsMenuDisplay = StatsMenuDisplay.Skills;
        }

        switch (statsMenuDisplay)
        {
            case StatsMenuDisplay.Stats:
                monsterStatsMenuPagenator.setToggleActive(StatsMenuDisplay.Stats);
                snapToPosX = -186;
                break;
            case StatsMenuDisplay.Skills:
                monsterStatsMenuPagenator.setToggleActive(StatsMenuDisplay.Skills);
                // The Skills page sits 376 units to the left of the Stats page.
                snapToPosX = -562;
                break;
        }

        // Resumes the LateUpdate easing toward the chosen page.
        startSnap = true;
    }

    public void onNormalAttackTap()
    {
        monsterDetailsAnimator.SetTrigger("fast_skill");
    }

    public void onChargeAttackTap()
    {
        monsterDetailsAnimator.SetTrigger("charge_skill");
    }

    /// <summary>
    /// Builds a stat label from the formatted base value, plus a coloured modifier in brackets when
    /// the characteristic percentage is non-zero. The {2:0%} format multiplies by 100 and rounds,
    /// and Abs drops the sign because StatsSign supplies it, e.g. -0.15 appends StatsSign's sign
    /// followed by 15%.
    /// </summary>
    private string StatsString(int baseStats, float characteristicStats)
    {
        string text = GameUtil.FormatInteger(baseStats);
        if (characteristicStats != 0)
        {
            text += string.Format(" <color='#{0}'>({1}{2:0%})</color>",
                GameUtil.StatsColor(characteristicStats),
                GameUtil.StatsSign(characteristicStats),
                Mathf.Abs(characteristicStats)
            );
        }

        return text;
    }
}
