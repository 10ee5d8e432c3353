/*
 * Plays the before-and-after mutation effect. setMonsterInfo prepares both sprites, the background
 * for the old rarity and the result text. setShaderToWhite flashes both sprites with a text shader
 * and switches the background to the new rarity, and setShaderBackToPrev restores the shader and
 * swaps to the new monster. setInactive either skips ahead to the end or, once the info box is
 * showing, closes through mutationEnded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MutateSpecialEffects : MonoBehaviour
{
    private Animator currentAnimator;
    public BaseSceneProperties baseSceneProperties;

    public SpriteRenderer preMonsterSpriteRenderer;
    public SpriteRenderer nextMonsterSpriteRenderer;
    public List<Image> mutationRarityImgs;

    public MutationInfo_one firstInfoBox;
    public RectTransform firstInfoBoxDefaultPos;
    public Text mutationTitle;
    public Text mutationInfo;

    [HideInInspector]
    private Shader shaderGUItext;
    [HideInInspector]
    private Shader prevShader;

    private int newRarity;

    private void Start()
    {
        // The animator is fetched once in Start and used later by setInactive to jump the effect
        // animation.
        currentAnimator = GetComponent<Animator>();
    }

    private void setMutateBg(int rarity)
    {
        foreach (Image img in mutationRarityImgs)
        {
            img.gameObject.SetActive(false);
        }
        // One background is shown per rarity; rarity is 1-based, so rarity 1 uses the first image.
        mutationRarityImgs[(rarity - 1)].gameObject.SetActive(true);
    }

    public void setMonsterInfo(int prevMonsterId, int nextMonsterId, int prevRarity, int newRarity, int monsterCharacteristicId)
    {
        firstInfoBox.gameObject.SetActive(false);
        firstInfoBox.transform.position = firstInfoBoxDefaultPos.position;
        setMutateBg(prevRarity);
        this.newRarity = newRarity;

        MonsterConfig prevMonsterConfig = MonsterCollection.monsterConfigs[prevMonsterId];
        MonsterConfig nextMonsterConfig = MonsterCollection.monsterConfigs[nextMonsterId];

        // reset all sprite renderer transform
        Vector3 resetPos = preMonsterSpriteRenderer.GetComponent<RectTransform>().localPosition;
        // Both renderers get the old renderer's x and z with y set to 0; flying monsters are then
        // moved down to y -150.
        resetPos = new Vector3(resetPos.x, 0, resetPos.z);
        preMonsterSpriteRenderer.GetComponent<RectTransform>().localPosition = resetPos;
        nextMonsterSpriteRenderer.GetComponent<RectTransform>().localPosition = resetPos;

        if (prevMonsterConfig.monsterType == MonsterType.AIR_RANGE)
        {
            RectTransform spriteRect = preMonsterSpriteRenderer.GetComponent<RectTransform>();
            spriteRect.localPosition = new Vector3(spriteRect.localPosition.x, -150f, spriteRect.localPosition.z);
        }

        if (nextMonsterConfig.monsterType == MonsterType.AIR_RANGE)
        {
            RectTransform spriteRect = nextMonsterSpriteRenderer.GetComponent<RectTransform>();
            spriteRect.localPosition = new Vector3(spriteRect.localPosition.x, -150f, spriteRect.localPosition.z);
        }

        gameObject.SetActive(true);

        // The current shader is saved before any swap so setShaderBackToPrev can restore it; only
        // the old sprite is visible at first.
        prevShader = preMonsterSpriteRenderer.sharedMaterial.shader;
        nextMonsterSpriteRenderer.enabled = false;
        preMonsterSpriteRenderer.enabled = true;

        preMonsterSpriteRenderer.gameObject.GetComponent<Animator>().SetInteger("monster_id", prevMonsterId);
        nextMonsterSpriteRenderer.gameObject.GetComponent<Animator>().SetInteger("monster_id", nextMonsterId);

        string mutationResult_monsterSpecies = string.Empty;
        if (prevMonsterId == nextMonsterId)
        {
            mutationResult_monsterSpecies = "Monster species remains the same";
        }
        else
        {
            mutationResult_monsterSpecies = string.Format("Mutated to <color='#{0}'>\"{1}\"</color>", RarityCollection.RarityColor(this.newRarity), nextMonsterConfig.name);
        }

        string mutationResult_rarity = string.Empty;
        if (prevRarity == this.newRarity)
        {
            mutationResult_rarity = "Rarity remains the same";
        }
        else
        {
            mutationResult_rarity = string.Format("Rarity increased to <color='#{0}'>\"{1}\"</color>", RarityCollection.RarityColor(this.newRarity), RarityCollection.rarityConfigs[this.newRarity].name);
        }

        // The three result lines are species, rarity, and the new characteristic name looked up by
        // id.
        mutationInfo.text = string.Format("{0}\n{1}\nType changed to \"{2}\".", mutationResult_monsterSpecies, mutationResult_rarity, MonsterCharacteristicCollection.monsterCharacteristicConfigs[monsterCharacteristicId].name);
    }

    public void setShaderToWhite()
    {
        // Changing sharedMaterial applies the shader to every renderer using that material until
        // it is restored; the background also switches to the new rarity here.
        shaderGUItext = Shader.Find("GUI/Text Shader");
        preMonsterSpriteRenderer.sharedMaterial.shader = shaderGUItext;
        nextMonsterSpriteRenderer.sharedMaterial.shader = shaderGUItext;
        setMutateBg(this.newRarity);
    }

    public void setShaderBackToPrev()
    {
        // Restores the shader saved in setMonsterInfo and swaps visibility to the new monster.
        preMonsterSpriteRenderer.sharedMaterial.shader = prevShader;
        nextMonsterSpriteRenderer.sharedMaterial.shader = prevShader;
        nextMonsterSpriteRenderer.enabled = true;
        preMonsterSpriteRenderer.enabled = false;
    }

    public void setInactive()
    {
        // On the first call, jumps the animation to its end (normalized time 1 on the default
        // layer) and applies both shader steps at once, leaving the new monster on the new rarity
        // background, then shows the info box. A second call ends the effect.
        if (!firstInfoBox.gameObject.activeSelf)
        {
            currentAnimator.Play("MutateSpecialEffectAnim", -1, 1f);
            setShaderToWhite();
            setShaderBackToPrev();
            firstInfoBox.gameObject.SetActive(true);
        }
        else
        {
            mutationEnded();
        }
    }

    public void mutationEnded()
    {
        // Hides the info box and this effect, then notifies MutateMenu.
        firstInfoBox.gameObject.SetActive(false);
        gameObject.SetActive(false);
        baseSceneProperties.baseMenuManager.mutateMenu.onMutateAnimationEnd();
    }
}
