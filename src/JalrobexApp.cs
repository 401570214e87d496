/*
 * Runs application startup as a chain of coroutines, each started with StartCoroutine and awaited
 * before the next, while progress text and completion values are pushed to LoadingManager between
 * stages. Time wraps each setup delegate: it updates the loading display, waits one frame, then
 * times the stage with a Stopwatch and logs the duration. World, camera and touch are set up in
 * that order because camera setup takes WorldMng and reparents the viewer made in SetupWorld, and
 * touch setup takes CameraMgr. Modules are built by DefaultSetup from all data nodes, then
 * collected in mAllModules and activated.
 */
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using Terrain_AutoDDS;

public class JalrobexApp : BaseApplication
{
	private JalrobexMenuManager menuRef;
    GameObject viewer;

    protected override IEnumerator StartApp()
    {
        currentTemplate = Template.Jalrobex;

        Cursor.visible = false;
        Disp3D = new Displayer3D();

        yield return null;

        LoadingManager.SetInfo("Démarrage de l'application...");
        LoadingManager.SetMainCompletion(0f);
        LoadingManager.SetSecondCompletion(0f, false);

        // The world must exist first, since SetupCamera passes WorldMng to CameraManager.Setup and
        // attaches the viewer created here.
        yield return StartCoroutine(Time(SetupWorld, "WorldManager", "Chargement du monde ...", 0.02f));

        LoadingManager.SetInfo("Chargement des données ...");
        LoadingManager.SetMainCompletion(0.25f); // between 25 - 40
        LoadingManager.SetSecondCompletion(0f, false);

        yield return StartCoroutine(DataManager.GetInstance().Setup());

        LoadingManager.SetInfo("Chargement des medias ...");
        LoadingManager.SetMainCompletion(0.4f); // between 25 - 40
        LoadingManager.SetSecondCompletion(0f, false);

        // Data and media setup finish before any module stage, which reads its input from
        // DataManager.GetAllNode.
        yield return StartCoroutine(MediaManager.GetInstance().Setup());

        WorldMng.SetNoDataTile();

        Season.saison = SeasonEnum.SUMMER;

        // setup des composants principaux
        GameObject lCanvasObj = GameObject.Instantiate(Resources.Load<GameObject>("JalrobexCanvas"));
        // MenuMgr comes from the instantiated canvas's children, but its Setup runs only after the
        // camera and touch stages.
        MainCanvas = lCanvasObj.GetComponent<Canvas>();
		MenuMgr = MainCanvas.GetComponentInChildren<MenuManager>();

        yield return null;

        // setup de la camera et du controle tactile
        yield return StartCoroutine(Time(SetupCamera, "CameraManager", "Chargement du module de vision ...", 0.5f));
        yield return StartCoroutine(Time(SetupTouch, "TouchManager", "Module d'interaction utilisateur en cours de chargement ...", 0.5f));

        // setup du menu manager
        MenuMgr.Setup();
		ContentStyle.ApplyDefault();

        // Setup des modules
        yield return StartCoroutine(Time(DefaultSetup<POIModule>, "POIModule", "Chargement des points à visiter ...", 0.5f));
		// Each module gets its own GameObject named by the second argument, and main completion
		// rises from 0.5 to 0.99 across these stages.
		yield return StartCoroutine(Time(DefaultSetup<TrackModule>, "TrackModule", "Chargement des chemins ...", 0.55f));
        yield return StartCoroutine(Time(DefaultSetup<ZoneModule>, "ZoneModule", "Chargement des zones ...", 0.6f));
        yield return StartCoroutine(Time(DefaultSetup<Object3DModule>, "Object3DModule", "Chargement des objets 3D ...", 0.65f));
        yield return StartCoroutine(Time(DefaultSetup<LandmarkModule>, "LandmarkModule", "Chargement du nom des villes ...", 0.7f));
        yield return StartCoroutine(Time(DefaultSetup<SimulationModule>, "SimulationModule", "Module de visite en cours de chargement ...", .83f));
        yield return StartCoroutine(Time(DefaultSetup<POVModule>, "POVModule", "Nous cherchons les meilleures vues ...", .84f));
        yield return StartCoroutine(Time(DefaultSetup<StatisticModule>, "StatisticModule", "Module statistique, initialisation ...", .85f));
        yield return StartCoroutine(Time(DefaultSetup<OpenCloseModule>, "OpenCloseModule", "Chargement des ouverture/fermerture ...", .87f));
        yield return StartCoroutine(Time(DefaultSetup<YouAreHerePOI>, "YouAreHerePOI", "Nous vous recherchons ...", 0.9f));
        yield return StartCoroutine(Time(DefaultSetup<CompassModule>, "CompassModule", "Recherche du nord ...", 0.95f));
        // This stage shares the compass stage's message and 0.95 completion, and its object is
        // named RotatorModule rather than after the type.
        yield return StartCoroutine(Time(DefaultSetup<CamRotatorModule>, "RotatorModule", "Recherche du nord ...", 0.95f));
        yield return StartCoroutine(Time(DefaultSetup<WebcamModule>, "WebcamModule", "WebcamModule ...", 0.98f));
        yield return StartCoroutine(Time(SetupDownloadModule, "DlModule", "Chargement du module de mails...", 0.99f));

        // Post Setup
        DataManager.GetInstance().GetNodeAndChildren("/ete/pratiquer_ete/");
        // ShowAll is followed at once by HideAll in the same frame, so everything ends hidden
        // before the first navigation.
        Disp3D.ShowAll();
        Disp3D.HideAll();

        // Assumes the canvas's MenuManager is a JalrobexMenuManager; otherwise the cast throws.
        MenuMgr.NavigateTo(((JalrobexMenuManager)MenuMgr).defaultUrl);

        // Disparition du loading screen
        yield return null;
        // One extra frame passes after navigation before the loading screen is closed.
        LoadingManager.Close();
    }

