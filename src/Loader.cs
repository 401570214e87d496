/*
 * Spins its object clockwise in 45-degree steps, one step each time more than tempo seconds have
 * passed.
 */
using UnityEngine;

public class Loader : MonoBehaviour {

    public  float tempo = 0.5f;
    private float lastTurnTime;

    void Update() {
        if (Time.time - this.lastTurnTime > tempo) {
            this.lastTurnTime = Time.time;
            Vector3 lAngles = transform.localEulerAngles;
            lAngles.z -= 45.0f;
            transform.localEulerAngles = lAngles;
        }
    }
}
