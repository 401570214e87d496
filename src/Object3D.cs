using SimpleJSON;
using UnityEngine;

/// <summary>
/// Mesh-based map object. Its mesh, texture and optional scale come from the node's world style.
/// Its world position comes from GPS coordinates.
/// </summary>
public class Object3D : MapObject 
{
	public Vector3 WorldCoordinates { get; private set; }

    // Altitude min à partir de laquelle l'objet est visible dans le 3d
    public float minAltitude;
    // Altitude max à partir de laquelle l'objet est visible dans le 3d
    public float maxAltitude;

    /// <summary>
    /// The GameObject is built only once, and later calls return the same one. RefModule is still
    /// reassigned on every call.
    /// </summary>
    public override GameObject CreateGameObject(AMapModule pModule)
	{
		RefModule = pModule;

        if (mGO == null)
        {
            mGO = new GameObject(Data.Name);
            MeshFilter meshFilter = mGO.AddComponent<MeshFilter>();
            meshFilter.mesh = Data.Behaviour.WorldStyle.GetMesh("obj");
            MeshRenderer meshRenderer = mGO.AddComponent<MeshRenderer>();

			Material material = new Material(Shader.Find("Unlit/Texture"));
			material.mainTexture = Data.Behaviour.WorldStyle.GetTexture2D("texture");
			meshRenderer.material = material;

			// When the style has no "scale" entry, the object keeps the default scale of (1, 1,
			// 1).
			if(Data.Behaviour.WorldStyle.InfoExist("scale"))
			{
				mGO.transform.localScale = Data.Behaviour.WorldStyle.GetVec3("scale");
			}

            // On le place à sa position dans le monde 3D
            mGO.transform.position = WorldCoordinates;
        }

        return mGO;
    }

    public override bool JSONNodeIsValidToCreateInstance(JSONNode pRoot)
    {
		return pRoot[cTypeTag].Value == "Mesh";
    }

    /// <summary>
    /// Coordinates are read as an [x, z] pair, and altitude is forced to 0 before conversion to
    /// world space.
    /// </summary>
    public override void LoadObject(JSONNode pRoot)
    {
        // On calcul la position du point
        WorldCoordinates = BaseApplication.GetInstance().CoordSystem.GPSToWorld(new Vector3(pRoot[cCoordinatesTag][0].AsFloat, 0, pRoot[cCoordinatesTag][1].AsFloat));
    }

    public override void SetMode(int mode)
    {
        // Pas d'exception pour les 3D
    }

	/// <summary>
	/// A non-empty URL with a known point of view takes priority. An empty or unknown URL falls
	/// back to framing the mesh itself.
	/// </summary>
	public override Vector3 GetCamPositionToViewObject(string url)
	{
		if (url != "")
		{
			POVModule povMod;
			BaseApplication.GetModule(out povMod);
			Vector3 pos;
			if (povMod.GetPosForURL(url, out pos))
				return pos;
		}
		
		return GetCamPositionToViewObject();
	}
	
	/// <summary>
	/// Frames the camera on every vertex in world space, so the object's scale and rotation are
	/// included. Without a MeshFilter, the result is just the object's position.
	/// </summary>
	public override Vector3 GetCamPositionToViewObject()
	{
		var res = gameObject.transform.position;

		if (gameObject.GetComponent<MeshFilter>() != null)
		{
			Mesh mesh = gameObject.GetComponent<MeshFilter>().mesh;
			// Récupère les sommets du mesh en World
			var localVertices = mesh.vertices;
			Vector3[] verticesWorld = new Vector3[localVertices.Length];
			for (int i = 0; i < verticesWorld.Length; i++)
			{
				verticesWorld[i] = gameObject.transform.TransformPoint(localVertices[i]);
			}

			res = BaseApplication.GetInstance().CameraMgr.CenteringCoordsOn(verticesWorld);
		}
		
		return res;
	}

    public void Select()
    {
    }

    public void Unselect()
    {
    } 
}
