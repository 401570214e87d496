/*
 * Sizes this panel to fill what remains of 980 units after the tabs (60 when shown), the
 * breadcrumb and the scroll content. For example, tabs shown, breadcrumb 40 and content 500 give
 * 380. The result can go negative.
 */
using UnityEngine;
using UnityEngine.UI;

public class WhiteZone : MonoBehaviour {
	public ScrollRect ScrollView;
	public RectTransform BreadcrumbZone;
    public RectTransform Onglets;

	public void UpdateHeight () {

		int h = 980;
		if (Onglets.gameObject.activeSelf) {
			h -= 60;
		}
        h -= (int)BreadcrumbZone.sizeDelta.y;
		h -= (int)ScrollView.content.sizeDelta.y;

        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
	}

}
