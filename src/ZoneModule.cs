/*
 * Turns zone polygons into per-tile line segments and packs the visible ones into two flat buffers
 * that are handed to the world renderer through RefreshZoneBuffer. Setup must run first. It gives
 * each zone a ushort ident, then clips its outline against every quadtree node it overlaps,
 * decimates the clipped pieces and closes them along the node border, and stores the pieces per
 * node name. BuildBufferFromActiveTileSegmentData then reads that store, the visible set and the
 * selection state. For each active zone in a tile it writes a 4-int header entry, and 4 floats
 * (x,z of both ends) per segment. Show, hide and select calls only change those sets, and most of
 * them then force a tile refresh so the buffers get rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class ZoneModule : AMapModule, INodeUpdateListener
{
    /// <summary>
    /// Maps each quadtree node name to one clipped piece per zone that overlaps that node. It is
    /// filled once in Setup and only read afterwards.
    /// </summary>
    public Dictionary<string, List<WindowedZoneData>> perTileSegmentsSoup;

    /// <summary>
    /// Idents of the zones that are written into the buffers. A zone that is not in this set gets
    /// neither a header entry nor segment data.
    /// </summary>
    HashSet<ushort> activeZonesIdents = new HashSet<ushort>();

    // Si la zone est sélectionné (cliqué) par l'utilisateur
    HashSet<ushort> mZoneSelected = new HashSet<ushort>();
    /// <summary>
    /// Maps a tile name to {index of its first header entry, number of entries}. The index counts
    /// 4-int entries, not ints, and the map is rebuilt on every buffer build.
    /// </summary>
    Dictionary<string, int[]> perTileHeaderAddress = new Dictionary<string, int[]>();
    /// <summary>
    /// Holds idents 0..n-1 in the order Setup met the zones. ShowAll uses it to make every zone
    /// visible.
    /// </summary>
    public ushort[] allZonesIdents;

    /// <summary>
    /// Maps each zone ident to the two-element array from Geometry.GetCentroidAndMaxRadius,
    /// computed from terrain-projected points.
    /// </summary>
    Dictionary<ushort, Vector3[]> perZoneCentroidsAndRadii = new Dictionary<ushort, Vector3[]>();

    /// <summary>
    /// IdByDataNode and DataNodeById form a two-way map that is filled in the same Setup step, so
    /// the two always hold the same pairs.
    /// </summary>
    Dictionary<DataNode, ushort> IdByDataNode = new Dictionary<DataNode, ushort>();
    Dictionary<ushort, DataNode> DataNodeById = new Dictionary<ushort, DataNode>();

    IWorldManager world;
    ICoordinatesSystem coordSys;
    /// <summary>
    /// The single primary zone. Its header gets selection code 3, which wins over membership in
    /// mZoneSelected.
    /// </summary>
    ushort? selectedZone = null;

    /// <summary>
    /// Holds 4 floats per segment (x,z of the start, then x,z of the end). It is allocated once at
    /// 64000 floats, which is 16000 segments, and writing past that throws.
    /// </summary>
    public float[] dataBuffer;
    /// <summary>
    /// Holds 4 ints per zone-in-tile entry: ident, index of its first segment in dataBuffer,
    /// segment count, and colorIndex&lt;&lt;2 | selection code.
    /// </summary>
    public int[] headersBuffer;
    public int headersBufferLen;
    /// <summary>
    /// dataBufferLen and headersBufferLen are the filled lengths in floats and ints. They are not
    /// counts of segments or entries.
    /// </summary>
    public int dataBufferLen;

    string[] tileNames;
    bool test = false;


    /// <summary>
    /// Adds the zone to the visible set and makes it both the primary zone and the only member of
    /// mZoneSelected. It does not force a tile refresh, so the new header codes appear on the next
    /// rebuild.
    /// </summary>
    public override bool Select(DataNode pNode)
    {
        ushort zoneid = this.IdByDataNode[pNode];
        // The check only avoids a redundant Add, because the HashSet already ignores duplicates.
        if (!activeZonesIdents.Contains(zoneid))
        {
            activeZonesIdents.Add(zoneid);
        }
        selectedZone = zoneid;

        mZoneSelected.Clear();
        // Only pNode's zone is selected. pNode must be known, or the lookup throws.
        mZoneSelected.Add(zoneid);

        return true;
    }

    public ushort? GetSelectedZone()
    {
        return selectedZone;

    }
    /// <summary>
    /// Clears the selection state but leaves visibility alone. pAllNode is ignored and no refresh
    /// is forced.
    /// </summary>
    public override bool UnselectAll(List<DataNode> pAllNode = null)
    {
        selectedZone = null;
        mZoneSelected.Clear();
        return true;
    }

    /// <summary>
    /// Ignores pNode and clears the whole selection, exactly as UnselectAll does.
    /// </summary>
    public override bool Unselect(DataNode pNode)
    {
        selectedZone = null;

        mZoneSelected.Clear();

        return true;
    }

    /// <summary>
    /// Removes the zone from the visible set but leaves it in the selection sets. An unknown node
    /// throws inside the try, which only logs it, and the refresh still runs.
    /// </summary>
    public override bool Hide(DataNode pNode)
    {
        try
        {

            // Throws KeyNotFoundException when pNode was not registered in Setup.
            ushort zoneid = this.IdByDataNode[pNode];
            activeZonesIdents.Remove(zoneid);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + " : "+pNode.Url);
        }
        // A refresh is needed because visibility only reaches the buffers through a rebuild.
        BaseApplication.GetInstance().WorldMng.ForceUpdateTile();
        return true;
    }

    /// <summary>
    /// Resets visibility and selection in one step, so the next rebuild writes no header entries at
    /// all.
    /// </summary>
    public override bool HideAll(List<DataNode> pAllNode = null)
    {
        selectedZone = null;
        activeZonesIdents.Clear();
        mZoneSelected.Clear();
        BaseApplication.GetInstance().WorldMng.ForceUpdateTile();
        return true;
    }

    /// <summary>
    /// An unknown node is logged and skipped. The refresh still runs, so each call costs one
    /// rebuild.
    /// </summary>
    public override bool Show(DataNode pNode)
    {
        try
        {

            ushort zoneid = this.IdByDataNode[pNode];
            if (!activeZonesIdents.Contains(zoneid))
            {
                activeZonesIdents.Add(zoneid);
            }
        }
        catch (Exception e)
        {
           
            Debug.LogError(e.Message + " : "+pNode.Url);
        }
        BaseApplication.GetInstance().WorldMng.ForceUpdateTile();
        return true;
    }

    /// <summary>
    /// With no list, every zone becomes visible and the selection set is cleared. With a list, only
    /// nodes whose MapObject is a Zone are shown, one refresh per node.
    /// </summary>
    public override bool ShowAll(List<DataNode> pAllNode = null)
    {
        if (pAllNode == null)
        {
            // Passing false replaces the visible set rather than adding to it.
            SetActiveZones(allZonesIdents, false);
        }
        else {
            // Each Show call forces its own refresh, so a list of n zones triggers n rebuilds.
            for (int index = 0; index < pAllNode.Count; index++)
            {
                if (pAllNode[index].MapObject is Zone)
                {
                    Show(pAllNode[index]);
                }
            }
        }
        return true;
    }

    public override bool SetMode(int pMode)
    {
        return true;
    }

    /** Active/Désactive UNE zone **/
    public void SetActiveZone(DataNode pNode, bool add)
    {
        // Wraps the node in a one-element list so that the id-array overload holds the only logic.
        List<DataNode> data = new List<DataNode>();
        data.Add(pNode);
        SetActiveZones(data, add);
    }

    /** Active/Désactive UNE liste de zone **/
    public void SetActiveZones(List<DataNode> pNodes, bool add)
    {
        // Nodes that are not registered are silently dropped instead of throwing.
        List<ushort> data = new List<ushort>();
        for (int i = 0; i < pNodes.Count; i++)
        {

            // Both overloads above end here.
            if (IdByDataNode.ContainsKey(pNodes[i]))
            {
                data.Add(IdByDataNode[pNodes[i]]);
            }
        }
        SetActiveZones(data.ToArray(), add);
    }

    /** Active/Désactive UNE liste de Zone à partir des identifiants de Zone **/
    public void SetActiveZones(ushort[] activeZones, bool add)
    {
        // Changing visibility this way always empties mZoneSelected, even when add is true.
        // selectedZone is left untouched.
        mZoneSelected.Clear();

        if (!add)
        {

            // With add false, the array becomes the whole visible set. An empty array hides every
            // zone.
            this.activeZonesIdents = new HashSet<ushort>(activeZones);
        }
        else
        {

            // With add true, the idents are unioned into the set, and duplicates have no effect.
            for (int i = 0; i < activeZones.Length; i++)
            {
                this.activeZonesIdents.Add(activeZones[i]);
            }
        }

        BaseApplication.GetInstance().WorldMng.ForceUpdateTile();
    }

    /** Retourne l'adresse en mémoire de la première zone à lire du buffer d'EN-TETE dans "TileIndexArray" **/
    public int GetOffsetOf1stZoneInHeader(string tilename)
    {
        // The result is a header entry index, so multiply it by 4 to index headersBuffer. A tile
        // from the last build whose first entry is 0 is indistinguishable from an unknown tile, so
        // check the count as well.
        if (this.perTileHeaderAddress.ContainsKey(tilename))
        {
            return this.perTileHeaderAddress[tilename][0];
        }
        else
        {
            // Unknown tile names read as zero entries, which lets callers skip them without a
            // lookup error.
            return 0;
        }
    }

    /** Retourne le nombre de zones à lire dans le buffer d'EN-TETE dans "TileIndexArray" **/
    public int GetNbOfZonesToReadInHeader(string tilename)
    {
        if (perTileHeaderAddress.ContainsKey(tilename))
        {
            return this.perTileHeaderAddress[tilename][1];
        }
        else
        {
            return 0;
        }
    }

    /** Update tous les noeuds actifs (cad visible ou sélectionné), updaté à chaque fois que le noeud devient "actif" **/
    public void UpdateActiveNodes(List<string> activeTiles)
    {

        // Rebuilds both buffers for exactly these tiles. Header entries are still written for
        // every tile, but segment data only for the listed ones.
        BuildBufferFromActiveTileSegmentData(activeTiles);
    }

    /// <summary>
    /// When remove is false the idents are unioned in and append is ignored. When remove is true,
    /// append true removes the idents and append false replaces the whole set with them.
    /// </summary>
    public void SetZoneSelected(ushort[] zonesToPreview, bool append, bool remove = false)
    {
        // This is the path AddZoneSelected uses (append true, remove false).
        if (!remove)
        {
            this.mZoneSelected.UnionWith(zonesToPreview);
        }
        else
        {
            // Reached only with remove true and append false, where the array becomes the full
            // selection.
            if (!append)
            {
                mZoneSelected = new HashSet<ushort>(zonesToPreview);
            }
            else
            {
                // This is the path RemoveZoneSelected uses (append true, remove true).
                for (int i = 0; i < zonesToPreview.Length; i++)
                {
                    this.mZoneSelected.Remove(zonesToPreview[i]);
                }
            }
        }
        // Selected zones are forced visible so they always get a header entry. Removing a
        // selection does not hide the zone.
        this.activeZonesIdents.UnionWith(mZoneSelected);

        // Forcer les visu des Zones à jour sur le tile courant.
        BaseApplication.GetInstance().WorldMng.ForceUpdateTile();
    }

    /// <summary>
    /// Unknown nodes are ignored. For a known node, its zone is added to the secondary selection
    /// without touching selectedZone.
    /// </summary>
    public void AddZoneSelected(DataNode pNode)
    {
        if (IdByDataNode.ContainsKey(pNode))
        {
            SetZoneSelected(new ushort[] { IdByDataNode[pNode] }, true);
        }
    }

    /// <summary>
    /// Takes the selection out of the secondary set only. The zone stays in the visible set.
    /// </summary>
    public void RemoveZoneSelected(DataNode pNode)
    {
        if (IdByDataNode.ContainsKey(pNode))
        {
            SetZoneSelected(new ushort[] { IdByDataNode[pNode] }, true, true);
        }
    }

    ///////////////////////////////////////////// INIT /////////////////////////////////////////////

    public override IEnumerator Setup(List<DataNode> pData = null)
    {
        // These two services are cached because every later geometry step goes through world and
        // coordSys.
        world = BaseApplication.GetInstance().WorldMng;
        coordSys = BaseApplication.GetInstance().CoordSystem;
        // These capacities are fixed for the module's lifetime.
        // BuildBufferFromActiveTileSegmentData writes into them without resizing.
        dataBuffer = new float[64000];
        // Allocates 8000 header entries of 4 ints each.
        headersBuffer = new int[8000 * 4];
        this.perTileSegmentsSoup = new Dictionary<string, List<WindowedZoneData>>();

        Dictionary<string, DataNode> allZoneData = DataManager.GetInstance().GetAllNodeByMapObjectType<Zone>();
        List<Zone> zones = new List<Zone>();
        // Creates each zone's GameObject first, yielding after each one so this coroutine spreads
        // the work across frames.
        foreach (DataNode d in allZoneData.Values)
        {
            d.MapObject.CreateGameObject(this);
            zones.Add(d.MapObject as Zone);
            // The same per-zone yield follows the geometry work below.
            yield return null;
        }

        this.activeZonesIdents = new HashSet<ushort>();
        this.mZoneSelected = new HashSet<ushort>();
        this.perZoneCentroidsAndRadii = new Dictionary<ushort, Vector3[]>();
        // This is the target point count per clipped run that DecimateListOfSegList aims for. It
        // is the same at every quadtree level, so coarse nodes keep as few points for a large area
        // as leaves do for a small one.
        int decimation = 16;
        // Idents are handed out consecutively from 0. With more than 65535 zones the ushort would
        // wrap and the dictionary Adds below would throw on the duplicate keys.
        ushort zoneidentNumber = 0;
        allZonesIdents = new ushort[zones.Count];
        IdByDataNode = new Dictionary<DataNode, ushort>();
        DataNodeById = new Dictionary<ushort, DataNode>();

        List<string> tmpTilenames = new List<string>();
        for (int z = 0; z < zones.Count; z++)
        {
            // Only a style that defines colorIndex overrides the zone's own value, which ends up
            // in bits 2 and up of the header's fourth int.
            if (zones[z].Data.Behaviour.WorldStyle.InfoExist("colorIndex"))
            {
                zones[z].colorIndex = zones[z].Data.Behaviour.WorldStyle.GetInteger("colorIndex");
            }
            string key = zones[z].Data.Id;
            allZonesIdents[z] = zoneidentNumber;

            float zmin = float.MaxValue;
            float zmax = float.MinValue;

            activeZonesIdents.Add(zoneidentNumber);
            List<Vector3> allPointsInZone = new List<Vector3>();
            var zoneMultiLine = zones[z].PointsList;
            for (int i = 0; i < zones[z].PointsList.Count; i++)
            {
                // Projects each loop onto the terrain. Only these projected points feed the
                // centroid and radius, while clipping below uses the raw outline.
                Vector3[] zeroBasedPoints = world.VerticalProjectPositionsOnTerrain(zoneMultiLine[i].ToArray());
                for (int k = 0; k < zeroBasedPoints.Length; k++)
                {
                    float y = zeroBasedPoints[k].y / coordSys.Scale;
                    if (k == 0 && i == 0)
                    {
                        zmin = y;
                        zmax = y;
                    }
                    else
                    {
                        zmin = Mathf.Min(zmin, y);
                        zmax = Mathf.Max(zmax, y);
                    }
                }
                allPointsInZone.AddRange(new List<Vector3>(zeroBasedPoints));
            }
            // The centroid and radius are computed from every loop of the zone together, including
            // any inner loops.
            Vector3[] centroidNmaxRadius = Geometry.GetCentroidAndMaxRadius(allPointsInZone);
            perZoneCentroidsAndRadii.Add(zoneidentNumber, centroidNmaxRadius);
            // Returns quadtree node name → clipped piece for every node the zone's bounds overlap,
            // starting from root "0".
            Dictionary<string, WindowedZoneData> tileNameToWindowedZoneData = ComputeLodPyramid("0", zoneMultiLine, zoneidentNumber, zones[z].colorIndex, decimation);
            foreach (KeyValuePair<string, WindowedZoneData> kv in tileNameToWindowedZoneData)
            {
                string tilename = kv.Key;
                WindowedZoneData windowedZone = kv.Value;
                // A tile name is recorded the first time any zone touches it. That first-seen
                // order becomes the tile order of the header layout.
                if (!perTileSegmentsSoup.ContainsKey(tilename))
                {
                    perTileSegmentsSoup.Add(tilename, new List<WindowedZoneData>());
                    tmpTilenames.Add(tilename);
                }
                perTileSegmentsSoup[tilename].Add(windowedZone);
            }

            // The ident is only consumed after all of this zone's data is stored, so a gap in
            // idents never occurs.
            DataNodeById.Add(zoneidentNumber, zones[z].Data);
            IdByDataNode.Add(zones[z].Data, zoneidentNumber);
            zoneidentNumber++;
            // Yields once per zone so the clipping work is spread across frames.
            yield return null;
        }
      
        // After this line tileNames holds exactly the keys of perTileSegmentsSoup, which is what
        // BuildBufferFromActiveTileSegmentData relies on when it indexes the store.
        this.tileNames = tmpTilenames.ToArray();

        // Registers for tile notifications before the first build, so tile changes after setup
        // reach this module.
        world.RegisterForActiveTilesNotification(this);

        /** ON pré-calcul les cycles et add inutiles afin de réserver la bonne quantité mémoire */
        this.BuildBufferFromActiveTileSegmentData(world.GetActiveTiles());
    }

    ///////////////////////////////////////////// INIT /////////////////////////////////////////////

    /****
    *  Construit les buffers à partir des segments 3D des zones dans chaque tuiles actives
    ****/
    public int BuildBufferFromActiveTileSegmentData(List<string> activeTiles)
    {

        // The map is rebuilt from scratch, so a tile with no active zones still gets an entry with
        // count 0.
        perTileHeaderAddress.Clear();
        // headersOffset counts entries, while headeroffsetInHeadersBuffer counts ints. At every
        // tile boundary the second is 4 times the first.
        int headersOffset = 0;
        int headeroffsetInHeadersBuffer = 0;
        WindowedZoneData windowedZone;
        List<List<Vector3>> listOfSegList;
        int nbOfZonesToReadForCurrentTileInHeadersBuffer = 0;
        // The first pass writes headers for every known tile, including tiles that are not active.
        // The offset field of those headers is never filled, because the data pass below only
        // visits active tiles.
        for (int tI = 0; tI < tileNames.Length; tI++)
        {
            nbOfZonesToReadForCurrentTileInHeadersBuffer = 0;
            for (int i = 0; i < perTileSegmentsSoup[tileNames[tI]].Count; i++)
            {
                windowedZone = perTileSegmentsSoup[tileNames[tI]][i];
                // The second pass must skip the same zones in the same order, or
                // localCurrentZoneOffset would point at the wrong entry.
                if (activeZonesIdents.Contains(windowedZone.identNumber))
                {
                    listOfSegList = windowedZone.listOfSegList;
                    int zoneSegCount = 0;
                    // Runs are stored as point pairs, so 10 stored points give 5 segments. An odd
                    // count rounds down, which matches the pair loop in the data pass.
                    for (int k = 0; k < listOfSegList.Count; k++) { zoneSegCount += listOfSegList[k].Count / 2; }
                    headersBuffer[headeroffsetInHeadersBuffer] = windowedZone.identNumber;
                    headersBuffer[headeroffsetInHeadersBuffer + 1] = 0; // this will be updated to next value
                    headersBuffer[headeroffsetInHeadersBuffer + 2] = zoneSegCount;

                    // Sets the selection code: 3 means primary, 1 means in mZoneSelected, 2 means
                    // neither.
                    int selectioncolorshift = 0;
                    int? myzone = selectedZone;
                    int currentzone = windowedZone.identNumber;
                    if (myzone == currentzone && myzone != null)
                    {
                        selectioncolorshift = 3;
                    }
                    else if (mZoneSelected.Contains(windowedZone.identNumber))
                    {
                        selectioncolorshift = 1;
                    }
                    else
                    {
                        selectioncolorshift = 2;
                    }
                    // For example, colorIndex 5 on the primary zone gives 5<<2 | 3 = 23. The low
                    // two bits carry the code and the rest carries the color.
                    headersBuffer[headeroffsetInHeadersBuffer + 3] = (windowedZone.colorIndex << 2) | selectioncolorshift;

                    headeroffsetInHeadersBuffer += 4;
                    nbOfZonesToReadForCurrentTileInHeadersBuffer++;
                }
            }
            // For example, if the tile before this one held 3 entries starting at 0, this tile
            // gets {3, n} and its ints start at 12.
            this.perTileHeaderAddress.Add(this.tileNames[tI], new int[] { headersOffset, nbOfZonesToReadForCurrentTileInHeadersBuffer });
            // The running total is in entries, which is why readers multiply it by 4.
            headersOffset += nbOfZonesToReadForCurrentTileInHeadersBuffer;
        }
        // After the first pass, headersBufferLen equals 4 × the total number of entries.
        this.headersBufferLen = headeroffsetInHeadersBuffer;
        int bufferOffsetInDataBuffer = 0;
        int dataCount = 0;
        /** Remplir les buffers des tuiles actives */
        for (int t = 0; t < activeTiles.Count; t++)
        {
            // Active tile names that no zone ever touched are skipped.
            string currentTile = activeTiles[t];
            if (perTileSegmentsSoup.ContainsKey(currentTile))
            {
                // baseHeaderIndex is in entries. Adding the local index and multiplying by 4 gives
                // this zone's first int.
                int baseHeaderIndex = this.perTileHeaderAddress[currentTile][0];
                List<WindowedZoneData> windowedZonesOfCurrentTile = perTileSegmentsSoup[currentTile];
                // localCurrentZoneOffset counts only active zones, so it mirrors the order in
                // which the first pass wrote this tile's entries.
                int localCurrentZoneOffset = 0;
                for (int i = 0; i < windowedZonesOfCurrentTile.Count; i++)
                {
                    windowedZone = windowedZonesOfCurrentTile[i];
                    // The ordering rule noted in the first pass applies here too.
                    if (activeZonesIdents.Contains(windowedZone.identNumber))
                    {
                        // update data offset for this zone
                        this.headersBuffer[baseHeaderIndex * 4 + localCurrentZoneOffset * 4 + 1] = dataCount;
                        int selectioncolorshift = 0;
                        int? myzone = selectedZone;
                        int currentzone = windowedZone.identNumber;
                        if (myzone == currentzone && myzone != null)
                        {
                            selectioncolorshift = 3;
                        }
                        else if (mZoneSelected.Contains(windowedZone.identNumber))
                        {
                            selectioncolorshift = 1;
                        }
                        else
                        {
                            selectioncolorshift = 2;
                        }
                        // The code is recomputed here, although the first pass already wrote the
                        // same value for the same state.
                        this.headersBuffer[baseHeaderIndex * 4 + localCurrentZoneOffset * 4 + 3] = (windowedZone.colorIndex << 2) | selectioncolorshift;
                        listOfSegList = windowedZone.listOfSegList;
                        /** Parcours des segments des parties de la zone nommées loop **/
                        for (int loopIndex = 0; loopIndex < listOfSegList.Count; loopIndex++)
                        {
                            /* On bypasse le seg [0] sinon il y a un segment en trop à cause du parcours i[i+1]*/
                            for (int segmentIndex = 0; segmentIndex < listOfSegList[loopIndex].Count - 1; segmentIndex += 2)
                            {
                                // Only x and z are packed. The y of the stored points was
                                // flattened to 0 during clipping anyway.
                                Vector3 pTmp = listOfSegList[loopIndex][segmentIndex];
                                this.dataBuffer[bufferOffsetInDataBuffer] = (pTmp.x);
                                this.dataBuffer[bufferOffsetInDataBuffer + 1] = ((pTmp.z));

                                pTmp = listOfSegList[loopIndex][segmentIndex + 1];
                                this.dataBuffer[bufferOffsetInDataBuffer + 2] = (pTmp.x);
                                this.dataBuffer[bufferOffsetInDataBuffer + 3] = ((pTmp.z));

                                // Advances 4 floats per segment, so a header's offset times 4
                                // gives the float index of its first segment.
                                bufferOffsetInDataBuffer += 4;
                                // dataCount is counted in segments. It is the value written into
                                // the header's offset field.
                                dataCount++;
                            }
                        }
                        localCurrentZoneOffset++;
                    }
                }
            }
        }


      
        this.dataBufferLen = bufferOffsetInDataBuffer;
        // Hands both arrays to the world. The filled lengths are left in the two Len fields.
        world.RefreshZoneBuffer(headersBuffer, dataBuffer);
        // Returns the allocated capacity of dataBuffer, not the number of floats written.
        return dataBuffer.Length;
    }

    /**
     * listOfSegmentClosingTheShape doit faire en sorte que quel que soit sa longueur,
     * la liste de points ajoutée respecte la rególalité existant sur le bord afin d'éviter de réintroduire les problèmes 
     * de LOD sur les bord après découpe du polygone.
     * Note importante : les liste de points ajoutée doivent garantir égalité de longueur (chaque segment du côté A est semblable à celui du côté B)
     *  Il faut aussi garantir toujours le sens anticlockWise
     
     */
    private List<Vector3> GetClosingSegmentsOnBorder(List<Vector3> sortedPointsOnSide, ZoneDataAndMinMax zone, bool debug = false)
    {
        // Returns a flat list of point pairs, one pair per border gap that lies inside the zone.
        List<Vector3> result = new List<Vector3>();
        // The input must already be sorted along the side. Corners are included because the side
        // lists start with them.
        for (int i = 0; i < sortedPointsOnSide.Count - 1; i++)
        {
            Vector3 A = sortedPointsOnSide[i];
            Vector3 B = sortedPointsOnSide[i + 1];

            // For example, with bottom-side points at x = 0, 3, 7, 10, the gap 3–7 is kept only if
            // its midpoint at x = 5 falls inside the zone.
            Vector3 midAB = (A + B) * 0.5f;
            if (InsideShape(midAB, zone, test && i == 1 && zone.identNumber == 104))
            {
                result.Add(A);
                result.Add(B);
            }

        }

        // An empty result means no part of this side lies inside the zone.
        return result;
    }

    // This function uses the ray casting technique, iterating through all the line segments
    public static bool InsideShape(Vector3 p, ZoneDataAndMinMax zone, bool debug = false)
    {
        // Treats every loop of the zone, including inner ones, as edges for the even-odd count.
        List<List<Vector3>> pointsList = zone.listOfListOfPoints;
        Vector3 infinite = new Vector3(100000000f, 0f, p.z);
        int count = 0;
        // Points outside the zone's bounding box are rejected without testing any edge.
        if (p.x < zone.xmin || p.x > zone.xmax || p.z < zone.zmin || p.z > zone.zmax)
        {
            return false;
        }
        // Edges are consecutive point pairs, so a loop only closes if its last point repeats its
        // first.
        for (int loopi = 0; loopi < pointsList.Count; loopi++)
        {

            for (int i = 0; i < pointsList[loopi].Count - 1; i++)
            {
                bool segmentIntersects = Geometry.Intersects(p, infinite, pointsList[loopi][i], pointsList[loopi][i + 1]);
                // Each edge for which HorizRightIntersects reports a crossing adds one to the
                // count.
                if (Geometry.HorizRightIntersects(p, pointsList[loopi][i], pointsList[loopi][i + 1]))
                {
                    if (p == new Vector3(175, 0, 58))
                    {
                        Vector3 rayCastIntersection = Geometry.GetIntersectionVector3(p, infinite, pointsList[loopi][i], pointsList[loopi][i + 1]);
                        GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                        go.transform.position = rayCastIntersection + Vector3.up * 60;
                        Debug.Log("intersection: " + p + " " + infinite + " " + pointsList[loopi][i] + " " + pointsList[loopi][i + 1]);
                    }
                    count++;
                }
                else if (debug == true && segmentIntersects)
                {
                    Debug.LogError("HorizRightIntersects error");
                    Geometry.HorizRightIntersects(p, pointsList[loopi][i], pointsList[loopi][i + 1], debug);
                }
            }
        }

        if (p == new Vector3(175, 0, 44))
        {
            Debug.Log("for mid = " + p + " => inside = " + (count % 2 == 1) + " with cnt = " + count);
        }
        // An odd crossing count means inside. For example 3 crossings give 3 % 2 == 1 (inside),
        // while 2 crossings, such as outer edge plus hole edge, give outside.
        return (count % 2 == 1);
    }

    /// <summary>
    /// Thins each clipped run in place toward targetDecimationLevel points, always keeping the
    /// run's ends and any point lying on a tile side. The return value is the total number of
    /// points kept across all runs.
    /// </summary>
    private int DecimateListOfSegList(
            WindowedListOfSegListPlusBorder windowedZone, int targetDecimationLevel
            )
    {
        int count = 0;
        // Il ne faut pas décimer les segments de bord de tuile. Les tuiles adjacentes doivent pouvoir se supperposer parfaitement 

        List<Vector3> resList = new List<Vector3>();
        List<Vector3> intermList = new List<Vector3>();

        for (int i = 0; i < windowedZone.listOfSegList.Count; i++)
        {
            // Runs of at most 2 stored points, and runs with no more stored points than the
            // target, are left untouched. This includes the 2-point border pieces.
            if (windowedZone.listOfSegList[i].Count > 2 && targetDecimationLevel < windowedZone.listOfSegList[i].Count)
            {

                // Converts pair form (p0,p1,p1,p2,…) back to a point sequence by taking every even
                // index plus the final point.
                List<Vector3> deduplicatedList = new List<Vector3>();
                // Ne garder que le premier point de chaque segment
                for (int n = 0; n < windowedZone.listOfSegList[i].Count - 1; n += 2)
                {
                    deduplicatedList.Add(windowedZone.listOfSegList[i][n]);
                }
                // The final point is the end of the last segment, which the even-index walk does
                // not reach.
                deduplicatedList.Add(windowedZone.listOfSegList[i][windowedZone.listOfSegList[i].Count - 1]);


                // Despite its name this value is a stride. For example, 31 points with a target of
                // 16 give 31/15 = 2, so every second point is kept.
                int nbPointsKept = deduplicatedList.Count / (targetDecimationLevel - 1);
                // With that stride, x = 0, 2, …, 28 give 15 points, and the final point added
                // after the loop makes 16 points, which is 15 segments.
                for (int x = 0; x < deduplicatedList.Count - 1; x++)
                {

                    // A stride of 0 keeps every point. Border points are kept whatever the stride,
                    // and they match exactly because the same Vector3 was stored in both the run
                    // and the side list during clipping.
                    if (
                        nbPointsKept > 0 && x % nbPointsKept == 0 
                        || nbPointsKept == 0
                        || windowedZone.pointsOnBottomSideAB.Contains(deduplicatedList[x])
                        || windowedZone.pointsOnRightSideBC.Contains(deduplicatedList[x])
                        || windowedZone.pointsOnTopSideCD.Contains(deduplicatedList[x])
                        || windowedZone.pointsOnLeftSideDA.Contains(deduplicatedList[x])
                        )
                    {
                        intermList.Add(deduplicatedList[x]);
                        count++;
                    }
                }
                // Always keeps the run's end so the run still reaches where it ended.
                intermList.Add(deduplicatedList[deduplicatedList.Count - 1]);
                count++;

                // Rebuilds the pair form that the buffer builder and the hit test expect.
                for (int n = 0; n < intermList.Count - 1; n++)
                {
                    resList.Add(intermList[n]);
                    resList.Add(intermList[n + 1]);
                }

                // Copies before the scratch lists are cleared for the next run.
                windowedZone.listOfSegList[i] = new List<Vector3>(resList);
                intermList.Clear();
                resList.Clear();
                deduplicatedList.Clear();

            }
        }
        // The count includes each run's forced end point.
        return count;
    }

    /// <summary>
    /// Clips every loop of the zone to the node's box on the XZ plane. The result is a set of runs
    /// in pair form, plus the points where the outline meets each of the four sides.
    /// </summary>
    private WindowedListOfSegListPlusBorder MakeWindowedListOfSegListFromZoneMultiLineAndBounds(ZoneDataAndMinMax zone, Bounds aabb)
    {
        List<List<Vector3>> zoneMultiLine = zone.listOfListOfPoints;
        WindowedListOfSegListPlusBorder windowedZone = new WindowedListOfSegListPlusBorder();

        // Only x and z are used, so the clip is a 2D window on the horizontal plane.
        float minX = aabb.min.x;
        float maxX = aabb.max.x;
        float maxZ = aabb.max.z;
        float minZ = aabb.min.z;
        // The corners go counter-clockwise from min x, min z: A→B is the bottom side, B→C the
        // right, C→D the top and D→A the left.
        Vector3 A = new Vector3(minX, 0, minZ);
        Vector3 B = new Vector3(maxX, 0, minZ);
        Vector3 C = new Vector3(maxX, 0, maxZ);
        Vector3 D = new Vector3(minX, 0, maxZ);
        // Each side list starts with its two corners, so the closing step can also span from a
        // corner to the first crossing.
        windowedZone.pointsOnBottomSideAB = new List<Vector3>() { A, B };
        windowedZone.pointsOnRightSideBC = new List<Vector3>() { B, C };
        windowedZone.pointsOnTopSideCD = new List<Vector3>() { C, D };
        windowedZone.pointsOnLeftSideDA = new List<Vector3>() { D, A };

        // Each loop starts a new run. A loop that lies wholly outside leaves an empty run behind.
        for (int i = 0; i < zoneMultiLine.Count; i++)
        {
            List<Vector3> loop = zoneMultiLine[i];
            List<Vector3> tmpIntermediatePointsList = new List<Vector3>();
            // Runs are written in pair form: an inside vertex is added once as p2 of one edge and
            // again as p1 of the next.
            windowedZone.listOfSegList.Add(new List<Vector3>());
            for (int j = 0; j < loop.Count - 1; j++)
            {
                int counter = 0;
                // Points are flattened to y = 0 before testing and storing.
                Vector3 p1 = new Vector3(loop[j].x, 0, loop[j].z);
                Vector3 p2 = new Vector3(loop[j + 1].x, 0, loop[j + 1].z);
                bool p1Inside = false;
                bool p2Inside = false;
                // Tester si P1 est dans le AABB
                if (Geometry.InsideAABB(p1, minX, maxX, maxZ, minZ))
                {
                    // An inside start point opens or continues the current run.
                    p1Inside = true;
                    tmpIntermediatePointsList.Add(p1);
                    windowedZone.listOfSegList[windowedZone.listOfSegList.Count - 1].Add(p1);
                }
                // Tester si P2 est dans le AABB
                if (Geometry.InsideAABB(p2, minX, maxX, maxZ, minZ))
                {
                    p2Inside = true;
                }

                // Tester intersection avec les côté du AABB et stocker le résultat si trouvé
                bool p1p2SegsIntersectBottom = Geometry.Intersects(p1, p2, A, B);
                bool p1p2SegsIntersectRight = Geometry.Intersects(p1, p2, B, C);
                bool p1p2SegsIntersectTop = Geometry.Intersects(p1, p2, C, D);
                bool p1p2SegsIntersectLeft = Geometry.Intersects(p1, p2, D, A);


                // The crossings are tested in bottom, right, top, left order, so with two
                // crossings the last two scratch entries follow that order and not the travel
                // direction.
                if (p1p2SegsIntersectBottom)
                {
                    counter++;
                    tmpIntermediatePointsList.Add(Geometry.GetIntersectionVector3(p1, p2, A, B));
                    windowedZone.pointsOnBottomSideAB.Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                }
                if (p1p2SegsIntersectRight)
                {
                    counter++;
                    tmpIntermediatePointsList.Add(Geometry.GetIntersectionVector3(p1, p2, B, C));
                    windowedZone.pointsOnRightSideBC.Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                }
                if (p1p2SegsIntersectTop)
                {
                    counter++;
                    tmpIntermediatePointsList.Add(Geometry.GetIntersectionVector3(p1, p2, C, D));
                    windowedZone.pointsOnTopSideCD.Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                }
                if (p1p2SegsIntersectLeft)
                {
                    counter++;
                    tmpIntermediatePointsList.Add(Geometry.GetIntersectionVector3(p1, p2, D, A));
                    windowedZone.pointsOnLeftSideDA.Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                }

                // A single crossing means the edge either leaves the box (p1 inside) or enters it
                // (p2 inside).
                if (counter == 1)
                {
                    // When leaving, the exit point closes the current run's last segment.
                    if (p1Inside)
                    {
                        windowedZone.listOfSegList[windowedZone.listOfSegList.Count - 1].Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                    }
                    // Attention : on suppose ici que p1 est déjà passé dans la ligne inférieure
                    else if (p2Inside)
                    {
                        // When entering, a new run is opened with the entry point, and the p2
                        // added just below completes its first segment.
                        windowedZone.listOfSegList.Add(new List<Vector3>());
                        windowedZone.listOfSegList[windowedZone.listOfSegList.Count - 1].Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                    }
                }
                // p2 is added after any entry point, so a new run reads entry, p2.
                if (p2Inside)
                {
                    tmpIntermediatePointsList.Add(p2);
                    windowedZone.listOfSegList[windowedZone.listOfSegList.Count - 1].Add(p2);
                }

                // Two crossings with both ends outside means the edge only passes through the box,
                // which gives one stand-alone segment.
                if (counter == 2)
                {
                    // The segment is made of the last two crossings, stored in reverse order of
                    // their detection.
                    windowedZone.listOfSegList.Add(new List<Vector3>());
                    windowedZone.listOfSegList[windowedZone.listOfSegList.Count - 1].Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 1]);
                    windowedZone.listOfSegList[windowedZone.listOfSegList.Count - 1].Add(tmpIntermediatePointsList[tmpIntermediatePointsList.Count - 2]);
                }
            }

        }
        // The side lists now hold corners plus every crossing, unsorted.
        return windowedZone;
    }

    /// <summary>
    /// The three steps must run in this order. Decimation needs the side points to protect border
    /// vertices, and the closing segments are added afterwards so they are never thinned.
    /// </summary>
    private List<List<Vector3>> AABBCutAndDecimate(Bounds aabb, ZoneDataAndMinMax zone, int decimation, bool debug = false)
    {
        // Clips first, so both later steps see only this node's part of the zone.
        WindowedListOfSegListPlusBorder windowedLists = MakeWindowedListOfSegListFromZoneMultiLineAndBounds(zone, aabb);
        // The kept-point count is not used here.
        DecimateListOfSegList(windowedLists, decimation);
        // The side lists are sorted inside this call, after decimation, which only tests
        // membership.
        AddBorderSegmentsClosingTheShape(windowedLists, zone);
        return windowedLists.listOfSegList;
    }

    /// <summary>
    /// Closes the clipped piece along the node border by adding one 2-point run for each border gap
    /// that lies inside the zone. It returns the number of runs added.
    /// </summary>
    private int AddBorderSegmentsClosingTheShape(WindowedListOfSegListPlusBorder windowedZone, ZoneDataAndMinMax zone)
    {
        int count = 0;
        // Sorting by x for the horizontal sides and by z for the vertical ones puts the crossings
        // in order along each side, which the midpoint test needs.
        windowedZone.pointsOnBottomSideAB.Sort(new Vector3MinXComparer());
        windowedZone.pointsOnTopSideCD.Sort(new Vector3MinXComparer());
        windowedZone.pointsOnRightSideBC.Sort(new Vector3MinZComparer());
        windowedZone.pointsOnLeftSideDA.Sort(new Vector3MinZComparer());

        // Each side is handled on its own, so a gap spanning a corner is covered as one piece on
        // each of the two sides.
        List<Vector3> bottomList = GetClosingSegmentsOnBorder(windowedZone.pointsOnBottomSideAB, zone);
        List<Vector3> rightList = GetClosingSegmentsOnBorder(windowedZone.pointsOnRightSideBC, zone);
        List<Vector3> topList = GetClosingSegmentsOnBorder(windowedZone.pointsOnTopSideCD, zone);
        List<Vector3> leftList = GetClosingSegmentsOnBorder(windowedZone.pointsOnLeftSideDA, zone);
        for (int i = 0; i < bottomList.Count - 1; i += 2)
        {

            // Each closing segment becomes its own run, so decimation never merges it with outline
            // points.
            windowedZone.listOfSegList.Add(new List<Vector3>(new Vector3[2] { bottomList[i], bottomList[i + 1] }));
            count++;
        }
        for (int i = 0; i < rightList.Count - 1; i += 2)
        {

            windowedZone.listOfSegList.Add(new List<Vector3>(new Vector3[2] { rightList[i], rightList[i + 1] }));
            count++;
        }
        for (int i = 0; i < topList.Count - 1; i += 2)
        {

            windowedZone.listOfSegList.Add(new List<Vector3>(new Vector3[2] { topList[i], topList[i + 1] }));
            count++;
        }
        for (int i = 0; i < leftList.Count - 1; i += 2)
        {

            windowedZone.listOfSegList.Add(new List<Vector3>(new Vector3[2] { leftList[i], leftList[i + 1] }));
            count++;
        }

        // This counts segments, not points.
        return count;
    }
    /// <summary>
    /// Wraps the outline with its bounds, then fills a node name → clipped piece map by walking the
    /// quadtree from rootIdent.
    /// </summary>
    private Dictionary<string, WindowedZoneData> ComputeLodPyramid(
            string rootIdent, 
            List<List<Vector3>> zoneMultiLine,
            ushort zoneIdentNumber, int colorIndex, int decimation)
    {
        Dictionary<string, WindowedZoneData> result = new Dictionary<string, WindowedZoneData>();
        // The wrapper carries the bounds that both the overlap test and InsideShape use.
        ZoneDataAndMinMax zone = new ZoneDataAndMinMax(zoneMultiLine, zoneIdentNumber, colorIndex);

        // The result is filled by recursion. Nodes that the zone does not overlap get no key.
        ComputeLodPyramidNode(rootIdent, zone, result, decimation);


        // The lookup throws when the zone does not overlap root "0" or has no run. The empty catch
        // swallows that, so only a short first run gets logged.
        try
        {
            if (result["0"].listOfSegList[0].Count < 2){
                Debug.LogError("zone "+zoneIdentNumber + ": tileNameToWindowedZoneData[tile0].listOfSegList[0].Count " + result["0"].listOfSegList[0].Count + " but org zone loop[0] count = "+ zoneMultiLine[0].Count);
            }
        }catch{  }
        return result;
    }

    /// <summary>
    /// Stores a clipped piece for this node if the zone's bounds overlap it, then recurses into all
    /// four children unless the node is a leaf.
    /// </summary>
    private void ComputeLodPyramidNode(string nodeIdent, ZoneDataAndMinMax zone, Dictionary<string, WindowedZoneData> result, int decimation)
    {
        // The node box comes from the world quadtree, so the node names here are the same tile
        // names used by the buffers.
        Bounds aabb = world.Qt.GetAABB(nodeIdent);
        List<List<Vector3>> windowedListOfSegList = new List<List<Vector3>>();
        
        // Runs only when the bounding boxes overlap on both x and z. Touching boxes count as
        // overlapping.
        if (!(zone.xmin > aabb.max.x || zone.xmax < aabb.min.x || zone.zmin > aabb.max.z || zone.zmax < aabb.min.z))
        {
            // Overlap of bounds does not guarantee that the piece has any segments, so empty
            // pieces can be stored.
            windowedListOfSegList = AABBCutAndDecimate(aabb, zone, decimation, true);
            result.Add(nodeIdent, new WindowedZoneData(windowedListOfSegList, zone.identNumber, zone.colorIndex));
            
            // A non-overlapping node stops the recursion, so none of its descendants are visited.
            if(world.Qt.IsLeaf(nodeIdent) == false)
            {
                // Appeler recursif pour les 4 enfants
                for (int childIndex = 0; childIndex < 4; childIndex++)
                {
                    // The same decimation target is reused at every depth.
                    ComputeLodPyramidNode(world.Qt.GetChild(nodeIdent, childIndex), zone, result, decimation);
                }
            }
        }
    }
    /** Retourne les zones actives de la tuile qui contiennent horizontalement un point connu
     */
    public DataNode[] GetHorizontallyNearestZoneFromWorldPoint(Vector3 p, string tilename, float thresholdDistance, bool fast = false)
    {
        // Collects the active zones in the tile whose clipped outline surrounds p, using an
        // even-odd count of ray crossings.
        List<ushort> indexes = new List<ushort>();
        // A count above 0 means the tile had active entries in the last build. It also guarantees
        // the tile is a key of perTileSegmentsSoup.
        if (GetNbOfZonesToReadInHeader(tilename) > 0)
        {
            for (int i = 0; i < perTileSegmentsSoup[tilename].Count; i++)
            {
                WindowedZoneData windowedZone = perTileSegmentsSoup[tilename][i];
                uint count = 0;
                // The count is reset for each zone, and hidden zones are never reported.
                if (activeZonesIdents.Contains(windowedZone.identNumber))
                { 
                    List<List<Vector3>> listOfSegList = windowedZone.listOfSegList;
                    for (int loopIndex = 0; loopIndex < listOfSegList.Count; loopIndex++)
                    {
                        /* On bypasse le seg [0] sinon il y a un segment en trop à cause du parcours i[i+1]*/
                        for (int segmentIndex = 0; segmentIndex < listOfSegList[loopIndex].Count - 1; segmentIndex += 2)
                        {
                            Vector3 pTmp = listOfSegList[loopIndex][segmentIndex];
                            Vector3 pTmp2 = listOfSegList[loopIndex][segmentIndex + 1];
                            // The tested pairs include the border closing segments, which close
                            // the clipped piece along the tile edge.
                            if (Geometry.HorizRightIntersects(p, pTmp, pTmp2))
                            {
                                count++;
                            }
                        }
                    }
                    
                    // An odd count means p lies inside this zone's piece.
                    if (count % 2 == 1)
                    {
                        /** On en récupère qu'un et on sort */
                        if (fast) { return new DataNode[1] { DataNodeById[windowedZone.identNumber] }; }
                        indexes.Add(windowedZone.identNumber);
                    }
                }
            }
        }
        // The order follows the tile's stored pieces, which is the zones' Setup order.
        List<DataNode> val = new List<DataNode>();
        for (int i = 0; i < indexes.Count; i++) { val.Add(DataNodeById[indexes[i]]); }
        return val.ToArray();
    }


    /// <summary>
    /// Returns the stored centroid and radius pair for the zone.
    /// </summary>
    public Vector3[] GetCentroidAndMaxRadius(ushort identNumber)
    {
        if (perZoneCentroidsAndRadii.ContainsKey(identNumber)){
            return perZoneCentroidsAndRadii[identNumber];
        }else{
            // An unknown ident gets two zero vectors rather than an exception, so callers cannot
            // tell it from a real zero result.
            return new Vector3[2] { Vector3.zero, Vector3.zero };
        }
    }

    /// <summary>
    /// Builds a debug hierarchy for one tile: one child object per stored zone piece, holding one
    /// LineRenderer per segment, drawn at height 50.
    /// </summary>
    public GameObject DebugDisplay(string tilename)
    {

        List<Color> couleurs = new List<Color>();
        couleurs.Add(Color.red);
        couleurs.Add(Color.green);
        couleurs.Add(Color.gray);
        couleurs.Add(Color.blue);
        couleurs.Add(Color.magenta);
        couleurs.Add(Color.cyan);
        couleurs.Add(Color.yellow);


        int counter = 0;
        // The parent object is returned even when the tile is unknown, in which case it has no
        // children.
        GameObject globalGo = new GameObject("debug SkiAlpin");
        if (perTileSegmentsSoup.ContainsKey(tilename))
        {
            for (int i = 0; i < perTileSegmentsSoup[tilename].Count; i++)
            {



                List<List<Vector3>> listOfSegList = perTileSegmentsSoup[tilename][i].listOfSegList;
                // Each zone piece gets its own child so that pieces can be toggled individually in
                // the scene.
                GameObject go1 = new GameObject("zonesegments " + perTileSegmentsSoup[tilename][i].identNumber);
                go1.transform.SetParent(globalGo.transform);
                go1.transform.localPosition = Vector3.zero;
                for (int loopIndex = 0; loopIndex < listOfSegList.Count; loopIndex++)
                {

                    /* On bypasse le seg [0] sinon il y a un segment en trop à cause du parcours i[i+1]*/
                    for (int segmentIndex = 0; segmentIndex < listOfSegList[loopIndex].Count - 1; segmentIndex += 2)
                    {

                        GameObject go = new GameObject("loop " + (loopIndex + 1) + " seg " + segmentIndex);
                        go.transform.SetParent(go1.transform);
                        go.transform.localPosition = Vector3.zero;
                        // Each segment gets its own object and LineRenderer, so large tiles create
                        // many objects.
                        LineRenderer lr = go.AddComponent<LineRenderer>();
                        lr.positionCount = 2;
                        lr.positionCount = 2;
                        lr.startWidth = 0.05f;
                        lr.endWidth = 0.01f;
                        lr.material = new Material(Shader.Find("Particles/Additive"));
                        lr.startColor = couleurs[counter];
                        lr.endColor = couleurs[counter];
                        // The stored y is replaced by a fixed height of 50 so the lines sit above
                        // the terrain.
                        Vector3[] arrayPoints = new Vector3[2] { new Vector3(listOfSegList[loopIndex][segmentIndex].x, 50, listOfSegList[loopIndex][segmentIndex].z), new Vector3(listOfSegList[loopIndex][segmentIndex + 1].x, 50, listOfSegList[loopIndex][segmentIndex + 1].z) };
                        lr.SetPositions(arrayPoints);

                    }
                }
                // Colors cycle through the seven entries, one color per zone piece.
                counter = (counter + 1) % couleurs.Count;
            }

        }
        else
        {
            // An unknown tile is only logged, and the caller still receives the empty parent.
            Debug.LogError("perTileSegmentsSoup does not contains " + tilename + " data");
        }


        return globalGo;

    }

    /// <summary>
    /// When draw is true, places a small cube at the start point of every buffered segment of one
    /// fixed tile key, reading the packed buffers the same way a consumer would.
    /// </summary>
    public void DebugDrawTileSegments(bool draw = false)
    {

        if (draw)
        {
            // Throws KeyNotFoundException if that key was not in the last build.
            int firstZoneInHeader = perTileHeaderAddress["0032321"][0];
            int nbOfZones = perTileHeaderAddress["0032321"][1];
            // The header entry index is multiplied by 4 to get int positions in headersBuffer.
            for (int i = firstZoneInHeader * 4; i < firstZoneInHeader * 4 + (nbOfZones * 4); i += 4)
            {
                int zoneIdent = headersBuffer[i];
                int zoneSegDataOffset = headersBuffer[i + 1];
                int zoneSegDataCount = headersBuffer[i + 2];
                Debug.LogError("zoneIdent " + zoneIdent + " zoneSegDataOffset " + zoneSegDataOffset + " zoneSegDataCount " + zoneSegDataCount);

                // The segment offset is multiplied by 4 to get float positions in dataBuffer. Only
                // tiles that were active in the last build have valid data here.
                for (int j = zoneSegDataOffset * 4; j < zoneSegDataOffset * 4 + zoneSegDataCount * 4; j += 4)
                {

                    // Only the first endpoint (x, z) of each segment is placed, at a fixed height
                    // of 40.
                    Vector3 pos = new Vector3(this.dataBuffer[j], 40, this.dataBuffer[j + 1]);
                    GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    cube.transform.position = pos;
                    cube.transform.localScale = Vector3.one * 0.1f;
                }
            }

        }



    }

}
