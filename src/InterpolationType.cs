// Easing of the UI animations: Lerp is linear, Berp overshoots the target and settles on it (Mathfx.Berp).
public enum InterpolationType
{
    Lerp,
    Berp
}
