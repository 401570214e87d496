using UnityEngine;

/// <summary>
/// Per-prefab placement: the height above the point and the cable spread used at a route's start or
/// end.
/// </summary>
public class TrackObjectInfos : MonoBehaviour
{
	public float overrideHeight;

	public float overrideWidth;
}
