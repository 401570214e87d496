// The 3D world (terrain): its life cycle, display modes, altitude queries, raycasts and the zone buffers of the terrain shader.
using System.Collections.Generic;
using UnityEngine;

public interface IWorldManager
{
    void Setup();

    void Activate();

    bool IsReady();

    void SetNoDataTile();

    // 0 shows the terrain, 1 hides it, 2 is summer, 3 is winter.
    void SetMode(int pMode);

    // Makes the next update resend the tiles and the zone buffers.
    void ForceUpdateTile();

    // In world units.
    float GetTerrainAltitudeUnder(Vector3 pos);

    // In metres.
    float[] GetTerrainAltitudeUnder(Vector3[] pos);

    Vector3[] VerticalProjectPositionsOnTerrain(Vector3[] pos);

    bool RaycastOnTerrain(Ray pRay, out Vector3 collisionPoint);

    // tile is the hit tile's GameObject, named after its quadtree ident.
    bool RaycastOnTerrain(Ray pRay, out Vector3 collisionPoint, out GameObject tile);

    void RegisterForActiveTilesNotification(INodeUpdateListener listener);

    List<string> GetActiveTiles();

    void RefreshZoneBuffer(int[] pHeaderBuffer, float[] pDataBuffer);

    QuadTree Qt { get; }
}
