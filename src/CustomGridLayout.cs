using UnityEngine.UI;

// The grid of the sheets' info blocks; the sheets set its constraintCount (columns).
public class CustomGridLayout : GridLayoutGroup
{
}
