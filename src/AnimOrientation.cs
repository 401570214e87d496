// Direction of UIAnim_Slide: Vertical moves along y, Horizontal along x.
public enum AnimOrientation
{
    Horizontal,
    Vertical
}
