/*
 * Flashes the assigned sprite renderer between a red tint and white five times, 0.1 s per colour,
 * one second in all; calls to StartTween while a flash is running are ignored, so hits do not
 * stack flashes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DamagedTween : MonoBehaviour
{
    private bool isTweenActive;
    private Color damagedColor = new Color32(255, 99, 99, 255);
    public SpriteRenderer currentSpriteRenderer;

    public void StartTween()
    {
        if (!isTweenActive)
        {
            isTweenActive = true;
            StartCoroutine(damagedCoroutine());
        }
    }

    IEnumerator damagedCoroutine()
    {
        for (int i = 0; i < 5; ++i) {
            currentSpriteRenderer.color = damagedColor;
            yield return new WaitForSeconds(0.1f);
            currentSpriteRenderer.color = Color.white;
            yield return new WaitForSeconds(0.1f);
        }
        isTweenActive = false;
    }
}
