/*
 * Turns raw touches, or a mouse-emulated touch in debug mode, into per-frame gesture values for
 * the camera: a damped centroid of touches not over UI, its screen and ground-projected motion, a
 * grab radius whose change drives zoom, and taps sent to the menu manager. Setup must run before
 * the first Update, as it creates the state that Reset, UpdateTouches and Dampening use. Each
 * frame Update clears outputs in Reset, recomputes them in UpdateTouches, adds release inertia and
 * wheel zoom, then stores the touch count. AddTouch and RemoveTouch carry tap detection across
 * frames.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class TouchManager : MonoBehaviour {
    //debug optional tex
    Texture2D touchTex;
    public bool debug = false;//flag for manual spoof with mouse
    Vector2 touchSize = new Vector2(40,40);
    CameraManager cam;

    public List<Touch> availableTouches = new List<Touch>();
    /// <summary>
    /// Limit, in squared pixels, on a finger's summed squared per-frame deltas for a release to
    /// count as a tap. Example: two 2-pixel moves add 4 + 4 = 8 and still tap, while one 4-pixel
    /// move adds 16 and does not.
    /// </summary>
    float travelSquaredDistanceThreshold = 10;
    public float facFingerDeltaPos = 1f;
    TouchCreator lastFakeTouch;
    
    PointerEventData mData;
    List<RaycastResult> mResult = new List<RaycastResult>();

    
    /// <summary>
    /// Copied from grabRadius in Reset before it is zeroed, so UpdateTouches can diff this frame
    /// against the last.
    /// </summary>
    float last_grabRadius; //use to test if radius had been reset or not

    /// <summary>
    /// Sum of distances between consecutive available touches in list order. With two touches at
    /// (0,0) and (300,400) it is 500; with one touch it is 0.
    /// </summary>
    public float grabRadius { get; private set; }
    public float grabDeltaRadius { get; private set; } // used to zoom
    float dampeningSmoothTime = 0.08f; // damping for centroid offset
    Vector2 touchesCentroidPosTarget; // counterpart of dampening
    public Vector2 touchesCentroidPos { get; private set; } // position of the centroid
    Vector2 last_touchesCentroidPos; // used to compute the difference of position of the centroid

    public Vector2 touchesCentroidDeltaPos { get; private set; } //use for raw 2d offset

    Vector3 src_projected3DPos; // used to compute the 3d world position projected by the centroid on the map
    Vector3 tgt_projected3DPos; // like its src counterpart

    public float touchCount {
        get {
            return availableTouches.Count; // it used to be touch count (including over UI object)
        }
    }
    /// <summary>
    /// Ground-plane motion of the centroid this frame, or the decaying inertia value from Dampening
    /// while no finger is down.
    /// </summary>
    public Vector3 projectedDeltaPos { get; private set; } // used to compute freemouvement

    /// <summary>
    /// Last three projectedDeltaPos values, newest first, read by Dampening.
    /// </summary>
    Vector3[] deltaPosBuff;


    public Vector3 zoomTargetPos { get; private set; }// Used to zoom exactly on the centoid
    List<MapObject> currentSelection;

    
    public static TouchManager Instance { get; private set; }
    
    /// <summary>
    /// Registers this object as Instance and allocates the per-session state. An Update before this
    /// call would reach a null currentSelection in Reset.
    /// </summary>
    public void Setup(CameraManager c)
    {
        Instance = this;
        touchTex = Resources.Load<Texture2D>("Touch/touch");

        cam = c;
        currentSelection = new List<MapObject>();

        sqrDeltaPosByFinger = new Dictionary<int, float>();
        deltaPosBuff = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero };
    }
    
    List<Touch> touches = new List<Touch>();
    
    /// <summary>
    /// Refills a reused list with this frame's touches and returns a new array from it on each
    /// call. In debug mode with no real touch, mouse button 0 becomes a single fake touch with
    /// fingerId 0.
    /// </summary>
    Touch [] GetTouches()
    {
        touches.Clear();
        touches.AddRange(Input.touches);

        if (debug && Input.touchCount < 1)//simple mouse hack....
        {

            if (lastFakeTouch == null)
            {
                lastFakeTouch = new TouchCreator();
            }

            // Began starts at the mouse with zero delta. Moved and Ended take their delta from the
            // previous fake position, and Moved reports zero delta while the pointer is over UI.
            if (Input.GetMouseButtonDown(0))
            {
                lastFakeTouch.phase = TouchPhase.Began;
                lastFakeTouch.deltaPosition = new Vector2(0, 0);
                lastFakeTouch.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                lastFakeTouch.fingerId = 0;

            }
            else if (Input.GetMouseButtonUp(0))
            {
                lastFakeTouch.phase = TouchPhase.Ended;
                Vector2 last = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                lastFakeTouch.deltaPosition = last - lastFakeTouch.position;
                lastFakeTouch.position = last;
                lastFakeTouch.fingerId = 0;
            }
            else if (Input.GetMouseButton(0))
            {
                lastFakeTouch.phase = TouchPhase.Moved;
                Vector2 last = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                if (!Utils.IsPointerOverUIObject())
                {
                    lastFakeTouch.deltaPosition = last - lastFakeTouch.position;
                }
                else {
                    lastFakeTouch.deltaPosition = Vector2.zero;
                }
                lastFakeTouch.position = last;
                lastFakeTouch.fingerId = 0;

            }
            else
            {
                // With no button held the fake touch is dropped, so no touch is reported and the
                // next press starts fresh.
                lastFakeTouch = null;
            }

            if (lastFakeTouch != null)
            {
                touches.Add(lastFakeTouch.Create()); //IT'S HACKY since its seems unity SDK can't create dummy touch with fingerId > 9
            }
        }
        return touches.ToArray();
    }

    /// <summary>
    /// Saves this frame's starting centroid and grab radius as the previous values, then zeroes
    /// every output so any value not recomputed this frame reads as zero. The pointer event data is
    /// created once, on first use, from the current EventSystem.
    /// </summary>
    void Reset()
    {
        currentSelection.Clear();

        last_touchesCentroidPos = touchesCentroidPos;
        touchesCentroidPosTarget = Vector2.zero;

        last_grabRadius = grabRadius;
        grabRadius = 0;

        touchesCentroidDeltaPos = Vector2.zero;
        projectedDeltaPos = Vector3.zero;
        grabDeltaRadius = 0;

        mResult.Clear();

        if (mData == null)
        {
            mData = new PointerEventData(EventSystem.current);
        }

        availableTouches.Clear();
    }

    // Update is called once per frame
    void Update()
    {
        // Order matters: Reset stores the previous values before UpdateTouches recomputes them,
        // Dampening must see the new projectedDeltaPos, and last_touchesNbr is written last
        // because UpdateTouches compares against the previous frame's count.
        if (Input.GetKeyDown(KeyCode.D))
        {
            debug = !debug;
        }

        Cursor.visible = debug;

        Reset();

        UpdateTouches();
        
        Dampening();
        ScrollWithMouse();

        last_touchesNbr = availableTouches.Count; //save touchesnumber 
    }

    /// <summary>
    /// In debug mode, adds the wheel axis to the zoom delta after UpdateTouches has set it. The
    /// scale is 1 with left Shift, 500 with left Control and 100 otherwise, so a wheel axis of 0.1
    /// with no key adds 10.
    /// </summary>
    void ScrollWithMouse()
    {

        if (debug)
        {
            if (Input.GetKey(KeyCode.LeftShift))
            {
                grabDeltaRadius += Input.GetAxis("Mouse ScrollWheel") * 1f;
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {

                grabDeltaRadius += Input.GetAxis("Mouse ScrollWheel") * 500;
            }
            else
            {
                grabDeltaRadius += Input.GetAxis("Mouse ScrollWheel") * 100f;
            }
        }
    }

    /// <summary>
    /// While no touch is down, projectedDeltaPos becomes 0.8 times the largest-magnitude of the
    /// last three deltas, and the buffer then shifts to store the new value. Because the largest of
    /// three is used, the delta drops only every third frame: a release after steady 5-unit drags
    /// gives 4, 4, 4, then 3.2.
    /// </summary>
    void Dampening()
    {
        if (availableTouches.Count == 0)
        {
            Vector3 largestDelta = Vector3.zero;
            for (int i = 0; i < deltaPosBuff.Length; i++)
            {
                if (largestDelta.magnitude < Mathf.Max(deltaPosBuff[i].magnitude))
                {
                    largestDelta = deltaPosBuff[i];
                }

            }
            projectedDeltaPos = largestDelta;
            projectedDeltaPos *= 0.8f;
        }
        for (int i = deltaPosBuff.Length - 1; i >= 1; i--)
        {
            deltaPosBuff[i] = deltaPosBuff[i - 1];
        }
        deltaPosBuff[0] = projectedDeltaPos;
    }

    /// <summary>
    /// Classifies this frame's touches and updates tap tracking. It then derives centroid, grab
    /// radius and their deltas from the touches not over UI, and projects centroid motion onto the
    /// terrain.
    /// </summary>
    void UpdateTouches()
    {
        // ingest inputs

        Touch[] touches = GetTouches();

        bool isTouching = false;
        availableTouches.Clear();

        bool touchIsOverUI = false;

        for (int i = 0; i < touches.Length; i++)
        {
            mData.position = touches[i].position;
            EventSystem.current.RaycastAll(mData, mResult);

            // Touches over UI are left out of availableTouches and so out of every gesture value.
            if (!Utils.IsTouchOverUIObject(touches[i]))
            {
                availableTouches.Add(touches[i]);
            }
            else
            {
                // The flag stays set for the rest of the loop, so once one touch is over UI, later
                // touches this frame take the second switch below.
                touchIsOverUI = true;
            }

            // isTouching marks a finger going down or up. It zeroes grabRadius below, so a change
            // in finger count does not read as a zoom.
            if (!touchIsOverUI)
            {
                switch (touches[i].phase)
                {
                    case TouchPhase.Began:
                        isTouching = true;
                        AddTouch(touches[i]);
                        break;
                    case TouchPhase.Ended:
                        isTouching = true;
                        RemoveTouch(touches[i]);
                        break;

                    case TouchPhase.Moved:
                        // Travel is summed as squared per-frame deltas, and only for fingers that
                        // AddTouch registered.
                        float sqrDelta = touches[i].deltaPosition.x * touches[i].deltaPosition.x + touches[i].deltaPosition.y * touches[i].deltaPosition.y;
                        if (sqrDeltaPosByFinger.ContainsKey(touches[i].fingerId))
                        {
                            sqrDeltaPosByFinger[touches[i].fingerId] += sqrDelta;
                        }
                        break;
                }

                continue;
            }

            // For touches reaching here only releases are handled, so the finger's tracking entry
            // is still cleared and a short single-finger press can still report a tap.
            switch (touches[i].phase)
            {
                case TouchPhase.Began:
                    break;
                case TouchPhase.Ended:
                    isTouching = true;
                    RemoveTouch(touches[i]);
                    break;
                case TouchPhase.Moved:
                    break;
                default:
                    break;
            }
        }

        // Screen bounding box of the available touches, used by the vertical-plane rays at the
        // end.
        Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 max = new Vector2(float.MinValue, float.MinValue);

        if (availableTouches.Count > 0)
        {
            for (int i = 0; i < availableTouches.Count; i++)
            {
                min.x = Mathf.Min(min.x, availableTouches[i].position.x);
                min.y = Mathf.Min(min.y, availableTouches[i].position.y);

                max.x = Mathf.Max(max.x, availableTouches[i].position.x);
                max.y = Mathf.Max(max.y, availableTouches[i].position.y);

                touchesCentroidPosTarget += availableTouches[i].position;

                if (i > 0)
                {
                    grabRadius += (availableTouches[i].position - availableTouches[i - 1].position).magnitude;
                }
            }

            if (isTouching)
            {
                grabRadius = 0;
            }

            // Mean of the positions; touchesCentroidPosTarget starts each frame at zero from
            // Reset.
            touchesCentroidPosTarget = touchesCentroidPosTarget / availableTouches.Count;

            // With an unchanged finger count, the centroid eases toward the mean over about 0.08
            // s. When the count changes it snaps and the previous position is reset too, so the
            // centroid delta is zero instead of a jump.
            if (last_touchesNbr == availableTouches.Count)
            {
                touchesCentroidPos = Vector2.SmoothDamp(touchesCentroidPos, touchesCentroidPosTarget, ref dampeningVelocity, dampeningSmoothTime);
            }
            else
            {
                touchesCentroidPos = touchesCentroidPosTarget;
                last_touchesCentroidPos = touchesCentroidPos;
            }
        }

        // Screen-space centroid movement since Reset stored the previous value.
        touchesCentroidDeltaPos = touchesCentroidPos - last_touchesCentroidPos;


        // project onto the map
        Ray centroidRay = cam.ScreenPointToRay(last_touchesCentroidPos);
        Vector3 terrainPoint;
        // Hits the terrain under the previous centroid, then meets the current centroid's ray with
        // a horizontal plane through that hit, so projectedDeltaPos is the ground-level pan
        // between frames. On a terrain miss, projectedDeltaPos and grabDeltaRadius keep the zero
        // set in Reset.
        if (BaseApplication.GetInstance().WorldMng.RaycastOnTerrain(centroidRay,out terrainPoint))
        {
            src_projected3DPos = terrainPoint;
            zoomTargetPos = src_projected3DPos;
            Plane groundPlane = new Plane(Vector3.up, src_projected3DPos);

            centroidRay = cam.ScreenPointToRay(touchesCentroidPos);
            float distance;
            if (groundPlane.Raycast(centroidRay, out distance))
            {
                tgt_projected3DPos = centroidRay.GetPoint(distance);
            }


            // compute difference

            projectedDeltaPos = tgt_projected3DPos - src_projected3DPos;
            // Example: a radius of 500 last frame and 520 now gives +20; the check below zeroes it
            // when either side is zero, as when a gesture starts, ends or uses one finger.
            grabDeltaRadius = grabRadius - last_grabRadius;

            if (last_grabRadius == 0 || grabRadius == 0) // is reset or not used this frame
            {
                grabDeltaRadius = 0; // can't be into account (from some bug)
            }
        }

        last_grabRadius = grabRadius;

        // useless now but might come in handy later( will be use to zoom more precisely)
        if (availableTouches.Count > 0)
        {
            Ray r = cam.ScreenPointToRay(min);
            Ray r1 = cam.ScreenPointToRay(max);

            Plane vertPlane = new Plane(-cam.transform.forward, src_projected3DPos);
            float dist;

            vertPlane.Raycast(r, out dist);

            vertPlane.Raycast(r1, out dist);
        }
    }
    
    Vector2 dampeningVelocity;
    int last_touchesNbr;

    /// <summary>
    /// Draws the touch texture centred on each touch outside UI, whether or not debug is on. y is
    /// flipped because touch positions start at the bottom of the screen and GUI rects at the top.
    /// </summary>
    void OnGUI()
    {
        Vector2 pos = Vector2.zero;
        for (int i = 0; i < availableTouches.Count; i++)
        {

            pos = availableTouches[i].position;
            pos.y = Screen.height - pos.y;
            GUI.DrawTexture(new Rect(pos - touchSize / 2f, touchSize), touchTex);
        }
    }

    Dictionary<int,float> sqrDeltaPosByFinger;
    bool singleTouchSinceGestureStart;

    /// <summary>
    /// Called when a finger goes down outside UI. The gesture counts as single-finger only if
    /// exactly one touch exists this frame, which also clears the SmoothDamp velocity, and the
    /// finger's travel restarts at zero.
    /// </summary>
    void AddTouch(Touch t)
    {
        if (GetTouches().Length == 1)
        {
            singleTouchSinceGestureStart = true;
            dampeningVelocity = Vector2.zero;
        }
        else
        {
            singleTouchSinceGestureStart = false;
        }
        if (!sqrDeltaPosByFinger.ContainsKey(t.fingerId))
        {
            sqrDeltaPosByFinger.Add(t.fingerId, 0);
        }
        sqrDeltaPosByFinger[t.fingerId] = 0;
    }

    /// <summary>
    /// A release reports a tap through MenuMgr.OnTouchClick only if the gesture stayed
    /// single-finger and the finger's summed squared travel is under the threshold. Clearing the
    /// flag afterwards means one gesture yields at most one tap.
    /// </summary>
    void RemoveTouch(Touch t)
    {
        if (singleTouchSinceGestureStart && sqrDeltaPosByFinger.ContainsKey(t.fingerId) && sqrDeltaPosByFinger[t.fingerId] < travelSquaredDistanceThreshold)
        {
            BaseApplication.GetInstance().MenuMgr.OnTouchClick(t.position);
        }
        sqrDeltaPosByFinger.Remove(t.fingerId);
        singleTouchSinceGestureStart = false;
    }

    /// <summary>
    /// Disabling the object stops Update and OnGUI, so the gesture values stop changing.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Screen position the touch had before this frame's movement.
    /// </summary>
    Vector2 LastPos(Touch t)
    {
        return t.position - t.deltaPosition;
    }
}
