/*
 * Extends ResourceBar to show energy as value/capacity plus a regen countdown. The countdown is
 * shown only while energy is below capacity and the remaining time is non-negative. Update does
 * nothing until Init has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnergyBar : ResourceBar
{
    [Header("Ui")]
    public Text remainingTimeText;

    [Header("Player Resource")]
    public IntVariable playerEnergyCapacity;
    public IntVariable remainingEnergyRegenTime;

    private int displayEnergyCapacity;
    /// <summary>
    /// Last regen time written to the countdown text; Update redraws only when the shared value
    /// differs from it.
    /// </summary>
    private int displayRemainingEnergyRegenTime;

    private bool isInit = false;

    public override void Init()
    {
        base.Init();
        isInit = true;

        displayEnergyCapacity = 0;
        displayRemainingEnergyRegenTime = 0;
    }

    protected override void UpdateDisplay(int value)
    {
        resourceText.text = string.Format("{0}/{1}", value, playerEnergyCapacity.Value);
    }

    void Update()
    {
        if (isInit)
        {
            if (displayRemainingEnergyRegenTime != remainingEnergyRegenTime.Value)
            {
                // Example: with 90 seconds left and 3/5 energy, the countdown shows; at 5/5 it is
                // hidden even though the timer reads 90.
                if (remainingEnergyRegenTime.Value >= 0 && playerResource.Value < playerEnergyCapacity.Value)
                {
                    remainingTimeText.text = GameUtil.ConvertToHMS(remainingEnergyRegenTime.Value, false, true);
                    remainingTimeText.gameObject.SetActive(true);
                }
                else
                {
                    remainingTimeText.gameObject.SetActive(false);
                }

                displayRemainingEnergyRegenTime = remainingEnergyRegenTime.Value;
            }
        }
    }
}     
