using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Liste des menus permettant d'ouvrir ou non des menus sur la carte
/// </summary>
public class OpenCloseListMenu : SimpleListMenu
{
    const string cOpenCloseIndicator = "OpenCloseIndicator";

    /// <summary>
    /// Nom du prefab de  breadcrumb
    /// </summary>
    const string cOpenAllButton_Breadcrumb = "OpenAllButton_Breadcrumb";

    /// <summary>
    /// Image représen
    /// </summary>
    const string cOpenImage = "Open";
    const string cCloseImage = "Closed";

    const string cOpenableTag = "open_close";

    /// <summary>
    /// Instance du fake breadcrumb
    /// </summary>
    GameObject fakeBreadcrumb;

    /// <summary>
    /// Ajoute un bouton "Tout ouvrir/fermer" sur le menu
    /// </summary>
    protected override void CreateAllItems()
    {
        // Activates the open/close module before any item is built, so CreateItem can read each
        // entry's open state.
        OpenCloseModule lModule;
        if( BaseApplication.GetModule<OpenCloseModule>(out lModule))
        {
            lModule.Activate();
        }


        // instanciation du prefab
        fakeBreadcrumb = Instantiate(Resources.Load<GameObject>(cOpenAllButton_Breadcrumb));
        Toggle lToggle = fakeBreadcrumb.GetComponentInChildren<Toggle>();
        lToggle.isOn = false;
        lToggle.onValueChanged.AddListener((bool on) =>
        {
            OnToggleClick(on);
        });

        JalrobexMenuManager lMenuMgr = (BaseApplication.GetInstance().MenuMgr as JalrobexMenuManager);

        // Both branches attach the button to the same breadcrumb zone.
        if (CurrentData.Url.StartsWith("/ete/sejourner") || CurrentData.Url.StartsWith("/ete/pratiquer"))
        {
            fakeBreadcrumb.transform.SetParent(lMenuMgr.BreadcrumbsZone);
        }
        else
        {
            fakeBreadcrumb.transform.SetParent(lMenuMgr.BreadcrumbsZone);
        }
        // Base call comes last so the breadcrumb exists before the items are made.
        base.CreateAllItems();
    }

    private void OnToggleClick(bool pValue)
    {
        // Reselecting the list node first keeps the camera and scroll on this list while entries
        // are hidden or shown.
        Select(CurrentData);

        // When on, only entries the module reports as open stay visible; entries with no known
        // state are hidden.
        if (pValue) // ouvrir
        {
            foreach (IMenu lItem in mCurrentItems)
            {
                bool lState = false;
                OpenCloseModule lModule;
                bool lOpenMode;
                if (BaseApplication.GetModule<OpenCloseModule>(out lModule) &&
                    lModule.GetInfoIfExists(lItem.CurrentData.ContentNode["id"].Value, out lOpenMode))
                {
                    lState = lOpenMode;
                    
                }

                lItem.RectTr.gameObject.SetActive( lState);
                if (lItem.CurrentData.MapObject != null)
                {
                    if (lState)
                    {
                        BaseApplication.GetInstance().Disp3D.ShowData(lItem.CurrentData,false,false);
                    }
                    else
                    {
                        BaseApplication.GetInstance().Disp3D.HideData(lItem.CurrentData, false);
                    }
                }
            }
        }
        else // fermer
        {
            // When off, every entry and its map object are shown again whatever their state.
            foreach (IMenu lItem in mCurrentItems)
            {
                lItem.RectTr.gameObject.SetActive(true);
                if (lItem.CurrentData.MapObject != null)
                {
                    lItem.CurrentData.MapObject.Show();
                }

            }
        }
    }

    /// <summary>
    /// Override du CreateItem pour mettre en place le changement de  mode
    /// </summary>
    /// <param name="pNode"></param>
    /// <returns></returns>
    protected override IMenu CreateItem(DataNode pNode)
    {
        IMenu lItem = base.CreateItem(pNode);

        OpenCloseModule lModule;

        // An indicator is added only to nodes tagged open_close and with a known state in the
        // module.
        if (pNode.Behaviour.FunctionsNode[cOpenableTag] != null && BaseApplication.GetModule<OpenCloseModule>(out lModule))
        {
            bool lOpenMode;
            if (lModule.GetInfoIfExists(lItem.CurrentData.ContentNode["id"].Value, out lOpenMode))
            {
                // Formation de l'entitée graphique de représenation du mode
                // La position est arbitrairement choisie
                GameObject lOpenClosePrefab = Resources.Load<GameObject>(cOpenCloseIndicator);
                if (lOpenClosePrefab != null)
                {
                    GameObject lOpenClose = GameObject.Instantiate(lOpenClosePrefab);

                    lOpenClose.transform.SetParent(lItem.RectTr);

                    if (lOpenMode)
                    {
                        lOpenClose.GetComponent<Image>().sprite = Resources.Load<Sprite>(cOpenImage);
                    }
                    else
                    {
                        lOpenClose.GetComponent<Image>().sprite = Resources.Load<Sprite>(cCloseImage);
                    }
                    // Places the indicator 35 units left of the item's anchor.
                    lOpenClose.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-35f, 0f, 0f);
                }
                else
                {
                    Debug.LogError("No prefab named : OpenCloseIndicator");
                }
            }
        }
        return lItem;
    }

    public override IEnumerator OnClose()
    {
        // The breadcrumb lives outside the list hierarchy, so it must be destroyed here or it
        // would outlive the menu.
        Destroy(fakeBreadcrumb);
        return base.OnClose();
    }

    /// <summary>
    /// Surcharge du Select car on arrive du [en haut à  gauche] et on s'en va
    /// en [bas à droite] comme un gros bug [quand on quitte la liste, les boutons clique sé bien]
    /// </summary>
    /// <param name="pNode"></param>
    public override void Select(DataNode pNode)
    {
        base.Select(pNode);

        // Camera moves only for nodes listed in this menu that have a map object.
        if (mCurrentItemsByData.ContainsKey(pNode) && pNode.MapObject != null)
        {
            BaseApplication.GetInstance().CameraMgr.GoTo(pNode.MapObject.GetCamPositionToViewObject(pNode.Url), true, CamMode.Basic);
        }
    }
}
