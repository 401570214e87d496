/*
 * Spins its object in steps: once more than 0.1 s of game time has passed since the last step, 30
 * degrees come off the local z angle, so twelve steps make a turn.
 */
using UnityEngine;

public class RotationLoader : MonoBehaviour
{
    float lastRotation = 0f;

    // Update is called once per frame
    private void Update ()
    {
        if (Time.time - lastRotation > 0.1f)
        {
            Vector3 lRotation = transform.localEulerAngles;
            lRotation.z -= 30;
            transform.localEulerAngles = lRotation;
            lastRotation = Time.time;
        }

    }
}
