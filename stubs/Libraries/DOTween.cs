// Replacement for the DOTween library's namespace (not the original): the game imports it and uses
// nothing from it. An internal type makes the namespace visible to the game's assembly.
namespace DG.Tweening
{
    internal static class NamespaceMarker { }
}
