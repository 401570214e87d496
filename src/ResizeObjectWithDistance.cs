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
		base.gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		base.gameObject.SetActive(false);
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
		Vector3 vector = cam.transform.right * 44f;
		Vector3 vector2 = base.transform.position + forward;
		base.transform.LookAt(new Vector3(vector2.x, vector2.y, vector2.z));
		base.transform.localScale = new Vector3(1f, 1f, 1f);
		Vector3 vector3 = cam.WorldToScreenPoint(base.transform.position);
		float magnitude = (cam.WorldToScreenPoint(base.transform.position + vector) - vector3).magnitude;
		// Above 11 pixels, scale drops in proportion; for example, 22 pixels gives a scale of 0.5.
		// Below that, the scale stays at 1, so it never grows past 1.
		if (magnitude > 11f)
		{
			float d = Mathf.Max(magnitude / 11f, 1f);
			base.transform.localScale = base.transform.localScale / d;
		}
	}
}
