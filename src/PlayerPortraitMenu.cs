/*
 * Keeps one portrait menu item per unlocked portrait id. init creates the id-to-item map,
 * initializePortraitData adds items for ids parsed from a comma-separated string, and
 * setChosenPortraitIndex marks one item as chosen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PlayerPortraitMenu : Menu
{
	public PlayerPortraitMenuItem portraitItemPrefab;
	public GameObject portraitItemContainer;
	public GameObject portraitScrollViewHolder;

	Dictionary<int, PlayerPortraitMenuItem> portraitItemHolder;

	public override void init()
	{
		base.init();
		portraitItemHolder = new Dictionary<int, PlayerPortraitMenuItem>();
	}

	/// <summary>
	/// Call this function to initialize data based on the obtained player unlocked portrait data
	/// </summary>
	/// <param name="obtainedPlayerUnlockedPortraitData">
	/// Input a string formatted like this: 0, 1, 2, 3
	/// </param>
	public void initializePortraitData(string obtainedPlayerUnlockedPortraitData)
	{
		// Each entry is trimmed and blanks are skipped, so "3, ,5," yields 3 and 5; int.Parse
		// throws on a non-numeric entry.
		string[] playerUnlockedPortraitArray = obtainedPlayerUnlockedPortraitData.Split(',');
		var playerUnlockedPortraitIds =
			from p in playerUnlockedPortraitArray
			let t = p.Trim()
			where !string.IsNullOrEmpty(t)
			select int.Parse(t);

		int[] playerUnlockedPortraitIndexes = playerUnlockedPortraitIds.ToArray();
		foreach (int playerUnlockedPortraitIndex in playerUnlockedPortraitIndexes)
		{
			// Ids already present are skipped, so repeated calls only add new portraits.
			if (!portraitItemHolder.ContainsKey(playerUnlockedPortraitIndex))
			{
				PlayerPortraitMenuItem currentMenuItem;
				// The first entry uses the portraitItemPrefab object itself; later entries are
				// clones placed under portraitItemContainer.
				if (portraitItemHolder.Count == 0)
				{
					currentMenuItem = portraitItemPrefab;
				}
				else
				{
					currentMenuItem = Instantiate(portraitItemPrefab, portraitItemContainer.transform);
				}
				portraitItemHolder.Add(playerUnlockedPortraitIndex, currentMenuItem);
				currentMenuItem.init(playerUnlockedPortraitIndex);
			}
		}
	}

	public void setChosenPortraitIndex(int currentPortraitIndex)
	{
		// Clears every item, then marks the given id; an id not in the map throws
		// KeyNotFoundException.
		foreach (KeyValuePair<int, PlayerPortraitMenuItem> kvp in portraitItemHolder)
		{
			kvp.Value.setChosen(false);
		}
		portraitItemHolder[currentPortraitIndex].setChosen(true);
	}


}
