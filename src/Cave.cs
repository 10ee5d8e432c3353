using UnityEngine;

/// <summary>
/// One row of the base: three points where its monsters live, each with an arrow shown while that
/// monster is chosen for a swap, and borders (triggers tagged "CaveBorder") that turn them round.
/// </summary>
public class Cave : MonoBehaviour
{
    public Transform[] monsterResidePoints;
    public GameObject[] swapArrows;

    [HideInInspector]
    public int caveIndex;

    public void init(int caveIndex)
    {
        this.caveIndex = caveIndex;
        name = "Cave " + caveIndex;
        for (int i = 0; i < swapArrows.Length; i++)
        {
            swapArrows[i].SetActive(false);
        }
    }
}
