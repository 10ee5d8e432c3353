/*
 * Shows one player resource in a text label and animates increases. SyncResource compares the
 * IntVariable's value with the amount on screen. A rise that has a source transform spawns flying
 * sprites, drawn from a pool of returned ones, and each arriving sprite calls back to tween the
 * label. Any other change updates the label directly, or tweens it when a source is given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class ResourceBar : MonoBehaviour {
    /// <summary>
    /// Each sprite stands for 50 units of resource, with at most 50 sprites per gain.
    /// </summary>
    private const int RESOURCE_AMOUNT_PER_SPRITE = 50;
    private const int MAX_SPRITE = 50;

    [Header("Ui")]
    public Text resourceText;

    [Header("Game world")]
    public ResourceSprite resourceSpritePrefab;

    [Header("Player Resource")]
    public IntVariable playerResource;

    private List<ResourceSprite> resourceSpritePool;
    private int displayAmount;

    public virtual void Init() {
        // Starting at -1 makes the first sync differ from any non-negative value, so the label is
        // written right away without a tween.
        displayAmount = -1;
        resourceSpritePool = new List<ResourceSprite>();
        SyncResource(null);
    }

    public void SyncResource(Transform fromObject) {
        bool fromObjectIsPresent = fromObject != null;
        if (playerResource.Value > displayAmount && fromObjectIsPresent) {
            SpawnResourceSprites(fromObject);
        }
        else {
            UpdateDisplayValue(fromObjectIsPresent);
        }
    }

    private void SpawnResourceSprites(Transform fromObject) {
        // Showing 120 with a value of 300 gives 180/50 = 3.6, rounded up to 4 sprites; a gain of
        // 5000 would give 100, which is capped to 50.
        var spawnCount = Mathf.Min(Mathf.CeilToInt((playerResource.Value - displayAmount) * 1f / RESOURCE_AMOUNT_PER_SPRITE), MAX_SPRITE);

        for (int i = 0; i < spawnCount; i++) {
            ResourceSprite sprite;
            if (resourceSpritePool.Count > 0) {
                sprite = resourceSpritePool[0];
                resourceSpritePool.RemoveAt(0);
            }
            else {
                sprite = Instantiate(resourceSpritePrefab);
            }

            // The sprite is handed this bar; OnReceiveResourceSprite puts it back in the pool.
            sprite.Init(fromObject, this);
        }
    }
    
    private void UpdateDisplayValue(bool isTween) {
        if (displayAmount != playerResource.Value) {
            // Tweens only on an active object; iTween.Stop cancels a running tween so two do not
            // write the label at once.
            if (isTween && gameObject.activeSelf) {
                iTween.Stop(gameObject);
                iTween.ValueTo(gameObject, iTween.Hash(
                    "from", displayAmount,
                    "to", playerResource.Value,
                    "time", 0.4f,
                    "easetype", iTween.EaseType.linear,
                    "onupdate", "UpdateDisplay"));
            }
            else {
                UpdateDisplay(playerResource.Value);
            }
            // displayAmount jumps to the target at once, so later calls compare against the end
            // value even while a tween is still running.
            displayAmount = playerResource.Value;
        }
    }

    protected virtual void UpdateDisplay(int value) {
        resourceText.text = GameUtil.FormatInteger(value);
    }

    public void OnReceiveResourceSprite(ResourceSprite resourceSprite) {
        // The first sprite to arrive starts the tween to the full value; later arrivals find
        // displayAmount already equal and only return to the pool.
        UpdateDisplayValue(true);
        resourceSpritePool.Add(resourceSprite);
    }
}
