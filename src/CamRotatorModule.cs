/*
 * Builds a 50-by-50 image button on the object named CompassModule and, on click, asks the camera
 * manager for an animated rotation with arguments 90 and 0.5. Setup needs that object to exist
 * already. UpdateModule then shows the button only while the camera manager is in Basic mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CamRotatorModule : MonoBehaviour, IModule {
    private Button mButton;
    private Image mImg;

    public void Activate() { }

    public void Deactivate() { }

    public bool SetMode(int pMode) { return true; }

    public IEnumerator Setup(List<DataNode> pNode = null) {
        GameObject lGo = new GameObject("Rotator");
        // Layer 5 is Unity's built-in UI layer.
        lGo.layer = 5;
        lGo.transform.SetParent(GameObject.Find("CompassModule").transform);
        mImg = lGo.AddComponent<Image>();
        Sprite lS = Resources.Load<Sprite>("CamRotatorWhite2");
        mImg.sprite = lS;
        mImg.rectTransform.SetParent(lGo.transform);


        mButton = lGo.AddComponent<Button>();

        mButton.targetGraphic = mImg;
        mButton.onClick.AddListener(() => {
            OnClick();
        });

        mImg.rectTransform.localScale = Vector3.one;
        // Anchors and pivot at (1,1) pin the button to its parent's top-right corner, so (-131,
        // -37) moves it left of and below that corner.
        mImg.rectTransform.anchorMin = mImg.rectTransform.anchorMax = mImg.rectTransform.pivot = Vector3.one;
        mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 50);
        mImg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50);
        mImg.rectTransform.anchoredPosition3D = new Vector3(-131, -37, 0);
        yield return null;
    }

    private void OnClick() {
		BaseApplication.GetInstance().CameraMgr.AnimateRotAround(90, 0.5f);
    }

    public void UpdateModule() {
        // Toggling the components, not the GameObject, hides the button and blocks clicks while
        // the object stays active; both fields are null until Setup has run.
        mImg.enabled = BaseApplication.GetInstance().CameraMgr.Mode == CamMode.Basic;
        mButton.enabled = BaseApplication.GetInstance().CameraMgr.Mode == CamMode.Basic;
    }

    public void UpdateLanguage() { }
}
