/*
 * Combat overlay that shows both players' names and portraits, a countdown from 99 driven by the
 * shared combatTime value, and one fill bar per team for monster HP. init fills both bars at once.
 * updateHpPercent later either sets a bar directly or tweens it with iTween from its current fill
 * to the new value.
 */
using UnityEngine;
using UnityEngine.UI;

using StrongholdCombat;

public class CombatSceneOverlayMenu : Menu
{
    // ui
    public Text timerText;
    private float displayTime;

    public FloatVariable combatTime;

    public Text myNameText;
    public Text enemyNameText;
    public Image myProfileImage;
    public Image enemyProfileImage;
    public Image myMonsterHpImage;
    public Image enemyMonsterHpImage;
    //============================================================
    // Public Functions
    //============================================================
    public override void init()
    {
        base.init();

        // always on stage
        canRemoveFromMenuStack = false;
        // -1 differs from any non-negative combat time, so the first Update writes the timer text.
        displayTime = -1;
        enemyNameText.text = GameState.pvpTarget.playerName;
        myNameText.text = GameState.me.playerName;
        myProfileImage.sprite = GameState.PortraitImage(GameState.me.playerPortraitId);
        enemyProfileImage.sprite = GameState.PortraitImage(GameState.pvpTarget.playerPortraitId);
        updateHpPercent((int)Team.TEAM_PLAYER, 1f ,false);
        updateHpPercent((int)Team.TEAM_OPPONENT, 1f, false);
    }

    void Update()
    {
        // The text is rebuilt only when combatTime changes, not on every frame.
        if (displayTime != combatTime.Value)
        {
            // Counts down whole seconds. A combatTime of 12.7 shows 99 - 12 = 87. At 100.2 the
            // result would be -1, and Max clamps it to 0.
            timerText.text = Mathf.Max(0, 99 - Mathf.FloorToInt(combatTime.Value)).ToString();
            displayTime = combatTime.Value;
        }
    }

    public void updateHpPercent(int teamId, float monsterHpPercent,bool withTween)
    {
        // A tween needs this object to be active. If the object is inactive or withTween is false,
        // the fill is set at once.
        if(gameObject.activeSelf && withTween)
        {
            string method;
            float currentAmount;
            if (teamId == (int)Team.TEAM_PLAYER)
            {
                method = "UpdateMyHpImage";
                currentAmount = myMonsterHpImage.fillAmount;
            }
            else
            {
                method = "UpdateEnemyHpImage";
                currentAmount = enemyMonsterHpImage.fillAmount;
            }
            // Tweens are named by team id, so this cancels only the same team's running tween
            // before starting the new one.
            iTween.StopByName(gameObject, teamId.ToString());
            // On each step, iTween calls the method named in onupdate on this object and passes
            // the interpolated fill value.
            iTween.ValueTo(gameObject, iTween.Hash("name", teamId.ToString(), "from", currentAmount, "to", monsterHpPercent, "speed", 1f, "easetype", iTween.EaseType.linear, "onupdate",method));
        }
        else
        {
            UpdateHpImage(teamId, monsterHpPercent);
        }
    }
    private void UpdateMyHpImage(float value)
    {
        UpdateHpImage((int)Team.TEAM_PLAYER, value);
    }
    private void UpdateEnemyHpImage(float value)
    {
        UpdateHpImage((int)Team.TEAM_OPPONENT, value);
    }
    /// <summary>
    /// Any teamId other than TEAM_PLAYER updates the enemy bar.
    /// </summary>
    private void UpdateHpImage(int teamId, float value)
    {
        if (teamId == (int)Team.TEAM_PLAYER)
        {
            myMonsterHpImage.fillAmount = value;
        }
        else
        {
            enemyMonsterHpImage.fillAmount = value;
        }
    }
}
