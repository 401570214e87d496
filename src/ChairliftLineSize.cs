/*
 * Each frame, finds the Points entry nearest the camera and sets the LineRenderer width from the
 * squared distance to that point.
 */
using UnityEngine;

public class ChairliftLineSize : MonoBehaviour
{
    public float size = 0.0005f;
    /// <summary>
    /// GameObject tracks scale
    /// </summary>
    public float trackScale = 1.0f;
    public Vector3[] Points;
    public Transform cam;
    private LineRenderer line;

    // Use this for initialization
    void Start()
    {
        line = GetComponent<LineRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 nearest = Points[0];
        for (int i = 0; i < Points.Length; i++)
        {
            if (Vector3.Distance(cam.position, Points[i]) < Vector3.Distance(cam.position, nearest))
            {
                nearest = Points[i];
            }
        }
        // Squared distance times size is clamped to 0.005–0.1, then multiplied by trackScale: 100
        // × 0.0005 = 0.05 stays, while 1000 × 0.0005 = 0.5 becomes 0.1.
        float width = Mathf.Clamp((cam.position - nearest).sqrMagnitude * size, 0.005f, 0.1f) * trackScale;
        line.widthMultiplier = width;
    }
}
