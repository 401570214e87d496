/*
 * Drives a two-panel menu interface over a 3D map: URL strings are resolved to DataNode entries,
 * and each navigation opens, reuses or closes IMenu objects built from the node's templates. URLs
 * starting with "/ete/sejourner" or "/hiver/sejourner" go to the séjourner panel, which has its
 * own scroll area, menu list, breadcrumb set and SejournerURL; every other URL goes to the main
 * panel and CurrentUrl. NavigateTo starts the NavigatingTo coroutine, which HandleAccueil may end
 * early for the home URL "/", and which calls UdpateBreadcrumb to diff the breadcrumb rows. Update
 * resizes the visible panel and sends the UI home after idle time. Map clicks become navigation
 * through OnTouchClick and ZoneSelection, and Setup applies styles and season rules using the
 * references cached in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// JalrobexMenuManager
/// </summary>
public class JalrobexMenuManager : MenuManager
{
    #region LOCAL VARIABLES

    /// <summary>
    /// Backing field for the séjourner URL last opened in a non-popup menu; it is reset to "" in
    /// Awake and on the home URL, and tab clicks and the back button read it.
    /// </summary>
    private string _SejournerURL;
    /// <summary>
    /// SejournerURL
    /// </summary>
    public string SejournerURL
    {
        get { return _SejournerURL; }
        private set { _SejournerURL = value; LastChangedURL = value; }
    }

    public string defaultUrl = "/";
    private string _CurrentUrl;
    /// <summary>
    /// CurrentUrl
    /// </summary>
    public string CurrentUrl
    {
        get { return _CurrentUrl; }
        private set { _CurrentUrl = value; LastChangedURL = value; }
    }

    /// <summary>
    /// Holds whichever of SejournerURL and CurrentUrl was assigned last, resets to "" included,
    /// because both setters write it as well.
    /// </summary>
    public string LastChangedURL { get; private set; }

    private TabControl tabCtrl;
    private GameObject accueil;
    private GameObject tabs;
    private GameObject navigation;
    private Image startButton;

    /// <summary>
    /// scrollDynamicPart the scrollRect of the zone in the UI on right that contains the navigation
    /// </summary>
    private ScrollRect scrollDynamicPart;
    /// <summary>
    /// scrollDynamicPart_Sejourner the scrollRect of the zone in the sejourner UI on right that contains the navigation
    /// </summary>
    private ScrollRect scrollDynamicPart_Sejourner;
    public Transform BreadcrumbsZone { get; private set; }
    public Transform BreadcrumbsZone_Sejourner { get; private set; }
    private Image Logo;
    private Image Credits;
    private Image VIP;
    private Button PartenaireButton;
    private RectTransform SeasonToggl;

    /// <summary>
    /// True while a NavigatingTo coroutine runs; NavigateTo drops any request made meanwhile, so
    /// every exit path of the coroutine must set it back to false or navigation stops for good.
    /// </summary>
    private bool navigating;
    /// <summary>
    /// Open main-panel menus. Non-popup lists are appended after their OnOpen finishes and popups
    /// are inserted at index 0, so the last element is the list that receives Select calls;
    /// currentsSejournerMenu keeps the same order for the séjourner panel.
    /// </summary>
    private List<IMenu> currentsMenu = new List<IMenu>();
    private List<IMenu> currentsSejournerMenu = new List<IMenu>();
    /// <summary>
    /// Starts at float.MaxValue so Time.time minus it is negative and the idle timeout cannot fire
    /// before the first touch or mouse press is seen.
    /// </summary>
    private float mLastInteractionTime = float.MaxValue;
    /// <summary>
    /// Breadcrumb menus of the main panel keyed by their node, with mBreadcrumbs_Sejourner doing
    /// the same for the séjourner panel; UdpateBreadcrumb keeps entries whose node is still on the
    /// path and closes the rest.
    /// </summary>
    private Dictionary<DataNode, IMenu> mBreadcrumbs = new Dictionary<DataNode, IMenu>();
    private Dictionary<DataNode, IMenu> mBreadcrumbs_Sejourner = new Dictionary<DataNode, IMenu>();

    /// <summary>
    /// last click interaction is paly sejourner UI or not
    /// </summary>
    private bool mIsSejournerLastSelected = false;
    #endregion

    // Awake is called when the script instance is being loaded.
    private void Awake()
    {
        // Going through the property setters also clears LastChangedURL. SejournerURL must be ""
        // rather than null, because NavigatingTo splits it whenever the main panel opens a list.
        LastChangedURL = "";
        SejournerURL = "";

        Debug.Log("Awake MenuMgr");
        // Every child path here must exist: Transform.Find returns null for a missing path, and
        // the chained gameObject or GetComponent call then throws, leaving the later fields unset.
        accueil = transform.Find("Accueil").gameObject;
        tabs = transform.Find("Onglets").gameObject;
        tabCtrl = tabs.GetComponent<TabControl>();
        navigation = transform.Find("BoutonsNavigation").gameObject;
        startButton = transform.Find("Accueil/Demarrer").GetComponent<Image>();
        scrollDynamicPart = transform.Find("DynamicZone").GetComponentInChildren<ScrollRect>();
        scrollDynamicPart_Sejourner = transform.Find("DynamicZone_Sejourner").GetComponentInChildren<ScrollRect>();
        BreadcrumbsZone = transform.Find("BreadcrumbZone");
        BreadcrumbsZone_Sejourner = transform.Find("BreadcrumbZone_Sejourner");
        Logo = transform.Find("Accueil/Logo").GetComponent<Image>();
        Credits = transform.Find("Accueil/Credits").GetComponent<Image>();
        VIP = transform.Find("Accueil/VIP").GetComponent<Image>();
        PartenaireButton = transform.Find("Accueil/Partenaires").GetComponent<Button>();
        SeasonToggl = transform.Find("Accueil/SeasonToggle").GetComponent<RectTransform>();
    }

    /// <summary>
    /// Needs the child references cached in Awake. It wires the home and navigation buttons,
    /// applies the "main" style, then names the tabs and picks the season from which season nodes
    /// have children.
    /// </summary>
    public override void Setup()
    {
        Debug.Log("Setup MenuManager");
        //initialize current url to empty url
        CurrentUrl = "";
        //Listener for main menu buttons
        accueil.transform.Find("Demarrer").GetComponent<Button>().onClick.AddListener(() => OnStartClick());
        // Home and Start go through BaseApplication's MenuMgr rather than calling this instance
        // directly; Back calls BackButtonPressed here.
        navigation.transform.Find("HomeButton").GetComponent<Button>().onClick.AddListener(() => BaseApplication.GetInstance().MenuMgr.NavigateTo("/"));
        navigation.transform.Find("BackButton").GetComponent<Button>().onClick.AddListener(() => BackButtonPressed());

        //Gestion du style
        Style lStyle = Style.GetStyle("main");
        Logo.sprite = lStyle.GetSprite("logo", true);
        Sprite lPartenaires = lStyle.GetSprite("partenaire", true);
        // Without a partners sprite the partners button is hidden and Credits keeps its current
        // sprite.
        if (lPartenaires != null)
        {
            Credits.sprite = lPartenaires;
        }
        else
        {
            PartenaireButton.gameObject.SetActive(false);
        }
        VIP.sprite = lStyle.GetSprite("vip", true);
        PartenaireButton.GetComponent<Image>().color = lStyle.GetColor("partners-color", true);
        if (lStyle.InfoExist("partners_fg-color"))
        {
            PartenaireButton.GetComponentInChildren<Text>(true).color = lStyle.GetColor("partners_fg-color", true);
        }
        else
        {
            // The fallback text colour is the RGB inverse of the partners colour with alpha 1,
            // e.g. a background of (0.2, 0.6, 1.0) gives text (0.8, 0.4, 0.0).
            PartenaireButton.GetComponentInChildren<Text>(true).color = new Color(1 - lStyle.GetColor("partners-color", true).r, 1 - lStyle.GetColor("partners-color", true).g, 1 - lStyle.GetColor("partners-color", true).b);
        }
        if (startButton != null)
        {
            startButton.color = lStyle.GetColor("start-color", true);
        }
        Image lImg = navigation.transform.Find("HomeButton/Image").GetComponent<Image>();
        lImg.sprite = lStyle.GetSprite("home-icon", true);
        lImg.color = lStyle.GetColor("home-color", true);
        lImg = navigation.transform.Find("BackButton/Image").GetComponent<Image>();
        lImg.sprite = lStyle.GetSprite("back-icon", true);
        lImg.color = lStyle.GetColor("back-color", true);

        // These flags give the winter node names priority on the tab buttons; the summer names
        // below are written only where the matching winter node was not found.
        bool lPratNameSet = false;
        bool lSejNameSet = false;
        DataNode lNodePratHiv = DataManager.GetInstance().GetNode("pratiquer_hiver");
        DataNode lNodeSejoHiv = DataManager.GetInstance().GetNode("sejourner_hiver");
        TabControl lTabCtrl = tabs.GetComponent<TabControl>();
        if (lNodePratHiv != null)
        {
            lTabCtrl.pratButton.GetComponentInChildren<Text>().text = lNodePratHiv.Name;
            lPratNameSet = true;
        }
        if (lNodeSejoHiv != null)
        {
            lTabCtrl.sejButton.GetComponentInChildren<Text>().text = lNodeSejoHiv.Name;
            lSejNameSet = true;
        }

        //Suppression automatique des onglets si un seul choix pour la saison
        if ((lNodePratHiv != null && lNodePratHiv.Children.Count == 0) || lNodePratHiv == null)
        {
            // Winter counts as empty when each winter node is missing or has no children; the app
            // is then forced to summer, the world mode is set to 2 and the season toggle is
            // destroyed.
            if ((lNodeSejoHiv != null && lNodeSejoHiv.Children.Count == 0) || lNodeSejoHiv == null)
            {
                Season.saison = SeasonEnum.SUMMER;
                BaseApplication.GetInstance().WorldMng.SetMode(2);
                Destroy(SeasonToggl.gameObject);
            }
        }

        DataNode lNodePratEte = DataManager.GetInstance().GetNode("pratiquer_ete");
        DataNode lNodeSejoEte = DataManager.GetInstance().GetNode("sejourner_ete");
        // Summer counts as empty only when both summer nodes exist and have no children; this
        // forces winter and world mode 3. A missing summer node does not lead here.
        if (lNodePratEte != null && lNodePratEte.Children.Count == 0 && lNodeSejoEte != null && lNodeSejoEte.Children.Count == 0)
        {
            Season.saison = SeasonEnum.WINTER;
            BaseApplication.GetInstance().WorldMng.SetMode(3);
            Destroy(SeasonToggl.gameObject);
        }
        else if ((lNodeSejoEte != null && lNodeSejoEte.Children.Count == 0) || lNodeSejoEte == null)
        {
            // Otherwise, when the summer séjourner node is missing or empty, the whole tab control
            // is hidden, whatever the winter séjourner node holds.
            lTabCtrl.gameObject.SetActive(false);
        }

        if (!lPratNameSet && lNodePratEte != null)
        {
            lTabCtrl.pratButton.GetComponentInChildren<Text>().text = lNodePratEte.Name;
        }
        if (!lSejNameSet && lNodeSejoEte != null)
        {
            lTabCtrl.sejButton.GetComponentInChildren<Text>().text = lNodeSejoEte.Name;
        }


    }

    /// <summary>
    /// callback call when main UI button pressed to navigate to pratiquer (with season check)
    /// </summary>
    private void OnStartClick()
    {
        // Seasons other than SUMMER and WINTER fall through the switch, and the click does
        // nothing.
        switch (Season.saison)
        {
            case SeasonEnum.SUMMER:
                BaseApplication.GetInstance().MenuMgr.NavigateTo("/ete/pratiquer_ete/");
                break;
            case SeasonEnum.WINTER:
                BaseApplication.GetInstance().MenuMgr.NavigateTo("/hiver/pratiquer_hiver/");
                break;
        }
    }

    public override void NavigateTo(DataNode pNode)
    {
        // The node's Url is passed on unchanged; a null node throws here before any navigation
        // starts.
        this.NavigateTo(pNode.Url);
    }

    public override void NavigateTo(string url)
    {
        // Requests that arrive while a navigation runs are dropped, not queued; NavigatingTo
        // clears the flag itself.
        if (!navigating)
        {
            navigating = true;
            StartCoroutine(NavigatingTo(url));
        }
    }


    /// <summary>
    /// Coroutine that navigates to the given url and opens or reuses the menus it needs
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    IEnumerator NavigatingTo(string url)
    {
        // Null and empty URLs are treated as the home URL.
        if (string.IsNullOrEmpty(url))
        {
            url = "/";
        }

        // A URL prefixed with "tabClic" is a tab switch: the prefix is removed, a pratiquer URL is
        // replaced by CurrentUrl, and any other URL by SejournerURL when that is set. Example:
        // "tabClic/ete/sejourner_ete/" with SejournerURL "/ete/sejourner_ete/hotels/" reopens
        // "/ete/sejourner_ete/hotels/".
        if (url.StartsWith("tabClic"))
        {
            Debug.Log("tabClic : " + url);
            url = url.Replace("tabClic", "");
            if ((url.StartsWith("/ete/pratiquer")) || (url.StartsWith("/hiver/pratiquer")))
            {
                url = CurrentUrl;
            }
            else
            {
                if (!string.IsNullOrEmpty(SejournerURL))
                {
                    url = SejournerURL;
                }
            }

            Debug.Log("tabClic result : " + url);
        }

        // The tab style gets true only for URLs under a pratiquer branch, computed on the resolved
        // URL so a tab click shows the tab whose page is restored.
        tabCtrl.UpdateStyle(url.StartsWith("/ete/pratiquer") || url.StartsWith("/hiver/pratiquer"));

        // The panel flag is updated before the duplicate check below, so a tab click that restores
        // an unchanged CurrentUrl still switches UpdateSizes to the main panel before that early
        // exit.
        bool lWasSejournerSelected = mIsSejournerLastSelected;

        mIsSejournerLastSelected = url.StartsWith("/ete/sejourner") || url.StartsWith("/hiver/sejourner");

        //Clear sejourner breadcrumb when we exit to pratique UI
        if (lWasSejournerSelected != mIsSejournerLastSelected && !mIsSejournerLastSelected)
        {
            // The OnClose coroutines are started side by side and not awaited, and the list is
            // emptied at once.
            for (int lj = 0; lj < currentsSejournerMenu.Count; lj++)
            {
                StartCoroutine(currentsSejournerMenu[lj].OnClose());
            }
            currentsSejournerMenu.Clear();
        }

        // Only CurrentUrl is compared, so reopening the current séjourner URL is not stopped here;
        // it runs the séjourner branch again, which reuses the menu already open for that node.
        if (CurrentUrl != null && CurrentUrl.Equals(url))
        {
            navigating = false;
            yield break;
        }

        // HandleAccueil finishes the home URL on its own and returns true; for other URLs it may
        // hide the home screen and then lets navigation continue.
        if (HandleAccueil(url))
        {
            navigating = false;
            yield break;
        }

        //feed the number of consult
        StatisticModule consultModule;
        // Every URL that gets past the home check is counted as a consultation, whether or not it
        // resolves to a node.
        if (BaseApplication.GetModule<StatisticModule>(out consultModule))
        {
            consultModule.RegisterConsultation(url);
        }
        else
        {
            Debug.LogWarning("StatisticModule not initialized");
        }

        // Home-screen visibility after HandleAccueil; the popup branches set it again after Init
        // so that opening a popup leaves the home screen as it was here.
        bool lSaveAccueilState = accueil.activeSelf;
        // GetNode takes the full URL here, while the loops below look up single segment names such
        // as "pratiquer_ete".
        DataNode lNode = DataManager.GetInstance().GetNode(url);
        if (lNode == null)
        {
            Debug.Log("Url not defined : " + url);
        }
        else if (!string.IsNullOrEmpty(lNode.Behaviour.MainTemplate))
        {
            //Instantiate MainTemplate here

            if ((url.StartsWith("/ete/sejourner")) || (url.StartsWith("/hiver/sejourner")))
            {
                // The main template is instantiated before it is known whether this node already
                // has an open menu; when it has, the new object is destroyed below. A null menu is
                // handled in the else branch as an item to select in its parent list.
                GameObject lGo;
                IMenu lNewMenu = (IMenu)Utils.CreateObjectWithInterface(lNode.Behaviour.MainTemplate, typeof(IMenu), out lGo);
                // Waits one frame before the new menu is used.
                yield return null;
                //MainTemplate intervient
                if (lNewMenu != null)
                {

                    // A non-popup menu replaces the panel's list: the camera moves to the node's
                    // map object if it has one, the URL and breadcrumbs are updated, and menus off
                    // the path are closed.
                    if (!lNewMenu.IsPopup)
                    {
                        if (lNode.MapObject != null)
                            BaseApplication.GetInstance().CameraMgr.GoTo(lNode.MapObject.GetCamPositionToViewObject(lNode.Url), true);

                        // Set before UdpateBreadcrumb, which reads SejournerURL to build the crumb
                        // row.
                        SejournerURL = url;
                        UdpateBreadcrumb(true);

                        // Collects the node found for each segment of this URL and of CurrentUrl,
                        // so an open séjourner menu stays when its node is named on either path.
                        List<DataNode> lValidNodes = new List<DataNode>();
                        string[] lSplittedUrl = url.Split('/');
                        for (int i = 0; i < lSplittedUrl.Length; ++i)
                        {
                            DataNode lTempNode = DataManager.GetInstance().GetNode(lSplittedUrl[i]);
                            if (lNode != null)
                            {
                                lValidNodes.Add(lTempNode);
                            }
                        }

                        lSplittedUrl = CurrentUrl.Split('/');
                        for (int i = 0; i < lSplittedUrl.Length; ++i)
                        {
                            DataNode lTempNode = DataManager.GetInstance().GetNode(lSplittedUrl[i]);
                            if (lNode != null)
                            {
                                lValidNodes.Add(lTempNode);
                            }
                        }

                        // Menus to close are gathered first and removed in a second pass; each
                        // OnClose is awaited before the next starts, so several closes run one
                        // after another.
                        List<IMenu> lToClose = new List<IMenu>();
                        for (int lj = 0; lj < currentsSejournerMenu.Count; lj++)
                        {
                            if (!lValidNodes.Contains(currentsSejournerMenu[lj].CurrentData))
                            {
                                lToClose.Add(currentsSejournerMenu[lj]);
                            }
                        }
                        for (int i = 0; i < lToClose.Count; i++)
                        {
                            currentsSejournerMenu.Remove(lToClose[i]);
                            yield return StartCoroutine(lToClose[i].OnClose());
                        }

                        // If more than one open menu has this node, the last one found is reused.
                        bool lAlreadyCreated = false;
                        IMenu lExistingMenu = null;
                        for (int i = 0; i < currentsSejournerMenu.Count; i++)
                        {
                            if (currentsSejournerMenu[i].CurrentData == lNode)
                            {
                                lAlreadyCreated = true;
                                lExistingMenu = currentsSejournerMenu[i];
                            }
                        }

                        // A new menu is parented under the séjourner scroll area, becomes its
                        // scroll content and is added to the list only once OnOpen has finished.
                        if (!lAlreadyCreated)
                        {
                            lNewMenu.Init(lNode, scrollDynamicPart_Sejourner.transform);
                            scrollDynamicPart_Sejourner.content = lNewMenu.RectTr;
                            yield return StartCoroutine(lNewMenu.OnOpen());
                            currentsSejournerMenu.Add(lNewMenu);
                        }
                        else
                        {
                            // The open menu for the node is initialised again and made the scroll
                            // content, and the duplicate just instantiated is destroyed.
                            lExistingMenu.Init(lNode, scrollDynamicPart_Sejourner.transform);
                            Destroy(lGo);
                            scrollDynamicPart_Sejourner.content = lExistingMenu.RectTr;
                        }
                    }
                    else
                    {
                        // A popup gets no parent transform and changes neither SejournerURL nor
                        // the breadcrumbs; the list under it selects the node first, then the
                        // popup opens.
                        lNewMenu.Init(lNode, null);
                        accueil.gameObject.SetActive(lSaveAccueilState);

                        if (currentsSejournerMenu.Count > 0)
                        {
                            currentsSejournerMenu[currentsSejournerMenu.Count - 1].Select(lNode);
                        }

                        yield return StartCoroutine(lNewMenu.OnOpen());
                        // A popup goes first: the list under it stays last and gets the selections once it is closed.
                        currentsSejournerMenu.Insert(0, lNewMenu);
                    }
                }
                //MainTemplate intervient pas : ouverture d'un item

                else
                {
                    // A trailing "/" is dropped first, so the parent segment is at Length - 2
                    // either way. Example: "/ete/a/b/" and "/ete/a/b" split to ["", "ete", "a",
                    // "b"], giving "a".
                    string[] lSplittedUrl = url.TrimEnd('/').Split('/');
                    string lParentUrl = lSplittedUrl[lSplittedUrl.Length - 2];
                    DataNode lNodeParent = DataManager.GetInstance().GetNode(lParentUrl);
                    if (lNodeParent != null)
                    {
                        // If no open menu shows the parent node, its list is created from the
                        // parent's main template so the item can be selected in it; a popup parent
                        // is initialised and its object destroyed at once, without being added.
                        bool lAlreadyCreated = false;
                        for (int i = 0; i < currentsSejournerMenu.Count; i++)
                        {
                            lAlreadyCreated |= currentsSejournerMenu[i].CurrentData == lNodeParent;
                        }
                        if (!lAlreadyCreated)
                        {
                            lNewMenu = (IMenu)Utils.CreateObjectWithInterface(lNodeParent.Behaviour.MainTemplate, typeof(IMenu), out lGo);
                            yield return null;
                            if (lNewMenu != null)
                            {
                                if (!lNewMenu.IsPopup)
                                {
                                    UdpateBreadcrumb(true);
                                    lNewMenu.Init(lNodeParent, scrollDynamicPart_Sejourner.transform);
                                    scrollDynamicPart_Sejourner.content = lNewMenu.RectTr;
                                    yield return StartCoroutine(lNewMenu.OnOpen());
                                    currentsSejournerMenu.Add(lNewMenu);
                                }
                                else
                                {
                                    lNewMenu.Init(lNodeParent, null);
                                    Destroy(lGo);
                                }
                            }
                        }
                    }
                    // Selection goes to the last menu in the list, either the parent list just
                    // opened or a list already open. SejournerURL is not updated for an item,
                    // unlike CurrentUrl in the main panel.
                    if (currentsSejournerMenu.Count > 0)
                    {

                        currentsSejournerMenu[currentsSejournerMenu.Count - 1].Select(lNode);
                    }
                }
            }
            else
            {
                // Main-panel branch: the same steps as the séjourner branch, using
                // scrollDynamicPart, currentsMenu, CurrentUrl and the main breadcrumbs.
                GameObject lGo;
                IMenu lNewMenu = (IMenu)Utils.CreateObjectWithInterface(lNode.Behaviour.MainTemplate, typeof(IMenu), out lGo);
                yield return null;
                //MainTemplate intervient
                if (lNewMenu != null)
                {

                    if (!lNewMenu.IsPopup)
                    {
                        if (lNode.MapObject != null)
                            BaseApplication.GetInstance().CameraMgr.GoTo(lNode.MapObject.GetCamPositionToViewObject(lNode.Url), true);

                        CurrentUrl = url;
                        UdpateBreadcrumb(false);

                        // The kept nodes come from this URL and from SejournerURL, which is why
                        // SejournerURL has to be a string and not null.
                        List<DataNode> lValidNodes = new List<DataNode>();
                        string[] lSplittedUrl = url.Split('/');
                        for (int i = 0; i < lSplittedUrl.Length; ++i)
                        {
                            DataNode lTempNode = DataManager.GetInstance().GetNode(lSplittedUrl[i]);
                            if (lNode != null)
                            {
                                lValidNodes.Add(lTempNode);
                            }
                        }

                        lSplittedUrl = SejournerURL.Split('/');
                        for (int i = 0; i < lSplittedUrl.Length; ++i)
                        {
                            DataNode lTempNode = DataManager.GetInstance().GetNode(lSplittedUrl[i]);
                            if (lNode != null)
                            {
                                lValidNodes.Add(lTempNode);
                            }
                        }

                        // Example: with lists open for the nodes found by "ski" and "rando", going
                        // to "/ete/pratiquer_ete/ski/pistes/" closes the "rando" list unless
                        // "rando" is also a segment of SejournerURL, and keeps the "ski" list.
                        List<IMenu> lToClose = new List<IMenu>();
                        for (int i = 0; i < currentsMenu.Count; i++)
                        {
                            if (!lValidNodes.Contains(currentsMenu[i].CurrentData))
                            {
                                lToClose.Add(currentsMenu[i]);
                            }
                        }
                        for (int i = 0; i < lToClose.Count; i++)
                        {
                            currentsMenu.Remove(lToClose[i]);
                            yield return StartCoroutine(lToClose[i].OnClose());
                        }

                        bool lAlreadyCreated = false;
                        IMenu lExistingMenu = null;
                        for (int i = 0; i < currentsMenu.Count; i++)
                        {
                            if (currentsMenu[i].CurrentData == lNode)
                            {
                                lAlreadyCreated = true;
                                lExistingMenu = currentsMenu[i];
                            }
                        }

                        // The list is appended only after OnOpen completes, which makes it the
                        // last element and the target of later Select calls.
                        if (!lAlreadyCreated)
                        {
                            lNewMenu.Init(lNode, scrollDynamicPart.transform);
                            scrollDynamicPart.content = lNewMenu.RectTr;
                            yield return StartCoroutine(lNewMenu.OnOpen());
                            currentsMenu.Add(lNewMenu);
                        }
                        else
                        {
                            lExistingMenu.Init(lNode, scrollDynamicPart.transform);
                            Destroy(lGo);
                            scrollDynamicPart.content = lExistingMenu.RectTr;
                        }
                    }
                    else
                    {
                        // CurrentUrl is not changed for a popup, so Back and the duplicate check
                        // still refer to the list under it.
                        lNewMenu.Init(lNode, null);
                        accueil.gameObject.SetActive(lSaveAccueilState);

                        if (currentsMenu.Count > 0)
                        {
                            currentsMenu[currentsMenu.Count - 1].Select(lNode);
                        }

                        yield return StartCoroutine(lNewMenu.OnOpen());
                        // A popup goes first: the list under it stays last and gets the selections once it is closed.
                        currentsMenu.Insert(0, lNewMenu);
                    }
                }
                //MainTemplate intervient pas : ouverture d'un item

                else
                {
                    string[] lSplittedUrl = url.TrimEnd('/').Split('/');
                    string lParentUrl = lSplittedUrl[lSplittedUrl.Length - 2];
                    // Unlike the séjourner branch, the item's URL becomes CurrentUrl, so Back from
                    // "/ete/pratiquer_ete/ski/piste1/" leads to "/ete/pratiquer_ete/ski/";
                    // breadcrumbs are rebuilt only if the parent list has to be created.
                    CurrentUrl = url;
                    DataNode lNodeParent = DataManager.GetInstance().GetNode(lParentUrl);
                    if (lNodeParent != null)
                    {
                        bool lAlreadyCreated = false;
                        for (int i = 0; i < currentsMenu.Count; i++)
                        {
                            lAlreadyCreated |= currentsMenu[i].CurrentData == lNodeParent;
                        }
                        if (!lAlreadyCreated)
                        {
                            lNewMenu = (IMenu)Utils.CreateObjectWithInterface(lNodeParent.Behaviour.MainTemplate, typeof(IMenu), out lGo);
                            yield return null;
                            if (lNewMenu != null)
                            {

                                if (!lNewMenu.IsPopup)
                                {
                                    UdpateBreadcrumb(false);
                                    lNewMenu.Init(lNodeParent, scrollDynamicPart.transform);
                                    scrollDynamicPart.content = lNewMenu.RectTr;
                                    yield return StartCoroutine(lNewMenu.OnOpen());
                                    currentsMenu.Add(lNewMenu);
                                }
                                else
                                {
                                    lNewMenu.Init(lNodeParent, null);
                                    Destroy(lGo);
                                }
                            }
                        }
                    }
                    if (currentsMenu.Count > 0)
                    {
                        currentsMenu[currentsMenu.Count - 1].Select(lNode);
                    }
                }
            }
        }
        else
        {
            // Reached when the node exists but has no main template; nothing opens.
            Debug.Log("Style not defined for " + lNode.Url);
        }
        // Cleared only here and at the early exits, so NavigateTo accepts requests again only
        // after every awaited OnClose and OnOpen has finished.
        navigating = false;
    }



    private void Update()
    {
        // Runs every frame; panel sizes are recomputed before the idle check.
        UpdateSizes();
        CheckTimeOut();
    }

    private void CheckTimeOut()
    {
        // Any touch, or the left mouse button held down, counts as interaction; pointer movement
        // and keys do not.
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            mLastInteractionTime = Time.time;
        }
        // Example: with a Timeout of 60 and the last touch at 100 s of Time.time, the app
        // navigates home from 160 s on; HandleAccueil then sets CurrentUrl to "/", which stops
        // further calls, and calls made while that navigation runs are dropped.
        if (CurrentUrl != "/" && Time.time - mLastInteractionTime > ConfigurationManager.Timeout)
        {
            NavigateTo("/");
        }

    }

    private void UpdateSizes()
    {
        // Defaults to the main panel; the séjourner flag swaps in that panel's scroll area and
        // breadcrumb zone, and each frame sets which panel and breadcrumb row are active.
        RectTransform lZoneDyn = scrollDynamicPart.GetComponent<RectTransform>();
        RectTransform lZoneBreadcrumbs = BreadcrumbsZone.GetComponent<RectTransform>();
        ScrollRect lScrollRect = scrollDynamicPart;
        if (mIsSejournerLastSelected)
        {
            lZoneDyn = scrollDynamicPart_Sejourner.GetComponent<RectTransform>();
            lZoneBreadcrumbs = BreadcrumbsZone_Sejourner.GetComponent<RectTransform>();
            lScrollRect = scrollDynamicPart_Sejourner;
            scrollDynamicPart.transform.parent.gameObject.SetActive(false);
            scrollDynamicPart_Sejourner.transform.parent.gameObject.SetActive(true);
            BreadcrumbsZone.gameObject.SetActive(false);
            BreadcrumbsZone_Sejourner.gameObject.SetActive(true);
        }
        else
        {
            scrollDynamicPart.transform.parent.gameObject.SetActive(true);
            scrollDynamicPart_Sejourner.transform.parent.gameObject.SetActive(false);
            BreadcrumbsZone.gameObject.SetActive(true);
            BreadcrumbsZone_Sejourner.gameObject.SetActive(false);
        }


        // "White" is looked up by path on each call.
        RectTransform lDefaultZone = transform.Find("White").GetComponent<RectTransform>();

        // Example: with tabs shown and breadcrumbs 80 high, lHeight = 980 - 60 - 80 = 840. Content
        // 500 high makes the scroll area 500 and White 340; content 900 high keeps the scroll area
        // at 840 and White at 0.
        int lHeight = 980;
        if (tabs.activeSelf)
        {
            lHeight -= 60;
        }

        lHeight -= (int)lZoneBreadcrumbs.sizeDelta.y;

        lZoneDyn.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lHeight);
        // A null content, before any menu has opened, leaves the scroll area at full height and
        // White at 0.
        if (lScrollRect.content != null && lScrollRect.content.sizeDelta.y < lHeight)
        {
            lDefaultZone.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lHeight - lScrollRect.content.sizeDelta.y);
            lZoneDyn.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lScrollRect.content.sizeDelta.y);
        }
        else
        {
            lDefaultZone.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
        }
    }

    private void UdpateBreadcrumb(bool isSejourner = false)
    {
        // Rebuilds one panel's breadcrumb row from its URL: CurrentUrl for the main panel,
        // SejournerURL for the séjourner panel.
        string[] lSegments = CurrentUrl.Split('/');
        if (isSejourner)
        {
            lSegments = SejournerURL.Split('/');
        }

        // lSegments[0] is the empty text before the leading "/", so url starts as "/" and grows one
        // segment at a time: "/ete/", "/ete/a/", ... Each prefix is looked up as a breadcrumb
        // node.
        string url = lSegments[0] + '/';
        List<DataNode> lBreadCrumbs = new List<DataNode>();
        // Example: "/ete/pratiquer_ete/ski/" splits into five parts and gives "/ete/",
        // "/ete/pratiquer_ete/", "/ete/pratiquer_ete/ski/" and, from the trailing empty segment,
        // "/ete/pratiquer_ete/ski//"; GetBreadcrumbNode drops the first two.
        for (int i = 1; i < lSegments.Length; ++i)
        {
            url += lSegments[i] + '/';
            DataNode lCrumbNode = GetBreadcrumbNode(url);
            if (lCrumbNode != null)
                lBreadCrumbs.Add(lCrumbNode);
        }

        // Diff against the open crumbs: a node in both sets is removed from the new list and keeps
        // its crumb, while a crumb whose node has left the path is queued for closing.
        List<IMenu> breadsToClose = new List<IMenu>();

        if (!isSejourner)
        {
            foreach (DataNode lKey in mBreadcrumbs.Keys)
            {
                if (lBreadCrumbs.Contains(lKey))
                {
                    lBreadCrumbs.Remove(lKey);
                }
                else
                {
                    breadsToClose.Add(mBreadcrumbs[lKey]);
                }
            }
            // Removal waits until after the foreach because changing a Dictionary while
            // enumerating its Keys throws InvalidOperationException. Entries are removed by the
            // crumb's CurrentData, so that must equal the node it was stored under; OnClose runs
            // on CoroutineObject's instance and is not awaited.
            for (int i = 0; i < breadsToClose.Count; ++i)
            {
                CoroutineObject.GetInstance().StartCoroutine(breadsToClose[i].OnClose());
                mBreadcrumbs.Remove(breadsToClose[i].CurrentData);
            }


            // Only nodes new to the path get a crumb; a node whose template yields no menu is
            // skipped and tried again on the next update. The diff above keeps Dictionary.Add from
            // meeting a node that is already a key.
            for (int i = 0; i < lBreadCrumbs.Count; ++i)
            {
                IMenu lCrumb = CreateBreadcrumb(lBreadCrumbs[i], isSejourner);
                if (lCrumb != null)
                    mBreadcrumbs.Add(lBreadCrumbs[i], lCrumb);
            }
        }
        else
        {
            // The séjourner half repeats the same diff on mBreadcrumbs_Sejourner.
            foreach (DataNode lKey in mBreadcrumbs_Sejourner.Keys)
            {
                if (lBreadCrumbs.Contains(lKey))
                {
                    lBreadCrumbs.Remove(lKey);
                }
                else
                {
                    breadsToClose.Add(mBreadcrumbs_Sejourner[lKey]);
                }
            }
            for (int i = 0; i < breadsToClose.Count; ++i)
            {
                CoroutineObject.GetInstance().StartCoroutine(breadsToClose[i].OnClose());
                mBreadcrumbs_Sejourner.Remove(breadsToClose[i].CurrentData);
            }


            for (int i = 0; i < lBreadCrumbs.Count; ++i)
            {
                IMenu lCrumb = CreateBreadcrumb(lBreadCrumbs[i], isSejourner);
                if (lCrumb != null)
                    mBreadcrumbs_Sejourner.Add(lBreadCrumbs[i], lCrumb);
            }
        }
    }

    /// <summary>
    /// this function is used to prevent the creation of breadcrumb when navigation on given path
    /// </summary>
    /// <param name="pPath"></param>
    /// <returns> null if no breadcrumb must be created for the given path, else the datanode for the given path</returns>
    private DataNode GetBreadcrumbNode(string pPath)
    {
        // Season roots and the pratiquer and séjourner roots of both seasons never get a crumb, so
        // "/hiver/sejourner_hiver/hotels/" shows crumbs only from its "hotels" level down. Only
        // exact matches ending in "/" are filtered.
        if (pPath == "/ete/" || pPath == "/ete/pratiquer_ete/" || pPath == "/ete/sejourner_ete/" || pPath == "/hiver/" || pPath == "/hiver/pratiquer_hiver/" || pPath == "/hiver/sejourner_hiver/")
        {
            return null;
        }
        return DataManager.GetInstance().GetNode(pPath);
    }

    private IMenu CreateBreadcrumb(DataNode lNode, bool isSejourner = false)
    {
        GameObject lGo;
        // Built from the node's BreadcrumbTemplate, not its MainTemplate; a null menu means no
        // crumb, and the caller then stores nothing.
        IMenu lNewMenu = (IMenu)Utils.CreateObjectWithInterface(lNode.Behaviour.BreadcrumbTemplate, typeof(IMenu), out lGo);
        if (lNewMenu == null)
        {
            return null;
        }
        if (isSejourner)
        {
            lNewMenu.Init(lNode, BreadcrumbsZone_Sejourner);
        }
        else
        {
            lNewMenu.Init(lNode, BreadcrumbsZone);
        }

        // OnOpen is started but not awaited, so crumbs appear while navigation goes on.
        StartCoroutine(lNewMenu.OnOpen());

        return lNewMenu;
    }

    /// <summary>
    /// callback to swap the selected season, then navigate to de default url (both UIs are rebuilded with the good datas firstly based on season, then based on datastructure)
    /// </summary>
    public void SwitchSeason()
    {
        // Toggles between the two seasons; any other value becomes SUMMER.
        if (Season.saison == SeasonEnum.SUMMER)
        {
            Season.saison = SeasonEnum.WINTER;
        }
        else
        {
            Season.saison = SeasonEnum.SUMMER;
        }
        // With its initial value "/", the switch ends in HandleAccueil; the request is dropped if
        // a navigation is already running.
        NavigateTo(defaultUrl);
    }

    /// <summary>
    /// Lock navigation clicks
    /// </summary>
    private void LockNavigation()
    {
        // GetComponentsInChildren is called without includeInactive, so only buttons on active
        // objects are disabled; one that becomes active later keeps its own interactable state.
        Button[] tabButtons = tabs.GetComponentsInChildren<Button>();
        foreach (Button tabButton in tabButtons)
        {
            tabButton.interactable = false;
        }
        Button[] navButtons = navigation.GetComponentsInChildren<Button>();
        foreach (Button navButton in navButtons)
        {
            navButton.interactable = false;
        }
    }

    /// <summary>
    /// unlock navigation
    /// </summary>
    public void UnlockNavigation()
    {
        Button[] tabButtons = tabs.GetComponentsInChildren<Button>();
        foreach (Button tabButton in tabButtons)
        {
            tabButton.interactable = true;
        }
        Button[] navButtons = navigation.GetComponentsInChildren<Button>();
        foreach (Button navButton in navButtons)
        {
            navButton.interactable = true;
        }
    }

    /// <summary>
    /// Method lock all the Ui
    /// </summary>
    public override void LockAll()
    {
        LockNavigation();
        // LockMask is shown on top of the disabled buttons, and the download module, when
        // registered, is set to mode 1; UnlockAll undoes all three, with mode 0.
        transform.Find("LockMask").gameObject.SetActive(true);
        DownloadModule lDownloadModule;
        if (BaseApplication.GetModule(out lDownloadModule))
        {
            lDownloadModule.SetMode(1);
        }
    }

    public override void UnlockAll()
    {
        UnlockNavigation();
        transform.Find("LockMask").gameObject.SetActive(false);
        DownloadModule lDownloadModule;
        if (BaseApplication.GetModule(out lDownloadModule))
        {
            lDownloadModule.SetMode(0);
        }
    }


    /// <summary>
    /// callback on Back button, navigate to previous url if exists, either to SeasonState
    /// </summary>
    public void BackButtonPressed()
    {
        // Back works on the URL of the panel used last. Example: "/ete/pratiquer_ete/ski/pistes/"
        // loses its trailing "/", "ete/pratiquer_ete/ski/pistes" splits into four segments, three
        // are kept, and "/ete/pratiquer_ete/ski/" is opened.
        string url = CurrentUrl;
        if (mIsSejournerLastSelected)
        {
            url = SejournerURL;
        }


        string lPath = (string)url.Clone();
        // A URL without a trailing "/", or "/" itself, clears url here, but lPath is still
        // shortened below, so "/ete/pratiquer_ete/x" also leads to "/ete/pratiquer_ete/".
        if (lPath.EndsWith("/") && lPath.Length > 1)
        {
            lPath = lPath.Remove(lPath.Length - 1);
        }
        else
        {
            url = "";
        }
        if (lPath.Length > 1)
        {
            string[] lSegments;
            // A single remaining segment, as in "/ete/", means the parent is home.
            lSegments = lPath.Remove(0, 1).Split('/');
            if (lSegments.Length > 1)
            {
                Array.Resize(ref lSegments, lSegments.Length - 1);
                url = "/" + String.Join("/", lSegments);
            }
            else
            {
                url = "";
            }
        }
        else
        {
            url = "";
        }
        // A season root is no page of its own: from "/ete/pratiquer_ete/" the parent is "/ete",
        // which becomes "" here, and url + '/' then navigates home.
        if (url == "/ete" || url == "/hiver")
        {
            url = "";
        }
        NavigateTo(url + '/');
    }

    /// <summary>
    /// Unselect tab buttons
    /// </summary>
    private void UnselectTabButtons()
    {
        // Each direct child of the tabs object must carry a TabButton, or GetComponent returns
        // null and setting pressed throws.
        foreach (RectTransform lRect in tabs.transform)
        {
            lRect.gameObject.GetComponent<TabButton>().pressed = false;
        }
    }

    private bool HandleAccueil(string url)
    {
        // Home URL: closes every main-panel menu without awaiting, clears both URLs, resets each
        // TabPanelController below this object to its default URL, hides the 3D display and moves
        // the camera. Séjourner menus are closed earlier in NavigatingTo, when the panel flag
        // flips.
        if (url.Equals("/"))
        {
            for (int i = 0; i < currentsMenu.Count; i++)
            {
                StartCoroutine(currentsMenu[i].OnClose());
            }
            currentsMenu.Clear();

            CurrentUrl = url;
            SejournerURL = "";
            TabPanelController[] lTabPanels = GetComponentsInChildren<TabPanelController>();
            foreach (TabPanelController tabPanel in lTabPanels)
            {
                tabPanel.currentUrl = tabPanel.defaultUrl;
            }

            BaseApplication.GetInstance().Disp3D.HideAll();
            YouAreHerePOI lYouAreHere;
            if (BaseApplication.GetModule(out lYouAreHere))
            {

                Vector3 lPosition;
                CameraManager lCamMng = BaseApplication.GetInstance().CameraMgr;
                // The fallback altitude is halfway between minAltitudeAboveTerrain and
                // maxAltitude, e.g. 100 and 500 give 100 + 400 / 2 = 300. A view stored for "/" in
                // the POV module wins over centring on the you-are-here point, and the camera
                // moves only when a YouAreHerePOI module exists.
                float lAltitude = lCamMng.minAltitudeAboveTerrain + (lCamMng.maxAltitude - lCamMng.minAltitudeAboveTerrain) / 2;
                POVModule lPOV;
                BaseApplication.GetModule(out lPOV);

                Vector3 lCamPos;

                if (lPOV.GetPosForURL(url, out lCamPos))
                {
                    lPosition = lCamPos;
                }
                else
                {
                    lPosition = lCamMng.CenteringCoordsOn(lYouAreHere.WorldCoordinates, lAltitude);
                }
                lCamMng.GoTo(lPosition, true);
            }
            accueil.SetActive(true);

            return true;
        }

        if (accueil.activeSelf)
        {
            // Loads the node's template only to read IsPopup, so a popup can open over the home
            // screen without hiding it; a template that loads no menu (a leaf selected in its
            // parent list) is no popup.
            DataNode lNode = DataManager.GetInstance().GetNode(url);
            if (lNode != null)
            {
                GameObject lTemplate = Resources.Load<GameObject>(lNode.Behaviour.MainTemplate);
                if (lTemplate == null || lTemplate.GetComponent<IMenu>() == null || !lTemplate.GetComponent<IMenu>().IsPopup)
                {
                    accueil.SetActive(false);
                }
            }
            else
            {
                accueil.SetActive(false);
            }
            // Once the home screen is hidden, CurrentUrl is no longer the home url, so Home and the
            // idle timeout lead back to it even when only the Séjourner panel is used.
            if (!accueil.activeSelf)
            {
                CurrentUrl = "";
            }
        }

        // A false result lets NavigatingTo go on with the URL.
        return false;
    }

    public void SwitchSeason(bool pValue)
    {
        // Sets the season only; unlike SwitchSeason() it does not navigate, and true means summer.
        if (pValue)
        {
            Season.saison = SeasonEnum.SUMMER;
        }
        else
        {
            Season.saison = SeasonEnum.WINTER;
        }
    }

    public override void OnTouchClick(Vector2 pPosition)
    {
        SimulationModule lSimuModule;
        // Map clicks are ignored while the simulation module is playing and while the pointer is
        // over a UI element.
        if (BaseApplication.GetModule(out lSimuModule) && lSimuModule.isPlaying)
        {
            return;
        }

        if (Utils.IsPointerOverUIObject())
        {
            return;
        }

        const float cClickOffset = 10;

        Vector2 lClickPosition = pPosition;

        Ray lRay = BaseApplication.GetInstance().CameraMgr.ScreenPointToRay(lClickPosition);
        // The ray origin is moved 10 units back so RaycastAll also hits colliders up to that
        // distance behind the original origin; it is moved forward again before the terrain
        // raycast, so that one starts at the original point.
        lRay.origin += -lRay.direction * cClickOffset;
        RaycastHit[] lHits = Physics.RaycastAll(lRay);
        List<MapObject> lHittedObjects = new List<MapObject>();
        lRay.origin += lRay.direction * cClickOffset;
        bool lUsed = false;
        // Selectables with a click callback handle the hit themselves and mark the click as used,
        // each calling its own callback; the others are collected as candidates for navigation.
        for (int i = 0; i < lHits.Length; ++i)
        {
            PritetroSelectable lSelectable = lHits[i].collider.gameObject.GetComponentInChildren<PritetroSelectable>();
            if (lSelectable != null)
            {
                if (lSelectable.OnSelectableClicked != null)
                {
                    lSelectable.OnSelectableClicked(lSelectable.mapObj);
                    lUsed = true;
                }
                else
                {
                    lHittedObjects.Add(lSelectable.mapObj);
                }
            }
        }

        // When no callback took the click, candidates are ranked: a clickable Point first, then
        // the Track nearest the terrain hit point, else the first hit. RaycastAll does not sort
        // hits by distance, so "first" means array order.
        if (!lUsed)
        {
            if (lHittedObjects.Count > 0)
            {
                MapObject lObj = lHittedObjects[0];
                List<Track> lTracks = new List<Track>();

#region BLACKMAGIC
                bool lTrackInRange = true;

                foreach (MapObject lPossibleObj in lHittedObjects)
                {
                    // A Point counts only if its object has a PritetroSelectable child marked
                    // isClickable; the first such Point ends the scan and skips the track check.
                    if (lPossibleObj is Point && lPossibleObj.gameObject != null && lPossibleObj.gameObject.GetComponentInChildren<PritetroSelectable>().isClickable)
                    {
                        lObj = lPossibleObj;
                        lTrackInRange = false;
                        break;
                    }
                    else if (lPossibleObj is Track)
                    {
                        lTracks.Add(lPossibleObj as Track);
                    }
                }

                // The track check runs only when no clickable Point was found and at least one
                // Track was hit; the terrain point under the ray is the reference.
                if (lTrackInRange && lTracks.Count > 0)
                {
                    Vector3 lStartingPoint;
                    BaseApplication.GetInstance().WorldMng.RaycastOnTerrain(lRay, out lStartingPoint);

                    float lDist = float.MaxValue;
                    float lPointsDist;
                    Vector3 lPoint = Vector3.zero;

                    for (int i = 0; i < lTracks.Count; ++i)
                    {

                        // Each track yields its nearest point and distance to the reference; the
                        // smallest distance decides which track and point are kept.
                        Vector3 lResult = Mathfx.GetNearestPoint(lStartingPoint, lTracks[i].Points, out lPointsDist);

                        if (lPointsDist < lDist)
                        {
                            lObj = lTracks[i];
                            lDist = lPointsDist;

                            lPoint = lResult;
                        }
                    }

                    //Check distance in pixel
                    {
                        CameraManager lCam = BaseApplication.GetInstance().CameraMgr;
                        Vector3 lStartingPointScreenSpace = lCam.WorldToScreenPoint(lStartingPoint);
                        Vector3 lNearestPointScreenSpace = lCam.WorldToScreenPoint(lPoint);
                        lStartingPointScreenSpace.z = 0;
                        lNearestPointScreenSpace.z = 0;
                        // Depth is zeroed on both screen points so only the on-screen gap is
                        // measured; a gap over 40 pixels, e.g. 60, turns the click into a zone
                        // selection, while 25 opens the track.
                        float lDistInPixel = Vector3.Distance(lStartingPointScreenSpace, lNearestPointScreenSpace);
                        if (lDistInPixel > 40)
                        {
                            ZoneSelection(lRay);
                            return;
                        }
                    }

                }
#endregion

                // The chosen object's node URL is opened through BaseApplication's MenuMgr.
                string lURL = lObj.Data.Url;
                BaseApplication.GetInstance().MenuMgr.NavigateTo(lURL);
            }
            else
            {
                // With no candidate at all, the terrain under the click picks a zone.
                ZoneSelection(lRay);
            }
        }


    }

    private void ZoneSelection(Ray pRay)
    {
        Vector3 lStartingPoint;
        GameObject lClickedLayer;
        // Needs both a terrain hit and a hit layer object; the nearest zone is searched by the
        // layer object's name, and the first result's URL is opened, while an empty result does
        // nothing.
        if (BaseApplication.GetInstance().WorldMng.RaycastOnTerrain(pRay, out lStartingPoint, out lClickedLayer))
        {
            ZoneModule lZoneMgr;
            if (BaseApplication.GetModule(out lZoneMgr))
            {
                if (lClickedLayer != null)
                {
                    DataNode[] lZone = lZoneMgr.GetHorizontallyNearestZoneFromWorldPoint(lStartingPoint, lClickedLayer.name, 0f);
                    if (lZone.Length != 0)
                    {
                        BaseApplication.GetInstance().MenuMgr.NavigateTo(lZone[0].Url);
                    }
                }
            }
        }
    }

    public override void UpdateLanguage()
    {
        // Texts are found by fixed child paths, so a missing one throws.
        transform.Find("Accueil/Demarrer/Text").GetComponent<Text>().text = LanguageManager.GetValue("Main_Start");
        transform.Find("Accueil/Partenaires/Text").GetComponent<Text>().text = LanguageManager.GetValue("Main_Partners");
        // Setup destroys the season toggle when only one season has content.
        if (SeasonToggl != null)
        {
            transform.Find("Accueil/SeasonToggle/Ete").GetComponent<Text>().text = LanguageManager.GetValue("Main_Summer");
            transform.Find("Accueil/SeasonToggle/Hiver").GetComponent<Text>().text = LanguageManager.GetValue("Main_Winter");
        }
        transform.Find("BoutonsNavigation/HomeButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Main_Home");
        transform.Find("BoutonsNavigation/BackButton/Text").GetComponent<Text>().text = LanguageManager.GetValue("Main_Back");

        // Each language change also sends the UI home through NavigateTo; the call is dropped if a
        // navigation is running.
        NavigateTo("/");
    }
}
