/*
 * Forwards the start and end of a drag on this object to the base scene's monster stats menu, as
 * touch down and touch up at the pointer position. It does this only while that menu is active and
 * enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MonsterStatsMenuScrollRect : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public SceneProperties sceneProperties;

    //============================================================
    // Public Functions
    //============================================================
    public void OnBeginDrag(PointerEventData data)
    {
        // sceneProperties must be a BaseSceneProperties. For any other type the as-cast yields
        // null and this member access throws.
        if ((sceneProperties as BaseSceneProperties).baseMenuManager.monsterStatsMenu.isActiveAndEnabled)
        {
            (sceneProperties as BaseSceneProperties).baseMenuManager.monsterStatsMenu.onTouchDown(data.position);
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if ((sceneProperties as BaseSceneProperties).baseMenuManager.monsterStatsMenu.isActiveAndEnabled)
        {
            (sceneProperties as BaseSceneProperties).baseMenuManager.monsterStatsMenu.onTouchUp(data.position);
        }
    }
}
