/*
 * Previews and performs a monster's next upgrade. Below the level cap that is a level increase. At
 * the cap it is a grade increase that resets the level to 1. If both are capped, a maxed view is
 * shown. SetMonsterDetails picks the case, caches its cost, shows before-and-after stats and marks
 * the new grade's star. The button handlers check the cached cost against GameState.me and then
 * post with a retrying delegate. The reply handlers copy the returned player and monster values,
 * refresh the monster stats menu and this menu, and play sound and effects.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using SimpleJSON;
using UniRx;

public class UpgradeMonsterMenu : MonsterMenu
{
    // upgrade type
    private enum UpgradeType
    {
        /// <summary>
        /// LevelUp and GradeUp name the upgrade that SetMonsterDetails offers next; Max means
        /// neither the level nor the grade can rise.
        /// </summary>
        LevelUp,
        GradeUp,
        Max
    }

    [Header("Monster Stats")]
    public Text preHpText;
    public Text postHpText;
    public GameObject hpArrow;

    public Text preAttackText;
    public Text postAttackText;
    public GameObject attackArrow;

    public Text preDefenseText;
    public Text postDefenseText;
    public GameObject defenseArrow;

    public Text preLevelText;
    public Text postLevelText;
    public GameObject levelArrow;

    public Text upgradeTitleText;

    [Header("Level Up Button")]
    public Text levelUpRequiredXpText;                      // required xp to level up
    public Button levelUpButton;

    [Header("Grade Up Button")]
    public Text gradeUpRequiredXpText;                      // required xp to grade xp
    public Text gradeUpRequiredGoldText;                    // required gold to grade up
    public GameObject gradeUpButtonPanel;
    public Text gradeUpMaxedButtonText;
    public Button gradeUpButton;

    [Header("Animation")]
    public GameObject levelUpImage;
    public GameObject gradeUpImage;

    [Header("Events")]
    public UnityEvent insufficientXpEvent;
    public UnityEvent insufficientGoldEvent;

    // local from upstream
    private UpgradeType upgradeType;                        // what are we upgrading
    private int requiredXp;                                 // required xp to level up monster
    private GradeUpCostObj requiredGradeUpCost;				// required xp / gold to grade up monster

    //============================================================
    // Public Functions
    //============================================================
    public override void show(Monster currentMonster)
    {
        // base.show runs first. Both effect images are then hidden, so an effect from a previous
        // upgrade is not still showing when the menu opens.
        base.show(currentMonster);

        // deactivate animations
        levelUpImage.SetActive(false);
        gradeUpImage.SetActive(false);
    }

    public override void SetMonsterDetails()
    {
        base.SetMonsterDetails();

        // get current monster details
        PlayerMonsterData playerMonsterData = currentMonster.playerMonsterData;
        MonsterConfig monsterConfig = playerMonsterData.MonsterConfig;
        MonsterCharacteristicConfig monsterCharacteristicConfig = playerMonsterData.MonsterCharacteristicConfig;
        int currentMonsterLevel = playerMonsterData.Level;
        int currentMonsterRarity = playerMonsterData.rarity;
        int currentMonsterGrade = playerMonsterData.grade;
        // newLevel and newGrade start at the current values. The branches below raise at most one
        // of them, and a grade-up also resets the level to 1. HighlightGradeStar compares the two
        // grades.
        int newLevel = currentMonsterLevel;				// new level
        int newGrade = currentMonsterGrade;				// new grade

        // =================================================================
        // Determine max level / grade
        // =================================================================
        // able to level up?
        if (currentMonsterLevel < Constants.MAX_MONSTER_LEVEL)
        {
            // Example: at level 7, with 7 below the level cap and grade 2, the preview shows level
            // 8 at grade 2.
            upgradeType = UpgradeType.LevelUp;
            newLevel = currentMonsterLevel + 1;

            // ================================================================
            // Show monster stats and hide button
            // ================================================================
            upgradeTitleText.text = "Level Up";

            // The xp cost depends on both the current level and the grade. It is kept in
            // requiredXp, so OnLevelUpButtonPress checks the same number shown here.
            requiredXp = MonsterCollection.LevelUpXpCost(currentMonsterLevel, currentMonsterGrade);
            levelUpRequiredXpText.text = GameUtil.FormatInteger(requiredXp);

            // show level up btn
            levelUpButton.gameObject.SetActive(true);
            gradeUpButton.gameObject.SetActive(false);
        }

        // or grade up?
        else if (currentMonsterGrade < Constants.MAX_MONSTER_GRADE)
        {
            // Example: at the level cap with grade 2, and 2 below the grade cap, the preview shows
            // grade 3 at level 1.
            upgradeType = UpgradeType.GradeUp;
            newGrade = currentMonsterGrade + 1;
            newLevel = 1;

            // ================================================================
            // Show monster stats and button
            // ================================================================
            upgradeTitleText.text = "Grade Up";

            // Cached so that OnGradeUpButtonPress checks the same gold and xp shown here.
            requiredGradeUpCost = MonsterCollection.GradeUpCost(currentMonsterGrade);

            // disable level up interface
            levelUpButton.gameObject.SetActive(false);

            // show grade up interface
            gradeUpRequiredGoldText.text = GameUtil.FormatInteger(requiredGradeUpCost.goldCost);
            gradeUpRequiredXpText.text = GameUtil.FormatInteger(requiredGradeUpCost.xpCost);
            gradeUpButtonPanel.SetActive(true);
            gradeUpButton.interactable = true;

            // show at the gradeUp button
            gradeUpButton.gameObject.SetActive(true);
            gradeUpMaxedButtonText.gameObject.SetActive(false);
        }

        // nothing left
        else
        {
            // The maxed case reuses gradeUpButton. It is shown but not interactable, and its text
            // replaces the cost panel.
            upgradeType = UpgradeType.Max;

            // ================================================================
            // Show monster stats only
            // ================================================================
            upgradeTitleText.text = "Maxed";

            // disable monster upgrade interface
            levelUpButton.gameObject.SetActive(false);
            gradeUpButtonPanel.SetActive(false);
            gradeUpButton.interactable = false;

            // show maxed up interface
            gradeUpButton.gameObject.SetActive(true);
            gradeUpMaxedButtonText.gameObject.SetActive(true);
        }

        // ==================================================================
        // Check if monster's max level / grade
        // ==================================================================
        if (upgradeType != UpgradeType.Max)
        {
            // show monster stats with arrow
            preHpText.text = GameUtil.FormatInteger(playerMonsterData.Stamina);
            // Each post value is the stat recomputed by MonsterCollection for the current rarity
            // at newGrade and newLevel, wrapped in a rich-text tag such as
            // <color='#RRGGBB'>value</color>, where the hex comes from STATS_UP_COLOR.
            postHpText.text = string.Format("<color='#{0}'>{1}</color>", ColorUtility.ToHtmlStringRGB(Constants.STATS_UP_COLOR), GameUtil.FormatInteger(MonsterCollection.Stamina(monsterConfig, currentMonsterRarity, newGrade, newLevel, monsterCharacteristicConfig)));
            preHpText.gameObject.SetActive(true);
            hpArrow.SetActive(true);

            preAttackText.text = GameUtil.FormatInteger(playerMonsterData.Attack);
            postAttackText.text = string.Format("<color='#{0}'>{1}</color>", ColorUtility.ToHtmlStringRGB(Constants.STATS_UP_COLOR), GameUtil.FormatInteger(MonsterCollection.Attack(monsterConfig, currentMonsterRarity, newGrade, newLevel, monsterCharacteristicConfig)));
            preAttackText.gameObject.SetActive(true);
            attackArrow.SetActive(true);

            preDefenseText.text = GameUtil.FormatInteger(playerMonsterData.Defense);
            postDefenseText.text = string.Format("<color='#{0}'>{1}</color>", ColorUtility.ToHtmlStringRGB(Constants.STATS_UP_COLOR), GameUtil.FormatInteger(MonsterCollection.Defense(monsterConfig, currentMonsterRarity, newGrade, newLevel, monsterCharacteristicConfig)));
            postDefenseText.color = Constants.STATS_UP_COLOR;
            preDefenseText.gameObject.SetActive(true);
            defenseArrow.SetActive(true);

            // show @ level up interface
            if (upgradeType == UpgradeType.LevelUp)
            {
                // In a level-up, the level row shows the current and the next level with an arrow,
                // and no outline.
                preLevelText.text = GameUtil.FormatInteger(currentMonsterLevel);
                preLevelText.GetComponent<NicerOutline>().enabled = false;
                postLevelText.text = string.Format("<color='#{0}'>{1}</color>", ColorUtility.ToHtmlStringRGB(Constants.STATS_UP_COLOR), GameUtil.FormatInteger(newLevel));
                postLevelText.gameObject.SetActive(true);
                levelArrow.SetActive(true);
            }
            else
            {
                // In a grade-up, newLevel is 1. The row shows that single value, outlined, with
                // the post text and arrow hidden.
                preLevelText.text = newLevel.ToString();
                preLevelText.GetComponent<NicerOutline>().enabled = true;
                postLevelText.gameObject.SetActive(false);
                levelArrow.SetActive(false);
            }
        }

        // otherwise, grab current stats
        else
        {
            // show monster stats without arrow
            preHpText.gameObject.SetActive(false);
            // With no upgrade left, the post texts carry the current stats and the pre texts and
            // arrows are hidden, so a single number is shown per stat.
            postHpText.text = GameUtil.FormatInteger(playerMonsterData.Stamina);
            hpArrow.SetActive(false);

            preAttackText.gameObject.SetActive(false);
            postAttackText.text = GameUtil.FormatInteger(playerMonsterData.Attack);
            attackArrow.SetActive(false);

            preDefenseText.gameObject.SetActive(false);
            postDefenseText.text = GameUtil.FormatInteger(playerMonsterData.Defense);
            defenseArrow.SetActive(false);

            // show level with no arrow and highlighting
            preLevelText.GetComponent<NicerOutline>().enabled = false;
            // The current level is shown plainly, since the level cannot change.
            preLevelText.text = GameUtil.FormatInteger(currentMonsterLevel);
            postLevelText.gameObject.SetActive(false);
            levelArrow.SetActive(false);
        }

        // show grade stars
        HighlightGradeStar(currentMonsterGrade, newGrade);
    }

    /// <summary>
    /// Only when the grades differ does star newGrade - 1 get an outline and get activated; every
    /// other star loses its outline. Going from grade 2 to 3 outlines star index 2. With equal
    /// grades no star is outlined. This method never deactivates a star.
    /// </summary>
    private void HighlightGradeStar(int currentGrade, int newGrade)
    {
        for (var i = 0; i < gradeStars.Length; i++)
        {
            if (currentGrade != newGrade && i == newGrade - 1)
            {
                gradeStars[i].GetComponent<NicerOutline>().enabled = true;
                gradeStars[i].SetActive(true);
            }

            else
            {
                gradeStars[i].GetComponent<NicerOutline>().enabled = false;
            }
        }
    }

    // callables ---------------------------------------
    // ---------------------------------------------------
    public void OnLevelUpButtonPress()
    {
        // The check uses the cached requiredXp before any request. A shortfall only raises
        // insufficientXpEvent.
        if (GameState.me.Xp < requiredXp)
        {
            insufficientXpEvent.Invoke();
            return;
        }

        WWWForm form = new WWWForm();

        form.AddField("player_token", GameState.me.GameAccessToken);
        // The server identifies the monster by its player-monster id, sent as a string.
        form.AddField("player_monster_id", currentMonster.playerMonsterData.id.ToString());

        // The same self-referencing retry pattern used elsewhere, except that the delegate is also
        // passed to CreatePost.
        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate()
        {
            NetworkManager.CreatePost("playerMonsters/levelUp", form, null, callServerWithRetryFunc, true).Subscribe(res =>
            {
                LevelUpRes(res);
            }, ex =>
            {
                NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
            });
        };

        callServerWithRetryFunc();
    }

    private void LevelUpRes(string res)
    {
        MessageDialogue.Hide();

        // res string to JSON object
        JSONNode result = NetworkManager.DeserializeJson(res, true);
        // After a non-null reply, this applies the player's xp (animated from levelUpButton),
        // power and the monster's new level. It then refreshes the stats menu and this menu from
        // that data, plays the level-up sound and restarts levelUpImage.
        if (result == null) return;

        // update player's xp
        GameState.me.UpdateXp(result["player"]["xp"].AsInt, levelUpButton.transform);

        // update player's power
        GameState.me.Power = result["player"]["power"].AsInt;

        // begin updating monster's details

        // update monster's level
        currentMonster.playerMonsterData.Level = result["player_monster"]["level"].AsInt;

        // update current monster's level and stats in db / player's db
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.SetMonsterDetails();

        // end monster upgrade details

        // display front-end interface
        SetMonsterDetails();

        //// play level up sound
        (currentMenuManager as BaseMenuManager).sceneProperties.playSoundFx((currentMenuManager as BaseMenuManager).sceneProperties.monsterLevelUpSoundFx);

        // show monster level up animation
        levelUpImage.SetActive(false);
        // Turning the image off first makes this a fresh activation, even when it is still shown
        // from an earlier press.
        levelUpImage.SetActive(true);
    }

    public void OnGradeUpButtonPress()
    {
        // Gold is checked before xp, so a player short of both gets only insufficientGoldEvent.
        if (GameState.me.Gold < requiredGradeUpCost.goldCost)
        {
            insufficientGoldEvent.Invoke();

            return;
        }

        // requiredGradeUpCost is set by SetMonsterDetails only in its grade-up branch, which is
        // the one branch that shows an interactable gradeUpButton.
        if (GameState.me.Xp < requiredGradeUpCost.xpCost)
        {
            insufficientXpEvent.Invoke();
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("player_monster_id", currentMonster.playerMonsterData.id.ToString());

        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate()
        {
            // Same request and retry shape as the level-up, against playerMonsters/gradeUp.
            NetworkManager.CreatePost("playerMonsters/gradeUp", form, null, callServerWithRetryFunc, true).Subscribe(res =>
            {
                GradeUpRes(res);
            }, ex =>
            {
                NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
            });
        };

        callServerWithRetryFunc();
    }

    private void GradeUpRes(string res)
    {
        MessageDialogue.Hide();

        // res string to JSON object
        JSONNode result = NetworkManager.DeserializeJson(res, true);
        // After a non-null reply, xp and gold are both animated from gradeUpButton. The grade is
        // set before the level, so both menu refreshes read the pair as the server returned it.
        if (result == null) return;

        // update player's xp
        GameState.me.UpdateXp(result["player"]["xp"].AsInt, gradeUpButton.transform);

        // update player's gold
        GameState.me.UpdateGold(result["player"]["gold"].AsInt, gradeUpButton.transform);

        // update player's power
        GameState.me.Power = result["player"]["power"].AsInt;

        // begin updating monster's details
        // update monster's grade
        currentMonster.playerMonsterData.grade = result["player_monster"]["grade"].AsInt;

        // update monster's level
        currentMonster.playerMonsterData.Level = result["player_monster"]["level"].AsInt;

        // play grade up sound
        (currentMenuManager as BaseMenuManager).sceneProperties.playSoundFx((currentMenuManager as BaseMenuManager).sceneProperties.monsterGradeUpSoundFx);

        // update current monster's level and stats in db / player's db
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.SetMonsterDetails();

        // end monster upgrade details

        // display front-end interface
        SetMonsterDetails();

        // The grade-up effect comes from the special effects menu manager. It is activated before
        // setMonsterInfo is called.
        GradeUpSpecialEffects gradeUpEffect = (currentMenuManager as BaseMenuManager).sceneProperties.specialEffectsMenuManager.gradeUpEffectMenu;
        gradeUpEffect.gameObject.SetActive(true);
        // The effect is given the returned grade minus one as the previous grade: a returned grade
        // of 3 passes 2 and 3.
        gradeUpEffect.setMonsterInfo(currentMonster.playerMonsterData.monsterId, currentMonster.playerMonsterData.grade - 1,currentMonster.playerMonsterData.grade);
    }

    /// <summary>
    /// Activates gradeUpImage, which show() hides again each time the menu opens.
    /// </summary>
    public  void ShowGradeUpImage()
    {
        gradeUpImage.SetActive(true);
    }

    public override void hide()
    {
        // After the base hide, the monster stats menu is reactivated and refreshed, so it reflects
        // any level or grade change made here. currentMenuManager must be a BaseMenuManager.
        base.hide();
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.gameObject.SetActive(true);
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.SetMonsterDetails();
    }
}
