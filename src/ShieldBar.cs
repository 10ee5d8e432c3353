/*
 * Shows the remaining shield time as hour-minute-second text, or an empty text while the player's
 * shield is not active. updateMethod rewrites the text only when the remainingShieldTime value
 * differs from the last one shown, and does nothing until Init has been called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ShieldBar : MonoBehaviour
{
    [Header("Ui")]
    public Text shieldTimeText;

    [Header("Player Resource")]
    public IntVariable remainingShieldTime;

    // own locals
    private int displayRemainingShieldTime;
    private bool isInit;

    public void Init()
    {
        isInit = true;
        // Starting at 0 means a first value of 0 is not written: the text keeps its current
        // content until the value changes.
        displayRemainingShieldTime = 0;
    }

    public void updateMethod()
    {
        // make sure we are init first
        if (isInit == false)
        {
            return;
        }

        // update when we have a new updated value
        if (displayRemainingShieldTime != remainingShieldTime.Value)
        {
            // The shield state is read only when the time value changes, not on every call.
            if (GameState.me.IsShieldActive() == true)
            {
                shieldTimeText.text = GameUtil.ConvertToHMS(remainingShieldTime.Value, false, true);
            }

            else
            {
                shieldTimeText.text = string.Empty;
            }

            displayRemainingShieldTime = remainingShieldTime.Value;
        }
    }
}
