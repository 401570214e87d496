/*
 * Draws a two-layer compass in the top-right of the main canvas: a fixed circle with an arrow on
 * top that turns with the camera's heading. Setup turns this object into a full-canvas
 * RectTransform, creates both images and caches the camera manager's transform. Update calls
 * UpdateModule each frame, and it copies the camera's yaw into the arrow's z rotation; until Setup
 * has cached the transform it does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CompassModule : MonoBehaviour, IModule {

    private Transform camTransform = null;
	public Image compassMobilePart;
	public Image compassStaticPart;

	public IEnumerator Setup(List<DataNode> pNode = null) {
		
		// Anchors (0,0) to (1,1) with zero offsets stretch this object over the whole canvas,
		// giving both images a full-screen frame to anchor against.
		RectTransform rect = this.gameObject.AddComponent<RectTransform>();
		rect.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
		rect.anchorMin = new Vector2(0, 0);
		rect.anchorMax = new Vector2(1, 1);
		rect.offsetMin = Vector2.zero;
		rect.offsetMax = Vector2.zero;
		rect.transform.localScale = Vector3.one;
		
		compassStaticPart = new GameObject("Background").AddComponent<Image>();
		compassStaticPart.rectTransform.SetParent(rect);
		// Anchored at the top-right corner with a centred pivot, the 128-pixel image has its
		// centre 75 pixels left of and below that corner.
		compassStaticPart.rectTransform.anchorMin = Vector2.one;
		compassStaticPart.rectTransform.anchorMax = Vector2.one;
		compassStaticPart.rectTransform.pivot = Vector2.one * 0.5f;
		compassStaticPart.rectTransform.localScale = Vector3.one;
		compassStaticPart.rectTransform.anchoredPosition3D = new Vector3(- 75, -75 , 0);
		compassStaticPart.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 128   );
		compassStaticPart.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 128);
		compassStaticPart.sprite = Resources.Load<Sprite>(@"compassCompactCircle");
		
		
		// Created after the background, so as the later sibling it draws on top; its identical
		// placement keeps both images on one centre.
		compassMobilePart = new GameObject("Arrow").AddComponent<Image>();
		compassMobilePart.rectTransform.SetParent(rect);
		compassMobilePart.rectTransform.anchorMin = Vector2.one;
		compassMobilePart.rectTransform.anchorMax = Vector2.one;
		compassMobilePart.rectTransform.pivot = Vector2.one * 0.5f;
		compassMobilePart.rectTransform.localScale = Vector3.one;
		compassMobilePart.rectTransform.anchoredPosition3D = new Vector3(- 75, -75 , 0);
		compassMobilePart.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 128  );
		compassMobilePart.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 128);
		compassMobilePart.sprite = Resources.Load<Sprite>(@"compassCompactArrow");
		
		
        camTransform = BaseApplication.GetInstance().CameraMgr.transform;
		yield return null;
	}

	public void Activate() {
		this.gameObject.SetActive(true);
	}

	public void Deactivate() {
		this.gameObject.SetActive(false);
	}

	public bool SetMode(int pMode) {
		return true;
	}

	public void UpdateModule() {
        if (camTransform != null) {
            Vector3 lEulerAngles = compassMobilePart.transform.eulerAngles;
            // Only z changes: camera yaw becomes the arrow's screen roll, so a camera at y = 90
            // turns the arrow 90 degrees counterclockwise.
            lEulerAngles.z = camTransform.eulerAngles.y;
            compassMobilePart.transform.eulerAngles = lEulerAngles;
        }
	}

	void Update() {
	    this.UpdateModule();
	}

	public void UpdateLanguage() {
	}
}
