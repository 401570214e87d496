/*
 * Turns a JSON LineString into a track. LoadObject reads and thins the coordinates, converts them
 * to world points, and measures length and terrain altitude range. CreateGameObject then builds
 * the mesh once and feeds shader parameters from that data, so LoadObject must run first. SetMode
 * switches transparency and owns one Selector instance that exists only while the track is
 * selected.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public class Track : MapObject
{
	protected const string cTrackOrientationTag = "type_trajet";

	private GameObject selector;

	public float Distance { get; protected set; }
	public Vector3[] Points { get; set; }
	public bool Clickable { get; protected set; }
	public TrackOrientation Orientation { get; protected set; }
	public float LengthInMeters { get; protected set; }
	public bool Simulable { get; protected set; }

	public float minAltitude { get; protected set; }
	public float maxAltitude { get; protected set; }

	public override GameObject CreateGameObject(AMapModule pModule)
	{
		// Builds only on the first call; later calls return the cached mGO.
		if (mGO == null)
		{
			RefModule = pModule;
			mGO = TrackBuilder.CreateTrack(this, Data.Behaviour.WorldStyle);
			MeshRenderer lRenderer = mGO.GetComponent<MeshRenderer>();
			if (lRenderer != null)
			{
				// _Speed is always 4; _DirectionCW is 1 only for Loop tracks, which depends on
				// Orientation set in LoadObject.
				lRenderer.material.SetFloat("_Speed", GetSpeed());
				lRenderer.material.SetFloat("_DirectionCW", (Orientation == TrackOrientation.Loop) ? 1 : 0);
			}
			// Child renderers of gameObject get the highlight decal texture and the same direction
			// flag, but no speed.
			for (int i = 0; i < gameObject.transform.childCount; i++)
			{
				lRenderer = gameObject.transform.GetChild (i).GetComponent<MeshRenderer> ();
				if (lRenderer != null)
				{
					lRenderer.material.SetTexture("_DecalTex", TrackBuilder.highlightTex);
					lRenderer.material.SetFloat("_DirectionCW", (Orientation == TrackOrientation.Loop) ? 1 : 0);
				}
			}
		}

		return mGO;
	}

	public override bool JSONNodeIsValidToCreateInstance(JSONNode pRoot)
	{
		return pRoot[cTypeTag].Value == "LineString";
	}

	public override void LoadObject(JSONNode pRoot)
	{
		Points = ConvertAndSimplifyPoint(pRoot);

        Clickable = true;
        Orientation = TrackOrientation.Roundtrip;
        Simulable = true;
        LengthInMeters = 0.0f;

        // Sums the segment lengths of the world points and divides by the coordinate scale; a
        // single point gives 0.
        for (int i = 1; i < Points.Length; i++)
		{
            LengthInMeters += Vector3.Distance(Points[i - 1], Points[i]);
        }
        LengthInMeters /= BaseApplication.GetInstance().CoordSystem.Scale;

        // The default is Roundtrip; only the content value "boucle" under the orientation tag
        // makes it a Loop.
        if (Data.ContentNode[cTrackOrientationTag] != null && Data.ContentNode[cTrackOrientationTag].Value == "boucle")
        {
            Orientation = TrackOrientation.Loop;
        }
	}

	protected virtual Vector3[] ConvertAndSimplifyPoint(JSONNode pRoot)
	{
		ICoordinatesSystem lCoordSys = BaseApplication.GetInstance().CoordSystem;

		JSONNode jsonCoordinates = pRoot[cCoordinatesTag];
		// Each coordinate pair maps its first value to x and its second to z, with y left at 0
		// until world conversion.
		Vector3[] vCoordinates = new Vector3[jsonCoordinates.Count];
		for (int i = 0; i < jsonCoordinates.Count; i++)
		{
			vCoordinates[i] = new Vector3 (jsonCoordinates [i] [0].AsFloat, 0, jsonCoordinates [i] [1].AsFloat);
		}

		List<Vector3> lSimplifiedPoints = new List<Vector3>();

		float lMinAcceptDist = 1.0f;
		float lMinWarnDist = 1000.0f;

		// The first point is always kept. A later point is kept only if it lies more than 1 unit
		// from the last kept point, measured on raw coordinates, so runs of close points collapse
		// to their first.
		for (int i = 0; i < vCoordinates.Length; i++)
        {
      if (i == 0)
        lSimplifiedPoints.Add(vCoordinates[i]);
      else {
        float lDist = Vector3.Distance(lSimplifiedPoints[lSimplifiedPoints.Count - 1], vCoordinates[i]);
        if (lDist > lMinAcceptDist)
          lSimplifiedPoints.Add(vCoordinates[i]);
        // A gap over 1000 units only logs a warning; the point is still kept.
        if (lDist > lMinWarnDist)
          Debug.LogWarning("Possible Issue with the track : " + Data.Name);
      }
    }

    // Keeps even indices until at most 21000 remain, e.g. 50000 becomes 25000, then 12500; with an
    // even count the final point is dropped.
    while (lSimplifiedPoints.Count > 21000)
    {
      List<Vector3> points = new List<Vector3>();
      for (int i = 0; i < lSimplifiedPoints.Count; i += 2)
      {
        points.Add(lSimplifiedPoints[i]);
      }
      lSimplifiedPoints = points;
    }

    Vector3[] lWorldPoints = lCoordSys.GPSToWorld(lSimplifiedPoints.ToArray());
		// One terrain altitude per world point, used only for the min and max range.
		float[] altitudes = BaseApplication.GetInstance().WorldMng.GetTerrainAltitudeUnder(lWorldPoints);

		minAltitude = float.MaxValue;
		maxAltitude = float.MinValue;
		Distance = 0.0f;
		for (int i = 0; i < lWorldPoints.Length; i++)
		{
			if (altitudes[i] < minAltitude)
				minAltitude = altitudes[i];
			if (altitudes[i] > maxAltitude)
				maxAltitude = altitudes[i];

			if (i != 0)
				Distance += Vector3.Distance(lWorldPoints[i - 1], lWorldPoints[i]);
		}
		// This is the same sum as LengthInMeters in LoadObject, further divided by 1000, so
		// Distance equals LengthInMeters / 1000.
		Distance /= BaseApplication.GetInstance().CoordSystem.Scale;
		Distance /= 1000;

		return lWorldPoints;
	}

	protected float GetSpeed()
	{
		return 4.0f;
	}

	public override void SetMode(int mode)
	{
		switch (mode)
		{
			case eMODE.SELECTED: // Select
				// The Selector prefab is created once per selection and set to run along this
				// track from its start.
				if (selector == null)
				{
					selector = GameObject.Instantiate(Resources.Load<GameObject>("Selector"));
					selector.GetComponent<Selector>().SetTrack(this);
				}
				// mGO must already be built by CreateGameObject, otherwise this call fails.
				MeshRenderer lRenderer = mGO.GetComponent<MeshRenderer>();
				if (lRenderer != null)
				{
					Color lColor = lRenderer.material.color;
					lColor.a = 0.8f;
					lRenderer.material.color = lColor;
				}
				for (int i = 0; i < gameObject.transform.childCount; i++)
				{
					lRenderer = gameObject.transform.GetChild (i).GetComponent<MeshRenderer> ();
					if (lRenderer != null)
					{
						Color lColor = lRenderer.material.color;
						lColor.a = 0.8f;
						lRenderer.material.color = lColor;
					}
				}
				break;
			// Hover removes any running selector and fades the mesh and its children to alpha 0.3.
			case 2: // Hover
				if (selector != null)
				{
					GameObject.Destroy(selector);
					selector = null;
				}
				lRenderer = mGO.GetComponent<MeshRenderer>();
				if (lRenderer != null)
				{
					Color lColor = lRenderer.material.color;
					lColor.a = 0.3f;
					lRenderer.material.color = lColor;
				}
				for (int i = 0; i < gameObject.transform.childCount; i++)
				{
					lRenderer = gameObject.transform.GetChild (i).GetComponent<MeshRenderer> ();
					if (lRenderer != null)
					{
						Color lColor = lRenderer.material.color;
						lColor.a = 0.3f;
						lRenderer.material.color = lColor;
					}
				}
				break;
			// Any other mode removes the selector and restores alpha 0.8.
			default: // Reset or Invisible;
				if (selector != null)
				{
					GameObject.Destroy(selector);
					selector = null;
				}
				lRenderer = mGO.GetComponent<MeshRenderer>();
				if (lRenderer != null)
				{
					Color lColor = lRenderer.material.color;
					lColor.a = 0.8f;
					lRenderer.material.color = lColor;
				}
				for (int i = 0; i < gameObject.transform.childCount; i++)
				{
					lRenderer = gameObject.transform.GetChild (i).GetComponent<MeshRenderer> ();
					if (lRenderer != null)
					{
						Color lColor = lRenderer.material.color;
						lColor.a = 0.8f;
						lRenderer.material.color = lColor;
					}
				}
				break;
		}
	}

	public override Vector3 GetCamPositionToViewObject(string url)
	{
		// An empty URL, or one with no registered point of view, falls back to centring on all
		// track points.
		if (url != "")
		{
			POVModule lPOVModule;
			BaseApplication.GetModule<POVModule>(out lPOVModule);

			Vector3 lCenteringPOV;
			if (lPOVModule.GetPosForURL(url, out lCenteringPOV))
			{
				return lCenteringPOV;
			}
		}
		return GetCamPositionToViewObject();
	}

	public override Vector3 GetCamPositionToViewObject()
	{
		return BaseApplication.GetInstance().CameraMgr.CenteringCoordsOn(Points);
	}
}
