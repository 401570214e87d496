using UnityEngine;

/// <summary>
/// Turns the object to face the camera's forward direction and shrinks it so it looks no larger
/// than a fixed screen size.
/// </summary>
public class ResizeObjectWithDistance : MonoBehaviour
{
	private Camera cam;

	public float farSizeFactor = 0.4f;

	public void Activate()
	{
		gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public bool SetMode(int pMode)
	{
		return true;
	}

	public void Start()
	{
		cam = BaseApplication.GetInstance().CameraMgr.GetCamera();
	}

	public void Update()
	{
		Vector3 forward = cam.transform.forward;
		// A 44-unit offset along the camera's right axis, used to measure how many pixels that
		// world length covers here.
		Vector3 rightOffset = cam.transform.right * 44f;
		Vector3 lookTarget = transform.position + forward;
		transform.LookAt(lookTarget);
		transform.localScale = Vector3.one;
		Vector3 screenPos = cam.WorldToScreenPoint(transform.position);
		float pixelLength = (cam.WorldToScreenPoint(transform.position + rightOffset) - screenPos).magnitude;
		// Above 11 pixels, scale drops in proportion; for example, 22 pixels gives a scale of 0.5.
		// Below that, the scale stays at 1, so it never grows past 1.
		if (pixelLength > 11f)
		{
			float shrink = Mathf.Max(pixelLength / 11f, 1f);
			transform.localScale = transform.localScale / shrink;
		}
	}
}
