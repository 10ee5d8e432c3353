/*
 * Shows or hides a glow: Display switches the background image, the spinning child and this
 * component together, so the glow only spins while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonGlow : MonoBehaviour
{
    public Image buttonGlowBg;
    public Transform glowSpin;

    //============================================================
    // Public Functions
    //============================================================
    public void Display(bool isShow)
    {
        enabled = isShow;
        buttonGlowBg.enabled = isShow;
        glowSpin.gameObject.SetActive(isShow);
    }

    private void Update()
    {
        // Turns the child 0.7 degrees about z each frame, so the speed depends on the frame rate.
        glowSpin.Rotate(Vector3.forward * -0.7f);
    }
}
