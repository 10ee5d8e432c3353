using UnityEngine;

/// <summary>
/// The victory menu: what was pillaged and the stars won. Closing it returns to Base, as the defeat
/// menu does.
/// </summary>
public class WinCombatMenu : LoseCombatMenu
{
    public GameObject[] stars;

    public void setWinDetails(int pillageGold, int pillageXp, int numOfStars)
    {
        goldText.text = GameUtil.FormatInteger(pillageGold);
        expOrbText.text = GameUtil.FormatInteger(pillageXp);
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(i < numOfStars);
        }
    }
}
