// Stand-in for UnityEngine.UI's graphics (Graphic, Image, RawImage, Text): they hold their values and draw nothing.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        private static Material sDefaultMaterial;
        private Material mMaterial;

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // As in Unity: with no material set, the shared default UI material is returned.
        public Material material
        {
            get
            {
                if (mMaterial != null)
                {
                    return mMaterial;
                }
                if (sDefaultMaterial == null)
                {
                    sDefaultMaterial = new Material(Shader.Find("UI/Default"));
                }
                return sDefaultMaterial;
            }
            set { mMaterial = value; }
        }

        /// <summary>
        /// Does nothing here: color, alpha included, stays as it was set. Unity fades the
        /// renderer's alpha over duration.
        /// </summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }

        public void SetAllDirty()
        {
        }

        /// <summary>
        /// Image inherits this empty body, so it never resizes here. Unity's Image sizes itself to
        /// its sprite.
        /// </summary>
        public virtual void SetNativeSize()
        {
        }

        public Rect GetPixelAdjustedRect()
        {
            return rectTransform.rect;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float mFillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return mFillAmount; }
            set { mFillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        // As in Unity: the anchors collapse onto anchorMin and sizeDelta becomes the texture size.
        public override void SetNativeSize()
        {
            if (texture != null)
            {
                rectTransform.anchorMax = rectTransform.anchorMin;
                rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
            }
        }
    }

    public class Text : MaskableGraphic
    {
        private string mText = "";

        public string text
        {
            get { return mText; }
            set { mText = value ?? ""; }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public bool resizeTextForBestFit { get; set; }
    }
}
