using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//Represents a loading display
public class LoadingMenu : MonoBehaviour
{
	//Random tips that display to user while loading
	private static List<string> randomTips = new List<string>()
	{
		"Mutate monsters to increase Rarity",
		"Increase Rarity to improve monsters",
		"Level up to improve monsters",
		"Flying > Land > Range > Flying",
		$"All monsters can become <color=#{ColorUtility.ToHtmlStringRGB(RarityCollection.rarityConfigs[5].color)}>Legendary</color>",
		"Swap monster to change cave with other monster",
		"Do you know the story of the Mad Scientist?",
		"Join our chat channel using Discord in settings now!",
		"Speedy characteristic increases movement speed and attack speed!"
	};

	//References
	public Text tipText;
	public Text loadingPercentText;
	public Image loadingBarImage;
	public Animator monsterDetailsAnimator;

	//Internal
	private float displayAmount;
	
	//Hide the menu and reset the loading progress
	public void init()
	{
		//Hide the UI
		gameObject.SetActive(false);

		//Reset display amount
		displayAmount = 0f;
	}

	//Show the menu
	public void show()
	{
		gameObject.SetActive(true);

		//Set a tip from pool randomly
		SetRandomTip();

		//Get a monster randomly
		SetRandomMonster();

		//Move to front
		transform.SetAsLastSibling();

		//Set percentage as 0 after displaying
		displayAmount = 0f;
		SetLoadingPercent(0);
	}

	//Hide the loading screen
	public void hide()
	{
		gameObject.SetActive(false);
	}

	//Set random tip of the day
	private void SetRandomTip()
	{
		//Get a random loading tip
		tipText.text = randomTips[Random.Range(0, randomTips.Count)];
	}

	//Display a random monster
	private void SetRandomMonster()
	{
		//Get random monster
		int monsterId = 1;
		// Without configs, the monster id stays 1.
		if (MonsterCollection.monsterConfigs != null)
		{
			List<int> monsterIds = new List<int>(MonsterCollection.monsterConfigs.Keys);
			// The int overload excludes the upper bound; an empty collection would throw here.
			monsterId = monsterIds[Random.Range(0, monsterIds.Count)];
		}

		//Set monster
		monsterDetailsAnimator.SetInteger("monster_id", monsterId);
		monsterDetailsAnimator.SetBool("walk", true);
	}

	//Set the progress bar amount
	public void SetLoadingPercent(float amount)
	{
		//If less than previous amount, ignore
		if (amount < displayAmount) return;

		//Tween the loading amount if active
		if (gameObject.activeSelf)
		{
			// Stop any running tween first, so two ValueTo tweens never both drive
			// UpdateLoadingBar.
			iTween.Stop(gameObject);
			// Linear at speed 1 covers one unit a second, so 0 to 1 takes about one second.
			// "UpdateLoadingBar" is looked up by name, so renaming that method breaks this.
			iTween.ValueTo(gameObject, iTween.Hash(
				"from", displayAmount,
				"to", amount,
				"speed", 1,
				"easetype", iTween.EaseType.linear,
				"onupdate", "UpdateLoadingBar"
			));
		}
		else
		{
			// An inactive object can't run a tween, so the bar jumps straight to the value.
			UpdateLoadingBar(amount);
		}

		//Set amount
		displayAmount = amount;
	}

	//Animate the loading
	private void UpdateLoadingBar(float value)
	{
		loadingBarImage.fillAmount = value;
		// Floored so 0.999 shows 99%, never an early 100%; 0.456 shows 45%.
		loadingPercentText.text = string.Format("{0}%", Mathf.FloorToInt(value*100));
	}
}
