// Stand-in for UnityEngine.Canvas and CanvasRenderer: markers, nothing is drawn; a forced update runs the layout.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
            UI.LayoutRebuilder.Rebuild();
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
