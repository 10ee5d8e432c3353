/*
 * Runs the first-time tutorial: one step counter picks both the instruction shown and the
 * TutorialMenuManager action that runs on the next tap. Each tap runs the action for the current
 * instruction, moves on and shows the next text. Once past the last instruction, it clears the
 * tutorial state and hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The first-time tutorial. Each tap on its next button runs TutorialMenuManager's next step, in
/// order; after the last one the tutorial ends.
/// </summary>
public class AddCaveTutorialMenu : Menu
{
    public Text instructionText;

    private static readonly string[] instructions =
    {
        "Welcome! Your base is empty. Let's look at your first cave.",
        "Add your first cave. The first one is free!",
        "Tap a monster to see its stats.",
        "Mutate a monster to change its species and raise its rarity.",
        "Close the mutate menu and go back up to your buildings.",
        "Collect the Orbs your base generated.",
        "Collect the Gold your base generated.",
        "Fight other players to pillage their resources.",
        "Close the PvP menu. You are ready!"
    };

    private int step;

    public override void init()
    {
        base.init();
        // Back can't dismiss it, so the tutorial only ends through its own last step.
        canRemoveFromMenuStack = false;
    }

    public override void show()
    {
        base.show();
        // Every show restarts from the first instruction.
        step = 0;
        instructionText.text = instructions[step];
    }

    public void OnNextButtonPress()
    {
        TutorialMenuManager tutorialMenuManager = currentMenuManager as TutorialMenuManager;
        // Case n is the action for instructions[n]; the nine cases match the nine instructions.
        switch (step)
        {
            case 0:
                tutorialMenuManager.setBaseSceneCameraToFirstCaveBottom();
                break;
            case 1:
                tutorialMenuManager.addFirstCave();
                break;
            case 2:
                tutorialMenuManager.showFirstMonster();
                break;
            case 3:
                tutorialMenuManager.showMutateMenu();
                break;
            case 4:
                tutorialMenuManager.closeMutateMenu();
                break;
            case 5:
                tutorialMenuManager.collectXp();
                break;
            case 6:
                tutorialMenuManager.collectGold();
                break;
            case 7:
                tutorialMenuManager.pvpButtonPress();
                break;
            case 8:
                tutorialMenuManager.closePvpMenu();
                break;
        }

        step++;
        // After the tap at step 8 (closing the PvP menu), step becomes 9, which equals Length, so
        // the tutorial ends.
        if (step < instructions.Length)
        {
            instructionText.text = instructions[step];
        }
        else
        {
            tutorialMenuManager.currentTutorialState = TutorialState.None;
            hide();
        }
    }
}
