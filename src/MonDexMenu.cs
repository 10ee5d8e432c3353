/*
 * Builds the monster dex. init creates one MonDexItem per configured monster, keyed by monster id,
 * reusing the prefab object as the first item and cloning it for the rest. initializeMondexData
 * then marks as registered the items whose ids appear in a comma-separated string. The showcase
 * panel opens from an item press and is hidden by show or the close button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MonDexMenu : Menu
{

    public MonDexItem mondexItemPrefab;
    public GameObject mondexItemContainer;
    public GameObject MonDexScrollViewHolder;
    public MonsterDexShowcase monsterDexShowcase;

    Dictionary<int, MonDexItem> monDexItemHolder;

    public override void init()
    {
        base.init();

        monDexItemHolder = new Dictionary<int, MonDexItem>();

        foreach (KeyValuePair<int, MonsterConfig> entry in MonsterCollection.monsterConfigs)
        {
            MonDexItem currentMonInstance;

            // The first entry fills the existing prefab object itself; only later entries are
            // instantiated into the container.
            if(monDexItemHolder.Count == 0)
            {
                currentMonInstance = mondexItemPrefab;
            } else
            {
                currentMonInstance = Instantiate(mondexItemPrefab, mondexItemContainer.transform, false);
            }

            monDexItemHolder.Add(entry.Value.id, currentMonInstance);
            currentMonInstance.init(entry.Value.id, entry.Value.FullBodyPortrait);
        }
    }

    public void initializeMondexData(string obtainedMondexData)
    {
        // Example: "3, 7,,12 " splits into "3", " 7", "", "12 ", then trimming and dropping the
        // empty token yields 3, 7 and 12.
        var splitRes = from t in obtainedMondexData.Split(',') select t.Trim() into t where !string.IsNullOrEmpty(t) select t;

        // int.Parse throws on any non-numeric token, and the dictionary lookup below throws for an
        // id with no item.
        int[] registeredIndex = splitRes.Select(int.Parse).ToArray();

        for (int i=0; i<registeredIndex.Length; i++)
        {
            monDexItemHolder[registeredIndex[i]].checkRegistered(registeredIndex[i]);
        }
    }

    public override void show()
    {
        base.show();
        monsterDexShowcase.gameObject.SetActive(false);
    }

    public void onCloseMonsterShowcasePress()
    {
        monsterDexShowcase.gameObject.SetActive(false);
    }

    public void showMondexShowcase(int currentMonIndex)
    {
        monsterDexShowcase.gameObject.SetActive(true);
        monsterDexShowcase.onShow(currentMonIndex);
    }

}
