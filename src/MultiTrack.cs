/*
 * Turns a multi-line track into either one continuous path or a set of separately drawn pieces.
 * ConvertPoints reads every segment, then joins segments end to end, each time picking the
 * remaining one with the nearest end and reversing it when needed. If the nearest gap exceeds 200
 * the track is flagged as not simulable. A simulable track is thinned, projected to world space
 * and measured for length and altitude range into Points; otherwise each raw segment is projected
 * on its own into MultiPoints. CreateGameObject then builds one track object or one child per
 * segment according to that flag, so LoadObject must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.Linq;

public class MultiTrack : Track
{
    /// <summary>
    /// Filled only on the non-continuous path, with one world-space array per raw segment.
    /// </summary>
    List<Vector3[]> MultiPoints = new List<Vector3[]>();
    public override GameObject CreateGameObject(AMapModule pModule)
    {
        if (mGO == null)
        {
            RefModule = pModule;
            // Simulable is decided in ConvertPoints.
            if (Simulable)
            {
                mGO = TrackBuilder.CreateTrack(this, Data.Behaviour.WorldStyle);
            }
            else
            {
                mGO = new GameObject(Data.Url);
                for(int i = 0 ; i < MultiPoints.Count ; ++i)
                {
                    // Each raw segment gets its own child object; a null result is logged and
                    // skipped, and the remaining segments still build.
                    GameObject tmpGO = TrackBuilder.CreateTrack(MultiPoints[i], Data.Behaviour.WorldStyle, this);
                    if(tmpGO != null)
                    {                        
                        tmpGO.transform.SetParent(mGO.transform);
                    }else
                    {
                        Debug.LogError("Issue with MultiTrack : " + Data.Url);
                    }   
                }
            }
        }
        return mGO;
    }

    public override bool JSONNodeIsValidToCreateInstance (JSONNode pRoot)
    {
        return pRoot[cTypeTag].Value == "MultiLineString";
    }

    public override void LoadObject(JSONNode pRoot)
    {
        ConvertPoints (pRoot);
        Clickable = true;
        // Round trip is the default; only the orientation value "boucle" switches it to Loop.
        Orientation = TrackOrientation.Roundtrip;
        if (Data.ContentNode[cTrackOrientationTag] != null && Data.ContentNode[cTrackOrientationTag].Value == "boucle")
        {
            Orientation = TrackOrientation.Loop;
        }
    }

    /// <summary>
    /// Smallest of the four distances between the first and last points of the two lists. Both
    /// lists must be non-empty.
    /// </summary>
    private float MinDistanceBetweenEnded(List<Vector3> lTrack1, List<Vector3> lTrack2)
    {
        return Mathf.Min(Vector3.Distance(lTrack1[0], lTrack2[0])
              , Vector3.Distance(lTrack1[0], lTrack2[lTrack2.Count-1])
              , Vector3.Distance(lTrack1[lTrack1.Count-1], lTrack2[0])
              , Vector3.Distance(lTrack1[lTrack1.Count-1], lTrack2[lTrack2.Count-1]));
    }

    /// <summary>
    /// Joins two point lists at whichever pair of ends is closest, reversing lTrack2 in place when
    /// its direction must flip, so the caller's list is changed. The four tests mirror
    /// MinDistanceBetweenEnded in the same order, so on ties the first matching case wins. Example:
    /// if track1's last point is nearest track2's first point, the result is track1 followed by
    /// track2 unchanged.
    /// </summary>
    private List<Vector3> BindTrack(List<Vector3> lTrack1, List<Vector3> lTrack2)
    {
        List<Vector3> lResult = new List<Vector3>();
        float lMinDist = MinDistanceBetweenEnded(lTrack1, lTrack2);

        // Start meets start: reversed track2 ends with its old first point, which then sits next
        // to track1's first point.
        if(lMinDist == Vector3.Distance(lTrack1[0], lTrack2[0]))
        {
            lTrack2.Reverse();
            lResult.AddRange(lTrack2);
            lResult.AddRange(lTrack1);
        }
        else if(lMinDist == Vector3.Distance(lTrack1[0], lTrack2[lTrack2.Count-1]))
        { 
           lResult.AddRange(lTrack2);
           lResult.AddRange(lTrack1);
        }
        else if(lMinDist == Vector3.Distance(lTrack1[lTrack1.Count-1], lTrack2[0]))
        {
           lResult.AddRange(lTrack1);
           lResult.AddRange(lTrack2);
        }
        else if(lMinDist == Vector3.Distance(lTrack1[lTrack1.Count-1], lTrack2[lTrack2.Count-1]))
        {
            lTrack2.Reverse();
            lResult.AddRange(lTrack1);
            lResult.AddRange(lTrack2);
        }
        return lResult;
    }
    
    /// <summary>
    /// Fills Points, Distance and the altitude range from the coordinate lists, sets Simulable, and
    /// fills MultiPoints when Simulable ends up false.
    /// </summary>
    protected void ConvertPoints(JSONNode pRoot)
    {
        ICoordinatesSystem lCoordsSystem = BaseApplication.GetInstance().CoordSystem;
        JSONNode lNodeCoord = pRoot[cCoordinatesTag];
        Vector3[] lPoints = null;

        List<List<Vector3>> lPointLists = new List<List<Vector3>>();
        List<List<Vector3>> lPointRowLists = new List<List<Vector3>>();

        for(int i = 0 ; i < pRoot[cCoordinatesTag].Count ;++i)
        {
            List<Vector3> lValues = new List<Vector3>();
            for(int j = 0 ; j < pRoot[cCoordinatesTag][i].Count ; ++j)
            {
                // Each pair becomes (x, 0, z) as for point features, still in GPS units.
                lValues.Add(new Vector3(pRoot[cCoordinatesTag][i][j][0].AsFloat, 0f, pRoot[cCoordinatesTag][i][j][1].AsFloat));
            }

            // Segments with two or fewer distinct points are left out of chaining but still kept
            // in lPointRowLists, which the non-continuous path draws.
            if(lValues.Distinct().Count() > 2) // Remove Points
            {
                lPointLists.Add(lValues);
            }
            lPointRowLists.Add(lValues);
        }

        // When no segment has more than two distinct points, such as straight pieces, every
        // segment is chained.
        if (lPointLists.Count == 0)
        {
            lPointLists.AddRange(lPointRowLists);
        }
        List<Vector3> tmpResult = new List<Vector3>();
        // The first kept segment seeds the chain; with no segments at all there is nothing to seed
        // and this index throws.
        tmpResult.AddRange(lPointLists[0]);
        lPointLists.RemoveAt(0);

        Simulable = true;
        while(lPointLists.Count != 0)
        {
            float lMinDist = float.MaxValue;
            int idTrack = -1;
            // Scans every remaining segment for the one with an end nearest to either end of the
            // chain. Only a strictly smaller distance replaces the best, and the scan runs from
            // the last index down, so on ties the highest index wins.
            for(int i = lPointLists.Count - 1 ; i>= 0  ; --i)
            {
                float lDTrack = MinDistanceBetweenEnded(tmpResult, lPointLists[i]);
                if(lDTrack < lMinDist)
                {
                    lMinDist = lDTrack;
                    idTrack = i;
                }
            }
            // A gap over 200 m marks the track as not continuous, and the raw segments are then
            // drawn one by one.
            if(lMinDist > 200)
            {
                // Dead curve
                Simulable = false;
                break;
            }

            // BindTrack may reverse the chosen segment in place before it is removed.
            tmpResult = BindTrack(tmpResult, lPointLists[idTrack]);
            lPointLists.RemoveAt(idTrack);
        }
        lPoints = tmpResult.ToArray();

        if(Simulable)
        {
            List<Vector3> tmpList = new List<Vector3>();
            int totalPoints = lPoints.Length;
            // A point within 1 of the last kept point is dropped; a jump over 1000 between raw
            // neighbours only logs a warning. Both distances are measured before conversion to
            // world space.
            float minDist = 1;
            float maxDist = 1000;
            for (int i = 0; i < lPoints.Length; ++i)
            {
                if (i == 0)
                {
                    tmpList.Add (lPoints[i]);
                }
                else
                {
                    if (Vector3.Distance (tmpList[tmpList.Count - 1], lPoints[i]) > minDist)
                    {
                        tmpList.Add(lPoints[i]);
                    }
                    if(Vector3.Distance (lPoints[i - 1], lPoints[i]) > maxDist)
                    {
                        Debug.LogWarning ("Possible Issue with the track : " + Data.Name);
                    }
                }
            }

            // Halves the list by keeping even indices until it has at most 21000 points. Example:
            // 50000 points become 25000, then 12500. The first point always survives.
            while (tmpList.Count > 21000)
            {
                List<Vector3> Old = tmpList;
                tmpList = new List<Vector3>();
                for(int i = 0 ; i < Old.Count ; i = i + 2)
                {
                    tmpList.Add (Old[i]);
                }
            }
            // Only the thinned list is converted to world space; Alts is indexed alongside Points.
            Points = lCoordsSystem.GPSToWorld(tmpList.ToArray());
            float[] Alts = BaseApplication.GetInstance().WorldMng.GetTerrainAltitudeUnder(Points);
            minAltitude = float.MaxValue;
            maxAltitude = float.MinValue;
            // Length is summed in world units, then divided by the coordinate system's scale and
            // by 1000.
            Distance = 0;
            for(int i = 0 ; i < Points.Length ; ++i)
            {
                if(Alts[i] < minAltitude) minAltitude = Alts[i];
                if(Alts[i] > maxAltitude) maxAltitude = Alts[i];
                if(i != 0)
                {
                    Distance += Vector3.Distance(Points[i - 1], Points[i]);
                }
            }            
            Distance /= BaseApplication.GetInstance().CoordSystem.Scale;
            Distance /= 1000; // For KM
        }
        else
        {
            Debug.LogWarning (Data.Name + " : la trace n'est pas continue");
            Distance = 0;
            // Every raw segment, including those skipped during chaining, is converted and stored.
            // Distance sums only within segments, so gaps between them add nothing.
            List<Vector3> allPts = new List<Vector3>();
            for(int j = 0 ; j < lPointRowLists.Count ; ++j)
            { 
                Vector3[] tmpPoints = lCoordsSystem.GPSToWorld(lPointRowLists[j].ToArray());
                MultiPoints.Add(tmpPoints);
                allPts.AddRange(tmpPoints);
                for(int i = 0 ; i < tmpPoints.Length ; ++i)
                {
                    if(i != 0)
                    {
                        Distance += Vector3.Distance(tmpPoints[i - 1], tmpPoints[i]);
                    }
                }
            }            
            Distance /= BaseApplication.GetInstance().CoordSystem.Scale;
            Distance /= 1000; // For KM

            // Here Points is all segments concatenated, used for the altitude range and for camera
            // centering.
            Points = allPts.ToArray();
            float[] Alts = BaseApplication.GetInstance().WorldMng.GetTerrainAltitudeUnder(Points);
            minAltitude = float.MaxValue;
            maxAltitude = float.MinValue;
            for(int i = 0 ; i < Points.Length ; ++i)
            {
                if(Alts[i] < minAltitude) minAltitude = Alts[i];
                if(Alts[i] > maxAltitude) maxAltitude = Alts[i];
            } 
        }
    }

    public override Vector3 GetCamPositionToViewObject()
    {
        return BaseApplication.GetInstance().CameraMgr.CenteringCoordsOn(Points);
    }
}
