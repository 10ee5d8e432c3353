/*
 * Builds and drives the two page indicators of the monster stats view. init instantiates one
 * toggle for Stats and one for Skills under layoutHolder, and setToggleActive fills the chosen
 * page's toggle and empties the other.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterStatsMenuPagenator : MonoBehaviour
{
    public BaseSceneProperties baseSceneProperties;
    public PagenatorToggle togglePrefab;
    public GameObject layoutHolder;
    public Dictionary<StatsMenuDisplay, PagenatorToggle> toggleHolder;

    public void init()
    {
        // Returns early once the toggles exist, so repeated calls from show don't add more.
        if (toggleHolder != null) return;

        toggleHolder = new Dictionary<StatsMenuDisplay, PagenatorToggle>();

        PagenatorToggle statsMenuPag = Instantiate(togglePrefab, layoutHolder.transform);
        toggleHolder.Add(StatsMenuDisplay.Stats, statsMenuPag);

        PagenatorToggle skillsMenuPag = Instantiate(togglePrefab, layoutHolder.transform);
        toggleHolder.Add(StatsMenuDisplay.Skills, skillsMenuPag);

        setAllToggleInactive();
    }

    /// <summary>
    /// Needs init to have run first, since toggleHolder is null before then; Stats and Skills are
    /// the only keys.
    /// </summary>
    public void setToggleActive(StatsMenuDisplay currentStatsMenuDisplay)
    {
        setAllToggleInactive();
        toggleHolder[currentStatsMenuDisplay].Fill.gameObject.SetActive(true);
        toggleHolder[currentStatsMenuDisplay].Empty.gameObject.SetActive(false);
    }

    public void setAllToggleInactive()
    {
        foreach (KeyValuePair<StatsMenuDisplay, PagenatorToggle> kvp in toggleHolder)
        {
            kvp.Value.Empty.gameObject.SetActive(true);
            kvp.Value.Fill.gameObject.SetActive(false);
        }
    }
}
