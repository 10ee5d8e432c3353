// Engine stand-in (not Unity): the drag handler interfaces and their event data.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.Analytics
{
    // The game imports this namespace and uses nothing from it.
    internal static class AnalyticsNamespace { }
}
