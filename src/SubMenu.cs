/// <summary>
/// A menu inside another menu's prefab. The menu that holds it initialises it and lends it its
/// MenuManager.
/// </summary>
public class SubMenu : Menu
{
    public void init(Menu parentMenu)
    {
        currentMenuManager = parentMenu.currentMenuManager;
        init();
    }
}
