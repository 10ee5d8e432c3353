/*
 * One tile of the monster dex grid. init fills in the index label and portrait, checkRegistered
 * turns the tile white and clickable, and a press asks the dex menu to open the showcase for this
 * tile's index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MonDexItem : MonoBehaviour {

    public int currentMonIndex;
    public BaseSceneProperties baseSceneProperties;
    
    public Image monsterProfileSprite;
    public Text monsterIndexNumberText;

    public Button button;
    
    public void init(int index, Sprite portraitSprite)
    {
        // The Button is fetched from this object at init, replacing any value set in the
        // inspector.
        button = GetComponent<Button>();
        currentMonIndex = index;
        
        monsterIndexNumberText.text = "#" + index.ToString();
        monsterProfileSprite.sprite = portraitSprite;

    }

    public void checkRegistered(int index)
    {
        monsterProfileSprite.color = Color.white;
        button.interactable = true;
    }

    public void onPress()
    {
        baseSceneProperties.baseMenuManager.monDexMenu.showMondexShowcase(currentMonIndex);
    }
}
