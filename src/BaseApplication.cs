/*
 * Abstract base for the application's MonoBehaviour. It keeps a static reference to the instance
 * and manager properties that subclasses assign, plus a list of modules. Awake registers the
 * instance, then Start waits for the subclass's StartApp coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;


public abstract class BaseApplication : MonoBehaviour
{
	public enum Template
	{
        Jalrobex,
        Terrain3DVue
	}
	public Template currentTemplate;
	protected static BaseApplication mInstance;
	protected bool mIsSwitchingState;

	public IWorldManager WorldMng { get; protected set; }
    
	public ICoordinatesSystem CoordSystem { get; protected set; }

	public TouchManager TouchMng { get; protected set; }

	public CameraManager CameraMgr { get; protected set; }

    public Displayer3D Disp3D { get; protected set; }
    
    public MenuManager MenuMgr { get; protected set; }

    public Canvas MainCanvas { get; protected set; }

    protected List<IModule> mAllModules = new List<IModule>();
    protected abstract IEnumerator StartApp();



	public static BaseApplication GetInstance() {
		return mInstance;
	}

	protected virtual void Awake()
    {
	    // Awake runs before Start, so GetInstance is set before StartApp runs; a later instance
	    // overwrites it.
	    mInstance = this;
	}

	IEnumerator Start()
	{
		yield return StartCoroutine(StartApp());

	}

	/// <summary>
	/// Returns the first module in list order that is a T; when none matches, module stays
	/// default(T) and the result is false.
	/// </summary>
	public static bool GetModule<T>(out T module)	{
		module = default(T);
		foreach (IModule item in GetInstance().mAllModules) {
			if (item is T) {
				module = (T)item;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the internal module list.
	/// </summary>
	public List<IModule> GetModules() { return new List<IModule>(mAllModules); }
	
}
