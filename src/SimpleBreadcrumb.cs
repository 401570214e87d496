/*
 * A text-only breadcrumb entry. Init parents it, colours its title and background from the node's
 * breadcrumb style, and starts it at zero height. OnOpen grows it to 60 over about 0.31 s, OnClose
 * shrinks it over 0.3 s and then destroys it, and a click navigates the menu manager to the node's
 * Url. Init must run first, because both coroutines use the RectTr it sets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimpleBreadcrumb : MonoBehaviour, IMenu {

	protected Text mTitle;
	protected Image mBackground;
	
	public RectTransform RectTr {
        get;
        set;
    }
	
	public DataNode CurrentData {
        get; set;
    }

    public bool IsPopup {
        get; set;
    }
	
    public bool IsSelected {
        get; set;
    }

	public void Init (DataNode pDesc, Transform pParent) {
		// Calling Init again with the same node returns here, so the Button and its listener are
		// added only once for that node.
		if (pDesc == CurrentData)
			return;
		
		CurrentData = pDesc;
		
			gameObject.AddComponent<Button>().onClick.AddListener(delegate() { OnClick(); });
		
		RectTr = GetComponent <RectTransform>();
		RectTr.SetParent(pParent);
		RectTr.localScale = Vector3.one;
		RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
		
		mTitle = transform.Find("Title").GetComponent<Text>();
		mBackground = GetComponent<Image>();
        mTitle.text = pDesc.Name;
		mTitle.color = pDesc.Behaviour.BreadcrumbStyle.GetColor("fg-color", true);
        mBackground.color = pDesc.Behaviour.BreadcrumbStyle.GetColor("color", true);
		
	}
	
	public IEnumerator OnOpen () {
		
		float lTime = 0;
		float lStartTime = Time.time;
			
		while (lTime <= 1.0f) {
			// For example, 0.155 s after the start lTime is 0.5 and the height is 30. The loop
			// ends once lTime passes 1.
			lTime = (Time.time - lStartTime) / 0.31f;
			RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp (0, 60, lTime));
			yield return null;
		}
		
		RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
		
	}
	
	public IEnumerator OnClose () {
		
		float lTime = 0;
		float lStartTime = Time.time;
			
		while (lTime <= 1.0f) {
			lTime = (Time.time - lStartTime) / 0.3f;
			RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Lerp (60, 0, lTime));
			yield return null;
		}
		
		// Fixes the final height at 0 before the object is destroyed, regardless of the last
		// frame's timing.
		RectTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
		Destroy (gameObject);
	}
	
	public void Select(DataNode pNode) {
    }

    public void Deselect(DataNode pNode) {
    }
	
	private void OnClick () {
		// Navigates by the node's Url rather than by the node object.
		BaseApplication.GetInstance().MenuMgr.NavigateTo (CurrentData.Url); 
	}
}
