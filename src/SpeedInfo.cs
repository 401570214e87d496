using UnityEngine;

public class SpeedInfo : MonoBehaviour
{
    Vector3 previousPosition;
    public float currentSpeed;

    // Use this for initialization
    void Start()
    {
        previousPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Units per second over the last frame; a frame with zero deltaTime would give infinity or
        // NaN.
        currentSpeed = (Vector3.Distance(transform.position, previousPosition) / Time.deltaTime);
        previousPosition = transform.position;
    }
}
