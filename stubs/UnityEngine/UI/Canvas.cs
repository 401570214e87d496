// Stand-in for UnityEngine.Canvas and CanvasRenderer: markers, nothing is drawn.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
