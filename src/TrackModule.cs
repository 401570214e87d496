using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns every track object, keyed by its DataNode; Show and Hide do nothing for nodes not found in
/// mAllTracks.
/// </summary>
public class TrackModule : AMapModule
{
	public Dictionary<DataNode, GameObject> mAllTracks;

	public override bool Select(DataNode pNode)
	{
		if (pNode.MapObject is Track)
		{
			pNode.MapObject.SetMode(MapObject.eMODE.SELECTED);
		}
		return true;
	}

	public override bool UnselectAll(List<DataNode> pAllNode = null)
	{
		// When a list is given, only the base class handles it; the tracks are reset only when no
		// list is passed.
		base.UnselectAll(pAllNode);
		if (pAllNode == null)
		{
			foreach (DataNode key in mAllTracks.Keys)
			{
				Unselect(key);
			}
		}
		return true;
	}

	public override bool Unselect(DataNode pNode)
	{
		// Mode 0 is unselected and Select uses 1; here it is called without checking that the
		// MapObject is a Track.
		pNode.MapObject.SetMode(MapObject.eMODE.NORMAL);
		return true;
	}

	public override bool SetMode(int pMode)
	{
		return false;
	}

	/// <summary>
	/// Creates one track per frame to keep loading responsive, then hides every track until it is
	/// asked to show.
	/// </summary>
	public override IEnumerator Setup(List<DataNode> pNodes)
	{
		mAllTracks = new Dictionary<DataNode, GameObject>();
		LoadingManager.SetSecondCompletion(0f, active: true);
		for (int i = 0; i < pNodes.Count; i++)
		{
			if (pNodes[i].MapObject != null && pNodes[i].MapObject is Track)
			{
				GameObject trackObject = (pNodes[i].MapObject as Track).CreateGameObject(this);
				trackObject.transform.SetParent(transform);
				// Add throws if the same DataNode appears twice in pNodes.
				mAllTracks.Add(pNodes[i], trackObject);
				Unselect(pNodes[i]);
				LoadingManager.SetSecondCompletion(i / (float)pNodes.Count, active: true);
				yield return null;
			}
		}
		HideAll();
	}

	public override bool Show(DataNode pNode)
	{
		if (mAllTracks.ContainsKey(pNode))
		{
			mAllTracks[pNode].SetActive(value: true);
			return true;
		}
		return false;
	}

	public override bool Hide(DataNode pNode)
	{
		if (mAllTracks.ContainsKey(pNode))
		{
			SimpleJSON.JSONNode functionNode = pNode.FunctionNode;
			// Nodes flagged always_display stay visible, and Hide reports false for them.
			if (functionNode["always_display"] == null || !functionNode["always_display"].AsBool)
			{
				mAllTracks[pNode].SetActive(value: false);
				return true;
			}
		}
		return false;
	}

	public override bool HideAll(List<DataNode> pAllNode = null)
	{
		IEnumerable<DataNode> nodeList = pAllNode;
		if (pAllNode == null)
		{
			nodeList = mAllTracks.Keys;
		}
		foreach (DataNode item in nodeList)
		{
			Hide(item);
		}
		return true;
	}

	public override bool ShowAll(List<DataNode> pAllNode = null)
	{
		IEnumerable<DataNode> nodeList = pAllNode;
		if (pAllNode == null)
		{
			nodeList = mAllTracks.Keys;
		}
		foreach (DataNode item in nodeList)
		{
			Show(item);
		}
		return true;
	}
}
