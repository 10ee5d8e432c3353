/*
 * Shows the cost and rarity-up chance of mutating a monster, sends the mutate request and applies
 * the result. show stores the monster and fills the panel. The two buttons check local gold
 * against the normal or the doubled S-mutate price before CallMutateApi posts to the server with
 * retry. MutateRes updates player gold, XP and power, starts the mutation effect with before and
 * after values, writes the new monster data and refreshes both this panel and the stats panel.
 * hide brings the stats panel back.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;
using SimpleJSON;

public class MutateMenu : Menu
{
    public RectTransform monsterSpriteRectTrans;
    public Animator monsterDetailsAnimator;
    public Text chanceToRarityUp;
    public Text requiredGoldText;
    public Text sMutateGoldRequiredText;
    public Text sMutateExpRequiredText;
    public Button mutateButton;
    public Image sMutateButtonMonsterImage;

    [Header("Rarity Up Bar")]
    public GameObject rarityUpBar;
    public Image rarityUpFill;
    public Text rarityFailCountText;

    /// <summary>
    /// Both costs are set by setMonsterDetails and read by the button handlers, so the panel must
    /// be filled before a button is pressed.
    /// </summary>
    private int requiredGold;
    private int sMutateRequiredGold;
    private Monster currentMonster;

    private int newMondexRegistered;
    private int newPortraitRegistered;

    [Header("Events")]
    public UnityEvent insufficientGoldEvent;
    public UnityEvent insufficientXpEvent;

    public void show(Monster monster)
    {
        base.show();
        currentMonster = monster;
        setMonsterDetails();
    }

    public override void hide()
    {
        base.hide();
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.gameObject.SetActive(true);
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.SetMonsterDetails();
    }

    public void setMonsterDetails()
    {
        PlayerMonsterData playerMonsterData = currentMonster.playerMonsterData;
        MonsterConfig monsterConfig = playerMonsterData.MonsterConfig;
        int rarity = playerMonsterData.rarity;

        // At max rarity, mutation can still change species and type, so only the chance text and
        // the bar change.
        if (rarity >= Constants.MAX_MONSTER_RARITY)
        {
            chanceToRarityUp.text = "Max Rarity Achieved.\nYou can still mutate to change the species and type of monster.";
            rarityUpBar.SetActive(false);
        }
        else
        {
            // The chance is 100 divided by rarity squared, floored: rarity 2 gives 25%, and rarity
            // 3 gives 11.11, floored to 11%. Once mutateFailCount reaches the rarity's fail limit,
            // the chance shown is 100%.
            float rate = 100f / Mathf.Pow(rarity, 2f);
            int limit = RarityCollection.rarityConfigs[rarity].mutateRarityUpFailLimit;
            int percentage;
            if (currentMonster.playerMonsterData.mutateFailCount >= limit)
            {
                percentage = 100;
            }
            else
            {
                percentage = Mathf.FloorToInt(rate);
            }
            // The target rarity's name and colour come from the next rarity's config.
            chanceToRarityUp.text = string.Format("<color='#FF0000'>{0}%</color> chance to rank up to <color='#{1}'>{2}</color>", percentage.ToString("n0"), RarityCollection.RarityColor(rarity + 1), RarityCollection.rarityConfigs[rarity + 1].name);
            // The bar shows progress toward the fail limit, e.g. 3 fails out of 10 gives a fill of
            // 0.3; the 1f factor forces float division, and a limit of 0 hides the bar.
            if (limit > 0)
            {
                rarityUpBar.SetActive(true);
                rarityUpFill.fillAmount = (1f * currentMonster.playerMonsterData.mutateFailCount) / limit;
                rarityFailCountText.text = string.Format("{0} / {1}", currentMonster.playerMonsterData.mutateFailCount, limit);
            }
            else
            {
                rarityUpBar.SetActive(false);
            }
        }

        // The price scales with rarity squared: rarity 3 costs 9000 gold, and its S-mutate costs
        // 18000.
        requiredGold = rarity * rarity * 1000;
        sMutateRequiredGold = rarity * rarity * 1000 * 2;

        // Flying monsters sit lower (y -40) than land monsters and other types (y 14.5).
        switch (currentMonster.playerMonsterData.MonsterConfig.monsterType)
        {
            case MonsterType.AIR_RANGE:
                monsterSpriteRectTrans.anchoredPosition3D = new Vector3(-115, -40.0f, 0);
                break;
            case MonsterType.LAND_MELEE:
            case MonsterType.LAND_RANGE:
            default:
                monsterSpriteRectTrans.anchoredPosition3D = new Vector3(-115, 14.5f, 0);
                break;

        }
        requiredGoldText.text = GameUtil.FormatInteger(requiredGold);
        sMutateGoldRequiredText.text = GameUtil.FormatInteger(sMutateRequiredGold);
        monsterDetailsAnimator.speed = 2f;
        monsterDetailsAnimator.SetInteger("monster_id", playerMonsterData.monsterId);
        monsterDetailsAnimator.SetTrigger("fast_skill");

        sMutateButtonMonsterImage.sprite = currentMonster.playerMonsterData.MonsterConfig.FullBodyPortrait;
    }

    public void OnMutateButtonPress()
    {
        // Gold is checked locally first; if the player is short, only the event fires and no
        // request is sent.
        if (GameState.me.Gold < requiredGold)
        {
            insufficientGoldEvent.Invoke();
        }
        else
        {
            CallMutateApi(false);
        }
    }

    public void OnSMutateButtonPress()
    {
        if (GameState.me.Gold < sMutateRequiredGold)
        {
            insufficientGoldEvent.Invoke();
        }
        else
        {
            CallMutateApi(true);
        }
    }

    private void CallMutateApi(bool isSMutate)
    {
        WWWForm form = new WWWForm();
        form.AddField("player_token", GameState.me.GameAccessToken);
        form.AddField("player_monster_id", currentMonster.playerMonsterData.id.ToString());
        if (isSMutate)
        {
            // The flag is only added for an S-mutate; a normal mutate omits it.
            form.AddField("is_s_mutate", 1);
        }
        // The delegate is declared null first so its body can pass itself to CreatePost and
        // ErrorResponse as the retry callback; each retry re-posts the same form.
        GameDelegate callServerWithRetryFunc = null;
        callServerWithRetryFunc = delegate ()
        {
            NetworkManager.CreatePost("playerMonsters/mutate", form, null, callServerWithRetryFunc, true).Subscribe(
                xs =>
                {
                    MutateRes(xs);
                },
                (Exception ex) =>
                {
                    NetworkManager.ErrorResponse(callServerWithRetryFunc, "Error", ex);
                }
            );
        };
        callServerWithRetryFunc();
    }

    private void MutateRes(string res)
    {
        MessageDialogue.Hide();
        JSONNode json = NetworkManager.DeserializeJson(res, true);
        // A null parse leaves all local state unchanged.
        if (json == null) return;
        GameState.me.UpdateGold(json["player"]["gold"].AsInt, mutateButton.transform);
        GameState.me.UpdateXp(json["player"]["xp"].AsInt, mutateButton.transform);
        GameState.me.Power = json["player"]["power"].AsInt;
        // The previous rarity and monster id are read before the data is overwritten below, so the
        // effect can show both.
        int prevRarity = currentMonster.playerMonsterData.rarity;
        int prevMonsterId = currentMonster.playerMonsterData.monsterId;
        int nextRarity = json["player_monster"]["rarity"].AsInt;
        int nextMonsterId = json["player_monster"]["monster_id"].AsInt;
        int newMonsterCharacteristic = json["player_monster"]["characteristic"].AsInt;

        MutateSpecialEffects mutateSpecialEffect = (currentMenuManager as BaseMenuManager).sceneProperties.specialEffectsMenuManager.mutateEffectMenu;
        mutateSpecialEffect.gameObject.SetActive(true);
        mutateSpecialEffect.setMonsterInfo(prevMonsterId, nextMonsterId, prevRarity, nextRarity, newMonsterCharacteristic);

        newMondexRegistered = json["new_mondex_registered"].AsInt;
        newPortraitRegistered = json["new_portrait_registered"].AsInt;
        (currentMenuManager as BaseMenuManager).sceneProperties.playSoundFx((currentMenuManager as BaseMenuManager).sceneProperties.monsterMutateSoundFx);

        // Local data is updated from the server reply, then UpdateMonsterId is called with it, and
        // both panels are redrawn so costs, chance and stats reflect the new monster.
        currentMonster.playerMonsterData.rarity = nextRarity;
        currentMonster.playerMonsterData.monsterId = nextMonsterId;
        currentMonster.playerMonsterData.CharacteristicId = newMonsterCharacteristic;
        currentMonster.playerMonsterData.mutateFailCount = json["player_monster"]["mutate_fail_count"].AsInt;
        currentMonster.UpdateMonsterId(currentMonster.playerMonsterData, false);

        setMonsterDetails();
        (currentMenuManager as BaseMenuManager).monsterStatsMenu.SetMonsterDetails();
    }

    /* Mutate animation related */
    public void onMutateAnimationEnd()
    {
    }
}