    /// <summary>
    /// Matches the setup methods below and DefaultSetup&lt;T&gt;; Time always passes objName, so
    /// the default value is never relied on there.
    /// </summary>
    delegate IEnumerator Setup(string pObjName = "");

    /// <summary>
    /// Creates a GameObject named GameObjectName, adds T, and awaits T.Setup with every node from
    /// DataManager; the module is added to mAllModules and activated only after its Setup coroutine
    /// completes.
    /// </summary>
    IEnumerator DefaultSetup<T>(string GameObjectName) where T : MonoBehaviour, IModule
    {
        Transform ModuleObj = new GameObject(GameObjectName).transform;
        T module = ModuleObj.gameObject.AddComponent<T>();
        yield return StartCoroutine(module.Setup(DataManager.GetInstance().GetAllNode()));

        mAllModules.Add(module);
        module.Activate();
    }

    /// <summary>
    /// Inside this class the name Time resolves to this method, not UnityEngine.Time. For example,
    /// the POI stage shows its message at main completion 0.5 with the second bar reset to 0, then
    /// logs "POIModule done in Nms".
    /// </summary>
    IEnumerator Time(Setup pSetup, string objName, string pDisplayMsg, float pMainCompletion)
    {
        LoadingManager.SetInfo(pDisplayMsg);
        LoadingManager.SetMainCompletion(pMainCompletion);
        LoadingManager.SetSecondCompletion(0, false);

        // Waits a frame so the new message and completion can be drawn before a possibly long
        // setup runs.
        yield return null;

        Stopwatch lWatch = new Stopwatch();
        lWatch.Start();
        yield return StartCoroutine(pSetup(objName));
        lWatch.Stop();
        UnityEngine.Debug.Log(string.Format(objName + " done in {0}ms", lWatch.ElapsedMilliseconds));
    }

    IEnumerator SetupWorld(string pName)
    {
        // The viewer starts unparented here; SetupCamera later moves it under the camera, so that
        // stage must run after this one.
        viewer = new GameObject("Viewer"); // instantiate local scale 
        GameObject WorldObj = new GameObject(pName); // instantiate local scale 
        ConfigurationManager.GetTerrainFormat();
        WorldMng = WorldObj.AddComponent<Terrain_AutoDDS.WorldModule>();
        (WorldMng as Terrain_AutoDDS.WorldModule).viewer = viewer.transform;
        // CoordSystem is whichever component on WorldObj implements ICoordinatesSystem.
        CoordSystem = WorldObj.GetComponent<ICoordinatesSystem>();
        // A failed Setup only changes the loading message; startup still calls Activate and enters
        // the wait below.
        try
        {
            WorldMng.Setup();
        }
        catch
        {
            LoadingManager.SetInfo("Une erreur est survenue au chargement du monde, vérifier la configuration.");
        }
        WorldMng.Activate();

        // On attend que le worldMng ait fini son setup
        while (!WorldMng.IsReady())
        {
            yield return null;
        }

        yield return null;
    }

    IEnumerator SetupTouch(string pName)
    {
        GameObject TouchObj = new GameObject(pName);
        TouchManager touchMng = TouchObj.AddComponent<TouchManager>();
        // Depends on CameraMgr having been assigned by SetupCamera.
        touchMng.Setup(CameraMgr);
        touchMng.Activate();

        yield return null;
    }

    IEnumerator SetupCamera(string pName)
    {
        GameObject CameraObj = new GameObject(pName);
        CameraMgr = CameraObj.AddComponent<CameraManager>();
        CameraMgr.Setup(WorldMng);
        // Zero local position and identity rotation keep the viewer exactly on the camera as it
        // moves.
        viewer.transform.SetParent(CameraMgr.transform);
        viewer.transform.localPosition = Vector3.zero;
        viewer.transform.localRotation = Quaternion.identity;
        CameraMgr.Activate();

        yield return null;
    }

    IEnumerator SetupDownloadModule(string pName)
    {
        // The module is scaled by the screen width relative to 1920: 1280 gives 0.67, 3840 gives 2.
        float lCoeff = Screen.width / 1920f;

        GameObject lDLModuleObj = GameObject.Instantiate(Resources.Load<GameObject>("DownloadModule"));
        lDLModuleObj.transform.SetParent(MainCanvas.transform);
        // Zero offsets make the rect match its anchors inside the canvas.
        lDLModuleObj.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        lDLModuleObj.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        lDLModuleObj.transform.localScale = Vector3.one * lCoeff;

        DownloadModule lDLModule = lDLModuleObj.GetComponent<DownloadModule>();
        // Unlike the other stages, this Setup is started but not awaited, so Deactivate and
        // registration happen while it may still be running.
        StartCoroutine(lDLModule.Setup(null));
        lDLModule.Deactivate();
        mAllModules.Add(lDLModule);

        yield return null;
    }
}
