/*
 * Stores a settable array of points on a GameObject.
 */
using UnityEngine;

public class TrackPointsListing : MonoBehaviour
{
    public Vector3[] Points { get; set; }
}
