/*
 * Plays the grade-up star sequence for a monster. setMonsterInfo positions and animates the
 * monster sprite, then starts a coroutine. The coroutine shows the star slots up to the new grade
 * and flags each newly gained star in turn, with a pause between stars. After a final second it
 * asks the upgrade menu to show its grade-up image and hides this object. staticGradeStars and
 * animatingGradeStars are indexed together, so both need at least nextNumOfStars entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GradeUpSpecialEffects : MonoBehaviour
{
    public BaseSceneProperties baseSceneProperties;
    public SpriteRenderer currentMonsterSpriteRenderer;

    public List<GameObject> staticGradeStars;
    public List<Animator> animatingGradeStars;

    public void setMonsterInfo(int monsterId, int prevNumOfStars, int nextNumOfStars)
    {
        MonsterConfig monsterConfig = MonsterCollection.monsterConfigs[monsterId];

        Vector3 updatedSpriteVectorPosition = currentMonsterSpriteRenderer.GetComponent<RectTransform>().localPosition;
        // Air-ranged monsters sit lower (y -150) than all others (y 0); x and z keep their current
        // values.
        if (monsterConfig.monsterType == MonsterType.AIR_RANGE)
        {
            updatedSpriteVectorPosition.y = -150;
        }
        else
        {
            updatedSpriteVectorPosition.y = 0;
        }

        currentMonsterSpriteRenderer.GetComponent<RectTransform>().localPosition = updatedSpriteVectorPosition;
        // The sprite's Animator picks the monster's clip from the monster_id integer parameter.
        currentMonsterSpriteRenderer.gameObject.GetComponent<Animator>().SetInteger("monster_id", monsterId);
        StartCoroutine(StarAnimation(prevNumOfStars, nextNumOfStars));
    }

    IEnumerator StarAnimation(int prevNumOfStars, int nextNumOfStars)
    {
        //Hide the number of stars prior to the animation, and show static placeholders. 
        for (int i = 0; i < staticGradeStars.Count; i++)
        {
            if (i < nextNumOfStars)
            {
                staticGradeStars[i].SetActive(true);
                animatingGradeStars[i].gameObject.SetActive(true);

                //Then, if i <= prevNumOfStars, the star is not new
                if (i <= prevNumOfStars)
                {
                    animatingGradeStars[i].SetBool("IsNewStar", false);
                }
            }
            else
            {
                staticGradeStars[i].SetActive(false);
                animatingGradeStars[i].gameObject.SetActive(false);
            }
        }

        // Star Animation
        for (int i = prevNumOfStars; i < nextNumOfStars; i++)
        {
            animatingGradeStars[i].SetBool("IsNewStar", true);
            yield return new WaitForSeconds(0.8f);
        }

        yield return new WaitForSeconds(1f);

        // Upgrade Detail at click.
        baseSceneProperties.baseMenuManager.upgradeMonsterMenu.ShowGradeUpImage();
        // Hiding the object means it must be active again before setMonsterInfo can start another
        // coroutine, since Unity cannot start coroutines on inactive objects.
        this.gameObject.SetActive(false);
    }
}
