// Stand-in for UnityEngine.UI's scroll and layout components: vertical layout groups and content size fitters,
// as the kiosk's lists, sheets and breadcrumbs use them; a drag scrolls a scroll view's content; other values are held.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 mNormalizedPosition = new Vector2(0f, 1f);

        public RectTransform content { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        // A finger dragged up by delta pixels moves the content up as far as it overflows the view (its top
        // anchored at the view's top), and reports the new position (1 at the top, 0 at the bottom).
        internal void Drag(float delta)
        {
            if (content == null)
            {
                return;
            }
            float overflow = Mathf.Max(0f, content.rect.height - ((RectTransform)transform).rect.height);
            float y = Mathf.Clamp(content.anchoredPosition.y + delta, 0f, overflow);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, y);
            verticalNormalizedPosition = overflow > 0f ? 1f - y / overflow : 1f;
        }

        // A position set by the code is kept and reported; it doesn't move the content.
        public float verticalNormalizedPosition
        {
            get { return mNormalizedPosition.y; }
            set
            {
                if (mNormalizedPosition.y != value)
                {
                    mNormalizedPosition = new Vector2(mNormalizedPosition.x, value);
                    onValueChanged.Invoke(mNormalizedPosition);
                }
            }
        }
    }

    // Stacks its active children from its top left, in order, each as high as its LayoutElement's preferred height
    // or its own rect, spacing between them (the child widths are not driven).
    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing { get; set; }
    }

    // With a vertical layout group on the same object: the object becomes as high as what the group stacks.
    public class ContentSizeFitter : MonoBehaviour
    {
    }

    // Unity's layout rebuild, before the canvases are drawn (after LateUpdate) and on Canvas.ForceUpdateCanvases:
    // the inner groups first.
    internal static class LayoutRebuilder
    {
        internal static void Rebuild()
        {
            foreach (GameObject g in GameObject.s_Scene.ToArray())
            {
                if (!g.m_Destroyed && g.transform.m_Parent == null && g.activeInHierarchy && g.GetComponent<Canvas>() != null)
                {
                    Arrange(g.transform);
                }
            }
        }

        static void Arrange(Transform t)
        {
            RectTransform[] items = t.m_Children.Where(c => c.gameObject.m_Active).OfType<RectTransform>().ToArray();
            foreach (RectTransform c in items)
            {
                Arrange(c);
            }
            VerticalLayoutGroup group = t.GetComponent<VerticalLayoutGroup>();
            if (group == null)
            {
                return;
            }
            foreach (RectTransform c in items)
            {
                LayoutElement e = c.GetComponent<LayoutElement>();
                if (e != null && e.preferredHeight >= 0f)
                {
                    c.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, e.preferredHeight);
                }
            }
            RectTransform r = (RectTransform)t;
            if (t.GetComponent<ContentSizeFitter>() != null)
            {
                r.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, items.Sum(c => c.rect.height) + group.spacing * Mathf.Max(0, items.Length - 1));
            }
            float top = r.rect.yMax;
            foreach (RectTransform c in items)
            {
                c.localPosition = new Vector3(r.rect.xMin - c.rect.xMin, top - c.rect.yMax, c.localPosition.z);
                top -= c.rect.height + group.spacing;
            }
        }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public int constraintCount { get; set; } = 2;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
