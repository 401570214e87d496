// Stand-in for UnityEngine.RectTransform and RectTransformUtility: Unity's anchor geometry, computed from the parent rect.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        float m_Z;

        internal RectTransform()
        {
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, m_Z); }
            set
            {
                anchoredPosition = value;
                m_Z = value.z;
            }
        }

        // A root canvas (screen space overlay) covers the screen, its pivot at the screen's centre.
        bool IsScreen => m_Parent == null && m_GameObject.GetComponent<Canvas>() != null;

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : default;

        Vector2 Size
        {
            get
            {
                // Every root object with a Canvas is sized to the screen here, whatever its render
                // mode; in Unity a world-space canvas keeps its own sizeDelta instead.
                if (IsScreen)
                {
                    return new Vector2(Screen.width, Screen.height);
                }
                Rect p = ParentRect;
                return new Vector2(p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 s = Size;
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        // Where anchoredPosition is measured from: between the anchors, placed by the pivot.
        Vector2 AnchorRef
        {
            get
            {
                Rect p = ParentRect;
                return new Vector2(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                    p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        internal override Vector3 LocalPos
        {
            get
            {
                if (IsScreen)
                {
                    return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                }
                Vector2 r = AnchorRef + anchoredPosition;
                return new Vector3(r.x, r.y, m_Z);
            }
            set
            {
                if (!IsScreen)
                {
                    anchoredPosition = (Vector2)value - AnchorRef;
                    m_Z = value.z;
                }
            }
        }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            RectTransform r = (RectTransform)src;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            anchoredPosition = r.anchoredPosition;
            sizeDelta = r.sizeDelta;
            pivot = r.pivot;
            m_Z = r.m_Z;
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect;
            Vector2 d = sizeDelta;
            if (axis == Axis.Horizontal)
            {
                d.x = size - p.width * (anchorMax.x - anchorMin.x);
            }
            else
            {
                d.y = size - p.height * (anchorMax.y - anchorMin.y);
            }
            sizeDelta = d;
        }
    }

    public static class RectTransformUtility
    {
        // Screen space overlay only: the screen point is taken on the rect's plane in world (= screen) space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is ignored and the result is always true; Unity, given a camera, casts a ray
            // through the point onto the rect's plane and gives false when the ray misses it.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }
    }
}
