/*
 * Maps rarity levels 1 to 5 to fixed display settings: a name, a colour, a frame texture path and
 * a glow trigger name. The table is built in code rather than loaded from JSON. RarityColor turns
 * a level's colour into a hex string and falls back to white for levels outside the table.
 */
using System.Collections.Generic;
using UnityEngine;

public class RarityConfig
{
    public string name;
    public Color color;
    public string frameUrl;
    public string rarityGlowTriggerName;
    public int mutateRarityUpFailLimit;

    public RarityConfig(string name, Color color, string frameUrl, string rarityGlowTriggerName)
    {
        this.name = name;
        this.color = color;
        this.frameUrl = frameUrl;
        this.rarityGlowTriggerName = rarityGlowTriggerName;
        // Every entry in the table starts with a limit of 0; the constructor offers no way to set
        // it.
        this.mutateRarityUpFailLimit = 0;
    }
}

public class RarityCollection
{
    public static Dictionary<int, RarityConfig> rarityConfigs = new Dictionary<int, RarityConfig>
    {
        {1, new RarityConfig("Common", new Color32(255, 255, 255, 255), "Textures/RarityPortraits/common", "common")}, 
        {2, new RarityConfig("Uncommon", new Color32(30, 255, 0, 255), "Textures/RarityPortraits/uncommon", "uncommon")}, 
        {3, new RarityConfig("Rare", new Color32(0, 112, 255, 255), "Textures/RarityPortraits/rare", "rare")}, 
        {4, new RarityConfig("Epic", new Color32(163, 53, 238, 255), "Textures/RarityPortraits/epic", "epic")}, 
        {5, new RarityConfig("Legendary", new Color32(255, 128, 0, 255), "Textures/RarityPortraits/legendary", "legendary")}
    };

    public static string RarityColor(int rarity)
    {
        // ToHtmlStringRGB gives six hex digits without alpha, so rarity 3 yields "0070FF" and an
        // unknown rarity yields "FFFFFF".
        return rarityConfigs.ContainsKey(rarity) ? ColorUtility.ToHtmlStringRGB(rarityConfigs[rarity].color) : ColorUtility.ToHtmlStringRGB(Color.white);
    }
}
