/*
 * Flashes the assigned sprite renderer green and white five times, 0.1 s per colour, one second in
 * all; StartTween does nothing while a flash is already running, and the renderer ends white.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealedTween : MonoBehaviour
{
    private bool isTweenActive;
    private Color healedColor = Color.green;
    public SpriteRenderer currentSpriteRenderer;

    public void StartTween()
    {
        if (!isTweenActive)
        {
            isTweenActive = true;
            StartCoroutine(healedCoroutine());
        }
    }

    IEnumerator healedCoroutine()
    {
        for (int i = 0; i < 5; ++i)
        {
            currentSpriteRenderer.color = healedColor;
            yield return new WaitForSeconds(0.1f);
            currentSpriteRenderer.color = Color.white;
            yield return new WaitForSeconds(0.1f);
        }
        isTweenActive = false;
    }
}
