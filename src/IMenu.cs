using System.Collections;
using UnityEngine;

// A menu page, popup, breadcrumb or list item bound to one DataNode; the menu manager and the lists
// build it with Init, animate it with OnOpen/OnClose (as coroutines) and highlight it with Select/Deselect.
public interface IMenu
{
    DataNode CurrentData { get; set; }
    RectTransform RectTr { get; }
    bool IsPopup { get; }
    void Init(DataNode pData, Transform pParent);
    void Select(DataNode pNode);
    void Deselect(DataNode pNode);
    IEnumerator OnOpen();
    IEnumerator OnClose();
}
