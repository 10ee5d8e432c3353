using UnityEngine;

/// <summary>
/// A screen of the UI. init() sets it up hidden; show and hide activate it and report to its
/// MenuManager, which keeps the stack that the back button closes from the top.
/// </summary>
public class Menu : MonoBehaviour
{
    public MenuManager currentMenuManager;

    [Header("Sub Menus")]
    public SubMenu[] subMenus;

    [HideInInspector]
    public bool canRemoveFromMenuStack = true;

    public virtual void init()
    {
        canRemoveFromMenuStack = true;
        for (int i = 0; i < subMenus.Length; i++)
        {
            subMenus[i].init(this);
        }
        gameObject.SetActive(false);
    }

    public virtual void show()
    {
        gameObject.SetActive(true);
        if (currentMenuManager != null)
        {
            currentMenuManager.OnMenuShow(this);
        }
    }

    public virtual void hide()
    {
        gameObject.SetActive(false);
        if (currentMenuManager != null)
        {
            currentMenuManager.OnMenuHide(this);
        }
    }
}
