using UnityEngine;

// Always-alive host of coroutines for plain classes (DataManager, MediaManager) and for objects
// that deactivate or destroy themselves while their coroutine must go on.
public class CoroutineObject : MonoBehaviour
{
    private static CoroutineObject mInstance;

    // The GameObject "CoroutineObject" is created on the first call (and again if it was destroyed).
    public static CoroutineObject GetInstance()
    {
        if (mInstance == null)
        {
            mInstance = new GameObject("CoroutineObject").AddComponent<CoroutineObject>();
        }
        return mInstance;
    }
}
