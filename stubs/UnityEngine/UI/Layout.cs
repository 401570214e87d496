// Stand-in for UnityEngine.UI's scroll and layout components: no layout engine, the values are held.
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

        // Nothing moves the content here; a new scroll position is kept and reported.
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
