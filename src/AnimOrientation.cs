// Direction of UIAnim_Slide: the callers only slide vertically (along y).
public enum AnimOrientation
{
    Vertical
}
