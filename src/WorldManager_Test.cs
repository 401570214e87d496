/*
 * Implements the world and coordinate interfaces as a flat test world. Terrain is the y=0 plane,
 * every altitude query returns zero, and tile-related calls do nothing. Coordinates map by
 * subtracting a fixed offset from x and z and then scaling by 2^-7. Setup must run before SetMode,
 * since it builds the slab, loads the test material and creates the QuadTree. IsReady reports true
 * even before Setup has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WorldManager_Test : MonoBehaviour, IWorldManager, ICoordinatesSystem
{
	private GameObject mPlane = null;

	public float noAltitudeValue => 0f;

	/// <summary>
	/// 2^-7 is 1/128, so 128 GPS units make one world unit.
	/// </summary>
	public float Scale => Mathf.Pow(2, -7);

	public QuadTree Qt { get; set; }

	/// <summary>
	/// Offset.x is subtracted from x and Offset.y from z; y gets no offset.
	/// </summary>
	public Vector2 Offset => new Vector2(660201, 6448866);

	public bool IsReady()
	{
		return true;
	}

	public void Activate()
	{
	}

	public void Deactivate()
	{
	}

	public void ForceUpdateTile()
	{
	}

	public float GetAltitudeFromGround(Vector3 pos)
	{
		return 0f;
	}

	public float[] GetAltitudeFromGround(Vector3[] pos)
	{
		// The array overloads return one result per input, so an empty array gives an empty
		// result.
		float[] ret = new float[pos.Length];
		for (int i = 0; i < ret.Length; i++)
		{
			ret[i] = 0f;
		}
		return ret;
	}

	public float GetTerrainAltitudeUnder(Vector3 pos)
	{
		return 0f;
	}

	public float[] GetTerrainAltitudeUnder(Vector3[] pos)
	{
		float[] ret = new float[pos.Length];
		for (int i = 0; i < ret.Length; i++)
		{
			ret[i] = GetTerrainAltitudeUnder(pos[i]);
		}
		return ret;
	}

	public Vector3 VerticalProjectPositionsOnTerrain(Vector3 pos)
	{
		pos.y = 0f;
		return pos;
	}

	public Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos)
	{
		Vector3[] ret = new Vector3[pos.Length];
		for (int i = 0; i < ret.Length; i++)
		{
			ret[i] = VerticalProjectPositionsOnTerrain(pos[i]);
		}
		return ret;
	}

	/// <summary>
	/// y is scaled but not offset. For example, (660329, 0, 6448994) maps to (1, 0, 1).
	/// </summary>
	public Vector3 GPSToWorld(Vector3 pGPSCoord)
	{
        //the screen space is x, z not x, y...
		pGPSCoord.x -= Offset.x;
		pGPSCoord.z -= Offset.y;

		return pGPSCoord * Scale;
	}

	public Vector3[] GPSToWorld(Vector3[] pGPSCoord)
	{
		Vector3[] world = new Vector3[pGPSCoord.Length];

		for (int i = 0; i < world.Length; i++)
		{
			world[i] = GPSToWorld(pGPSCoord[i]);
		}

		return world;
	}

	/// <summary>
	/// Undoes GPSToWorld on x and z: world (1,0,1) gives (660329, 0, 6448994).
	/// </summary>
	public Vector3 WorldToGPS(Vector3 pWorldCoord)
	{
		pWorldCoord /= Scale;
		pWorldCoord.x += Offset.x;
		// y is forced to 0, so an altitude does not survive a round trip.
		pWorldCoord.y = 0f;
		pWorldCoord.z += Offset.y;
		return pWorldCoord;
	}

	public Vector3[] WorldToGPS(Vector3[] pWorldCoord)
	{
		Vector3[] gps = new Vector3[pWorldCoord.Length];

		for (int i = 0; i < gps.Length; i++)
		{
			gps[i] = WorldToGPS(pWorldCoord[i]);
		}

		return gps;
	}

	/// <summary>
	/// Tests against the mathematical y=0 plane, not the slab collider. A ray parallel to the plane
	/// or pointing away from it misses, and collisionPoint stays at zero.
	/// </summary>
	public bool RaycastOnTerrain(Ray pRay, out Vector3 collisionPoint)
	{
		Plane plane = new Plane(Vector3.up, Vector3.zero);
		float enter = 0f;
		bool isHit = plane.Raycast(pRay, out enter);
		collisionPoint = Vector3.zero;
		if (isHit)
		{
			collisionPoint = pRay.origin + pRay.direction.normalized * enter;
			return isHit;
		}
		else
			Debug.Log("No collision");

		return isHit;
	}

	//Utilisé pour récuperer les modes
	public void SetMode(int pMode)
	{
		switch (pMode)
		{
			// Unlisted modes are ignored. mPlane is null until Setup has run.
			case 0://Afficher mnt
				mPlane.SetActive(true);
				break;
			case 1://Cacher mnt
				mPlane.SetActive(false);
				break;
			case 2: //Couleur blanche
				// Reading Renderer.material gives this renderer its own material copy, so the
				// colour change affects only this slab.
				mPlane.GetComponent<Renderer>().material.color = Color.white;
				break;
			case 3://Couleur rouge
				mPlane.GetComponent<Renderer>().material.color = Color.red;
				break;
		}
	}

	public void Setup()
	{
		mPlane = GameObject.CreatePrimitive(PrimitiveType.Cube);
		// The cube's default collider is removed at once, so the BoxCollider added next is its
		// only collider.
		DestroyImmediate(mPlane.GetComponent<Collider>());
		mPlane.AddComponent<BoxCollider>();
		mPlane.GetComponent<Collider>().enabled = false;
		mPlane.GetComponent<Collider>().enabled = true;

		// A slab one unit thick whose top face is the y=0 plane.
		mPlane.transform.position = Vector3.down * 0.5f;
		// The slab spans 2500 by 2500 around the origin, while the quadtree bounds cover 5000 by
		// 5000.
		mPlane.transform.localScale = new Vector3(2500, 1, 2500);
		mPlane.transform.SetParent(transform);
		mPlane.GetComponent<Renderer>().material = Resources.Load<Material>("Tests/worldTest");

		// Debug Map Here
		Bounds bounds = new Bounds(Vector3.zero, new Vector3(5000, 1, 5000));
		Qt = new QuadTree(bounds, 11, 1000);

		// hack disables the collider one frame later and re-enables it the frame after that.
		StartCoroutine(hack());

	}
	IEnumerator hack()
	{
		yield return null;
		mPlane.GetComponent<Collider>().enabled = false;
		yield return null;
		mPlane.GetComponent<Collider>().enabled = true;
	}

	public void RegisterForActiveTilesNotification(INodeUpdateListener listener)
	{
	}

	public List<string> GetActiveTiles()
	{
		return new List<string>();
	}

	public void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer)
	{
    }

    public bool RaycastOnTerrain(Ray ray, out Vector3 collisionPoint, out GameObject tile)
    {
        // This flat world has no tiles, so tile is always null.
        tile = null;
        return RaycastOnTerrain(ray, out collisionPoint);
    }

    public void SetNoDataTile()
    {
    }
}
