/*
 * Adds a 50-pixel toggle button to the top-right of the main canvas, but only when the webcams
 * node has children. The button shows or hides those children in the 3D display. isDisplaying
 * records the toggle state and chooses between the on and off background sprites. The interface
 * methods other than Setup do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class WebcamModule : MonoBehaviour, IModule {

	private Button mButton;
	private Image mImg;
	private bool isDisplaying = false;
	
	public void Activate() {
    }

    public void Deactivate() {
    }

    public bool SetMode(int pMode) {
        return true;
    }

    public IEnumerator Setup(List<DataNode> pNode = null) {

		DataNode lWebcamData = DataManager.GetInstance().GetNode("webcams");
		
		if (lWebcamData != null && lWebcamData.Children.Count > 0) {
			
			// Button in Screen
			GameObject lGo = new GameObject("Webcams");
			lGo.layer = 5;
			
			mImg = lGo.AddComponent<Image>();
			mImg.sprite = Resources.Load<Sprite>("BackgroundWebcam_off");
			mButton = lGo.AddComponent<Button>();
			mButton.targetGraphic = mImg;
			mButton.onClick.AddListener(delegate() { OnClick(); });

			lGo.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
			// Puts the anchors and pivot at the top-right corner of the canvas, so the position
			// below is measured from that corner: 64 px left and 151 px down.
			mImg.rectTransform.anchorMax = mImg.rectTransform.pivot = mImg.rectTransform.anchorMin = Vector3.one;
			mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,50);
			mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50);
			mImg.rectTransform.anchoredPosition3D = new Vector3(-64, -128 - 23, 0);
		}
		yield break;
	}
	
	private void OnClick () {
		
		DataNode lWebcamData = DataManager.GetInstance().GetNode("webcams");
		
		// Without a webcams node, a click changes nothing, including the sprite.
		if (lWebcamData != null) {
			
			// Each click flips the state, and the sprite is reloaded to match it.
			if (!isDisplaying) {
				isDisplaying = true;
				BaseApplication.GetInstance().Disp3D.ShowData (lWebcamData.Children);
				mImg.sprite = Resources.Load<Sprite>("BackgroundWebcam_on");
			} else {
				isDisplaying = false;
                
				BaseApplication.GetInstance().Disp3D.HideData (lWebcamData.Children);

				mImg.sprite = Resources.Load<Sprite>("BackgroundWebcam_off");
			}
		}
		
	}
	
    public void UpdateModule() {
    }
	
	public void UpdateLanguage() {
	}
}
