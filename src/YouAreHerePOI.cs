/*
 * Places a marker at the configured GPS position, converted to world coordinates, and turns it
 * each frame to face along the camera's view direction. Setup must run first. It fetches the
 * camera used by the frame update, creates the Here mesh as a child, and styles the mesh's
 * material from the YouAreHere style, which UpdateLanguage reapplies. SetMode does nothing.
 */
using System.Collections;
using UnityEngine;

public class YouAreHerePOI : MonoBehaviour, IModule {
	
	public float farSizeFactor = .4f;
	private Camera cam;
	public Vector3 WorldCoordinates { get; private set; }
	
	public void Activate () {
		gameObject.SetActive(true);
	}
	
	public void Deactivate () {
		gameObject.SetActive(false);
	}
	
	public bool SetMode (int pMode) {
		
		return true;
	}
	
	public IEnumerator Setup(System.Collections.Generic.List<DataNode> pNode = null) {
		cam = BaseApplication.GetInstance().CameraMgr.GetCamera();
		
		GameObject lMark = null;
		lMark = Instantiate(Resources.Load<GameObject>("Here"));
		lMark.transform.SetParent(transform);
		lMark.transform.position = new Vector3(0, 352, 0);
		// Scaled by the screen width relative to a 1920-pixel-wide display.
		lMark.transform.localScale = new Vector3(260, 705, 260) * (Screen.width / 1920f);
		
		
        Material lMat = lMark.transform.GetComponent<MeshRenderer>().material;
		ContentStyle.ApplyOnMat (Style.GetStyle ("YouAreHere"), ref lMat);
        
		WorldCoordinates = transform.position = BaseApplication.GetInstance().CoordSystem.GPSToWorld (ConfigurationManager.TabCoord);
		yield break;
	}
	
	public void UpdateModule() {
		
		Vector3 lCamLookDir = cam.transform.forward;
		Vector3 lCamRightDir = cam.transform.right * 44;
		
		Vector3 lPoint = transform.position + lCamLookDir;
		transform.LookAt(new Vector3(lPoint.x, lPoint.y, lPoint.z));
		
		// Reset every frame so the screen measurement below starts from the unscaled size.
		transform.localScale = Vector3.one;
		
		Vector3 markScreenLoc = cam.WorldToScreenPoint (transform.position);
		
		// The number of pixels spanned on screen by 44 world units along the camera's right axis.
		float lPixAt1MUp = (cam.WorldToScreenPoint (transform.position + lCamRightDir) - markScreenLoc).magnitude;
		
		// Shrinks the marker so that this span stays near 11 px. At 33 px the ratio is 3, and on a
		// 1920-pixel-wide screen the scale becomes 1/3. At 11 px or fewer the scale stays at 1.
		if (lPixAt1MUp > 11) {
			float lRatio = Mathf.Max(lPixAt1MUp / 11f, 1);
			// Screen-width ratio again, relative to 1920 px.
			transform.localScale *= (Screen.width / 1920f);
			transform.localScale = transform.localScale / lRatio;
		}
	}
	
	// MonoBehaviour
	private void Update () {
		UpdateModule();
	}
	
	public void UpdateLanguage() {
		Style lStyle = Style.GetStyle ("YouAreHere");
        Material lMat = transform.GetComponentInChildren<MeshRenderer>().material;
		ContentStyle.ApplyOnMat (lStyle, ref lMat);
	}

}
