/*
 * Always-present resource header: it initializes the gold, xp and gem bars and the energy bar,
 * then shows itself.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class ResourceMenu : Menu {
    public ResourceBar goldResourceBar;
    public ResourceBar xpResourceBar;
    public ResourceBar gemResourceBar;
    public EnergyBar energyBar;

    public IntVariable generatedGold;
    public IntVariable generatedGoldCapacity;
    public IntVariable generatedExpOrb;
    public IntVariable generatedExpOrbCapacity;

    public override void init() {
        base.init();
        // Keeps this menu from being removed from the menu stack.
        canRemoveFromMenuStack = false;
        
        goldResourceBar.Init();
        xpResourceBar.Init();
        gemResourceBar.Init();
        energyBar.Init();
        
        show();
    }
}
