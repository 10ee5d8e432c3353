/*
 * Fills the dex detail panel for one monster id. It reads the config from MonsterCollection and
 * drives the detail Animator with the id and a fast_skill trigger. It then places the sprite by
 * monster type, sets the name, number and story text, and lights exactly one type icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterDexShowcase : MonoBehaviour
{
    public RectTransform monsterSpriteRectTrans;
    public Animator monsterDetailsAnimator;
    public Text monsterNameText;
    public Text monsterIndexText;
    public Text monsterStoryText;
    public Image meleeIcon;
    public Image flyingIcon;
    public Image rangeIcon;

    public MonsterConfig currentMonsterConfig;
    public void onShow(int monsterIndex)
    {
        currentMonsterConfig = MonsterCollection.monsterConfigs[monsterIndex];
        monsterDetailsAnimator.SetInteger("monster_id", monsterIndex);
        monsterDetailsAnimator.SetTrigger("fast_skill");

        switch (currentMonsterConfig.monsterType)
        {
            case MonsterType.AIR_RANGE:
                // Air-ranged monsters sit lower at y -350; every other type uses y -275.
                monsterSpriteRectTrans.anchoredPosition3D = new Vector3(0, -350, 0);
                break;
            case MonsterType.LAND_MELEE:
            case MonsterType.LAND_RANGE:
            default:
                monsterSpriteRectTrans.anchoredPosition3D = new Vector3(0, -275, 0);
                break;
        }

        monsterNameText.text = currentMonsterConfig.name;
        monsterIndexText.text = "#" + monsterIndex.ToString();
        monsterStoryText.text = currentMonsterConfig.storyDescription;

        // All three icons are cleared first, so only the one chosen below stays visible when the
        // showcase is reused for another monster.
        setAllTypeIconsInActive();

        switch (currentMonsterConfig.monsterType)
        {
            case MonsterType.AIR_RANGE:
                flyingIcon.gameObject.SetActive(true);
                break;
            case MonsterType.LAND_MELEE:
                meleeIcon.gameObject.SetActive(true);
                break;
            case MonsterType.LAND_RANGE:
            // Any type other than air-ranged or land-melee falls through to the range icon.
            default:
                rangeIcon.gameObject.SetActive(true);
                break;
        }
    }

    public void setAllTypeIconsInActive()
    {
        meleeIcon.gameObject.SetActive(false);
        flyingIcon.gameObject.SetActive(false);
        rangeIcon.gameObject.SetActive(false);
    }
}
