/*
 * Data holder for one landmark: its world position and ids, plus its neighbours, each paired with
 * a distance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct NeighboursStruct {

	public Landmark landmark;
	public float distance;
	public NeighboursStruct(Landmark pLandmark , float pDistance) {
		landmark = pLandmark;
		distance = pDistance;
	}
}

public class Landmark {

    public bool debug;
	public int population;
	public bool important;
	public string landmarkName;
	public Vector3 worldPos;
	public string id;
	public string region;
	public string dpt;
	public int pixelIndex;
	public float alpha;

	private NeighboursStruct[] mNeighbours = null;

	public NeighboursStruct[] Neighbours
	{
		get
		{
			// The first read snapshots NeighboursTmp; entries added to it afterwards never show up
			// here.
			if (mNeighbours == null) {
				mNeighbours = NeighboursTmp.ToArray();
			}

			return mNeighbours;
		}
	}

    public bool isVisible = true;
    public bool test = true;

     public List<NeighboursStruct> NeighboursTmp = new List<NeighboursStruct>();
};
