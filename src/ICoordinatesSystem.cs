// Conversion between GPS (projected metres: x east, z north, y altitude) and world coordinates.
using UnityEngine;

public interface ICoordinatesSystem
{
    // World units per metre: distances in metres are multiplied by it.
    float Scale { get; }

    Vector2 Offset { get; }

    Vector3 GPSToWorld(Vector3 pGPSCoord);

    Vector3[] GPSToWorld(Vector3[] pGPSCoord);

    Vector3[] WorldToGPS(Vector3[] pWorldCoord);
}
