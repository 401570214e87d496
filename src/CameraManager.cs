/*
 * Drives a Unity camera over terrain from touch input, from target following and from timed
 * animations, and keeps it above the ground and inside a configured area. Setup must run first: it
 * creates the Camera component, scales the configured limits and stores the IWorldManager used for
 * terrain queries. Each frame Update sends control to MoveFromUser, RotateAround input or
 * FollowTarget, depending on Mode. Most moves end by calling ApplyTerrainCollision and then
 * ApplyAreaLimits, which clamp the transform in place. Coroutines such as _GoTo, AnimatingRotation
 * and _AnimateOri write the transform directly and report progress through the rotate,
 * alignmentCompleted and animateOriCompleted flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraManager : MonoBehaviour 
{
    //props
    private Camera              cam;
    /// <summary>
    /// Minimum clearance kept above the ground under the camera. Setup replaces the default with
    /// the configured value times the coordinate system scale.
    /// </summary>
    public float                minAltitudeAboveTerrain = 10.0f;
    /// <summary>
    /// Upper bound on the camera's world y, applied in ApplyAreaLimits. Setup scales it the same
    /// way as the clearance.
    /// </summary>
    public float                maxAltitude = 100.0f;

    //private props
    private IWorldManager       world;
    /// <summary>
    /// Point that DampenedLookAt eases toward the requested target. SetCamMode seeds it with the
    /// target position when FollowTarget mode starts.
    /// </summary>
    private Vector3             dampenedTarget     = Vector3.zero;
    private Vector3             dampeningVelocity  = Vector3.zero;
    private float               dampeningSmoothTime = 0.8f;
    public float                povDistance;
    public Quaternion           baseOrientation;
    /// <summary>
    /// Last position accepted by ApplyTerrainCollision, which is restored when sliding is not
    /// allowed and the camera dips below the clearance.
    /// </summary>
    private Vector3             lastPosition;
    /// <summary>
    /// Camera position at the last full terrain raycast in CamCenterOnMap, together with the hit
    /// height cached in lastCamCenterHeight.
    /// </summary>
    private Vector3             lastCamCenterPosition = Vector3.zero;
    private Ray                 mRay;
    private float               lastCamCenterHeight;
    /// <summary>
    /// A screen point in pixels, not viewport units, so Radius casts through the left edge of the
    /// screen just above its bottom.
    /// </summary>
    private Vector3             lradiusVec = new Vector3(0,0.5f,0);
    /// <summary>
    /// Zoom step applied each frame by MoveFromUser. It eases toward the pinch amount and decays to
    /// zero after the pinch ends.
    /// </summary>
    float                       mCurrentGrabDelta = 0;
    /// <summary>
    /// The last pinch focus point. It is kept after the pinch ends, so the decaying zoom step still
    /// moves toward it.
    /// </summary>
    Vector3                     targetZoom;
    /// <summary>
    /// True while AnimatingRotation runs, so DoAnimateRotation cannot start a second one.
    /// </summary>
    private bool                rotate = false;
    private Vector2             velocityRotation = Vector2.zero; //current velocity
    private float               latencyRotation = 0.2f; //approximately the time you want to wait to reach velocity
    private Vector2             rotationDriver   = Vector2.zero;
    private Transform           mCurrentTarget;
    public CamMode Mode { 
        get;
        private set;
    }

    /// <summary>
    /// Normalized sub-rectangle of the camera pixel area that CenteringCoordsOn frames points in.
    /// It is not applied to cam.rect.
    /// </summary>
    public Rect RectView {
        get;
        set;
    }
    /// <summary>
    /// Stores pTarget even when the mode is unchanged. FollowTarget mode reads pTarget.position
    /// right away, so it needs a non-null target. After a real mode change, a registered
    /// CamRotatorModule is refreshed.
    /// </summary>
    public void SetCamMode(CamMode pMode, Transform pTarget = null)
    {
        CurrentTarget = pTarget;
        if (Mode == pMode)
            return;
        Mode = pMode;
        switch (pMode)
        {
        case CamMode.FollowTarget:
            dampenedTarget = CurrentTarget.position;
                break;
            case CamMode.RotateAround:
                break;
        default:
            break;
        }
        CamRotatorModule lRotatorModule;
        if (BaseApplication.GetModule<CamRotatorModule>(out lRotatorModule))
        {
            lRotatorModule.UpdateModule ();
        }
    }
    /// <summary>
    /// Returns the point the camera looks at on the map. A real terrain raycast runs only after the
    /// camera has moved more than 50 units, since the squared threshold 2500 is 50 squared, from
    /// the last raycast. Otherwise the view ray is cut with a level plane at the cached hit height.
    /// The cache starts at the origin with height 0, and Setup places the camera at (0,20,0), which
    /// is 20 units away. So early calls use the plane y = 0 until the camera moves 50 units.
    /// </summary>
    public Vector3 CamCenterOnMap()
    {
        Vector3 foundPoint = Vector3.zero;
        mRay.origin = transform.position;
        mRay.direction = transform.forward;

        if ((lastCamCenterPosition - transform.position).sqrMagnitude > 2500)
        {
            world.RaycastOnTerrain(mRay, out foundPoint);
            lastCamCenterPosition = transform.position;
            lastCamCenterHeight = foundPoint.y;
        }
        else
        {
            Plane p = new Plane(Vector3.up, new Vector3(0,lastCamCenterHeight,0));
            float dist = 0;
            // The boolean result is ignored, and dist is used as Plane.Raycast leaves it.
            p.Raycast(mRay, out dist);
            foundPoint = mRay.GetPoint(dist);
        }
        return foundPoint;
    }

    /// <summary>
    /// Ground distance from the view center on the map to the terrain point under the lradiusVec
    /// screen pixel.
    /// </summary>
    public float Radius()
    {
        Vector3 f;
        world.RaycastOnTerrain(cam.ScreenPointToRay(lradiusVec), out f);
        return Vector3.Distance(f, CamCenterOnMap());
    }

    public bool ObjectIsVisible(Transform pTr)
    {
        Vector3 lScreenPoint = cam.WorldToScreenPoint(pTr.position);

        // Strict comparisons, so a point exactly on a screen edge counts as not visible. Points
        // behind the camera (negative z) are not visible either.
        return lScreenPoint.z > 0 && lScreenPoint.x > 0 && lScreenPoint.x < Screen.width &&
            lScreenPoint.y > 0 && lScreenPoint.y < Screen.height;
    }
    
    public Camera GetCamera()
    {
        return cam;
    }

    /// <summary>
    /// Set only by SetFollowSpeed, scaled by the coordinate system scale.
    /// </summary>
    public float TargetFollowDistance {
        get; set;
    }

    private float TargetFollowAltitude 
    {
        get; set; 
    }
    public Transform CurrentTarget { 
        get { 
            return mCurrentTarget;
        }  
        set { 
            mCurrentTarget = value;
        } 
    }
    //class functions
    public void Setup(IWorldManager w)
    {
        if ( BaseApplication.GetInstance ().currentTemplate == BaseApplication.Template.Terrain3DVue)
        {
            RectView = new Rect (35 * 0.01f, 30 * 0.01f, 50 * 0.01f, 50 * 0.01f);
        }
        else
        {
            RectView = new Rect (0, 0, 1, 1);
        }
        Mode = CamMode.Basic;
        cam = gameObject.AddComponent<Camera>();
        mRay = new Ray ();
        gameObject.transform.position = new Vector3(0,20,0);
        gameObject.transform.rotation = Quaternion.Euler(ConfigurationManager.GetInitialRotation());
        cam.farClipPlane=ConfigurationManager.GetFarPlane();
        cam.nearClipPlane=ConfigurationManager.GetNearPlane();
        cam.rect=new Rect(0,0,1,1);      
        povDistance         = ConfigurationManager.GetPOVDist() * BaseApplication.GetInstance().CoordSystem.Scale;
        minAltitudeAboveTerrain  = ConfigurationManager.GetMinAltAboveTerrain() * BaseApplication.GetInstance().CoordSystem.Scale;
        maxAltitude     = ConfigurationManager.GetMaxAltAboveTerrain() * BaseApplication.GetInstance().CoordSystem.Scale;
        dampeningVelocity = Vector3.zero;
        world = w;
        baseOrientation = transform.rotation;
        gameObject.AddComponent<AudioListener>();
        AudioListener.volume = 0;
    }

    /// <summary>
    /// Every mode except FollowTarget and RotateAround takes the MoveFromUser branch, including
    /// Basic, GoTo, AlignWithTrack and None.
    /// </summary>
    void Update()
    {

       switch (Mode)
        {
            case CamMode.FollowTarget:
                FollowTarget();
                break;
            case CamMode.RotateAround:
                RotateFromUser(TouchManager.Instance.touchesCentroidDeltaPos);
                break;
            default:
                MoveFromUser();
                break;
        }
    }
        
    //API functions    

    public void MoveFromUser()
    {
        TouchManager lTouchManager = TouchManager.Instance;
        if (lTouchManager == null)
            return;
        Vector3 lMove = lTouchManager.projectedDeltaPos;
        Translate (-lMove);

        // Grab
        float lDistFactor = (transform.position.y - minAltitudeAboveTerrain) / (maxAltitude - minAltitudeAboveTerrain);
        lDistFactor = (lDistFactor + 0.25f) * 2.0f;
        lDistFactor = Mathf.Clamp(lDistFactor * lDistFactor, 1.0f, 5);
        if (lTouchManager.grabDeltaRadius != 0)
        {
            targetZoom = lTouchManager.zoomTargetPos;
            // Moves halfway toward the new step each frame, so pinch noise is smoothed. Without a
            // pinch the step loses 10 percent per frame.
            mCurrentGrabDelta = Mathf.Lerp (mCurrentGrabDelta, lTouchManager.grabDeltaRadius * 0.1f * lDistFactor, 0.5f);
        }
        else
        {
            mCurrentGrabDelta = Mathf.Lerp (mCurrentGrabDelta, 0, 0.1f);
        }
        // Sliding is off for zoom, so a zoom step that would bring the camera below the clearance
        // is undone, not pushed up the slope.
        Translate ( (targetZoom - GetPos()).normalized * mCurrentGrabDelta, Space.World, false);
    }
    
    public void Activate()
    {
        gameObject.SetActive (true);
        dampeningVelocity = Vector3.zero;
        // Clears the dampened look target, so the next DampenedLookAt eases in from the world
        // origin unless ResetDampeningAndTarget is called first.
        dampenedTarget = Vector3.zero;
    }
    
    public void Deactivate()
    {
        gameObject.SetActive (false);
        dampeningVelocity = Vector3.zero;
    }
    
    public Ray ScreenPointToRay(Vector3 position)
    {
        return cam.ScreenPointToRay (position);
    }
    
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        return cam.WorldToScreenPoint (position);
    }
    
    /// <summary>
    /// Works out the lowest allowed y as ground height plus clearance, or the current y if that is
    /// higher. For example, ground 30 and clearance 10 with y 35 give 40. With sliding the camera
    /// is lifted to 40. Without it, the camera returns to lastPosition. Does nothing when no world
    /// is set.
    /// </summary>
    private void ApplyTerrainCollision (bool allowSlinding = true)
    {
        if (world != null)
        {
            float terrainAlt = Mathf.Max (world.GetTerrainAltitudeUnder (transform.position) + minAltitudeAboveTerrain, transform.position.y );
            if (!allowSlinding && transform.position.y < terrainAlt)
                transform.position = lastPosition;
            else
                transform.position = new Vector3 (transform.position.x, terrainAlt, transform.position.z);
            lastPosition = transform.position;
        }
    }   
    /// <summary>
    /// Only runs when the first limit shape has more than four points. If the map center lies
    /// outside the shapes, the camera shifts horizontally by the offset from that center to the
    /// nearest point on the first shape. The maxAltitude clamp on y applies in every case.
    /// </summary>
    private void ApplyAreaLimits()
    {
        Vector3 lPos = transform.position;
        List<List<Vector3>> lAreaLimitsList = ConfigurationManager.GetCamLimit();
        if (lAreaLimitsList.Count > 0 && lAreaLimitsList[0].Count > 4)
        {
            Vector3 lCamMapCenter = CamCenterOnMap();
            {
                if (!InsideShape(lCamMapCenter, lAreaLimitsList))
                {
                    float dist;
                    Vector3 lDest = Mathfx.GetNearestPoint(lCamMapCenter, lAreaLimitsList[0].ToArray(), out dist) - lCamMapCenter;
                    lDest.y = 0;
                    lPos += lDest;
                }
            }
        }
        lPos.y = Mathf.Min(lPos.y, maxAltitude);
        transform.position = lPos;
    }

    /// <summary>
    /// Even-odd test. It counts the shape edges crossed by a horizontal ray from p toward +x,
    /// across every ring in the zone, and p is inside when the count is odd. Only consecutive
    /// vertex pairs are edges, so a ring is closed only if its last vertex repeats its first. The
    /// far point at x 1e8 is used just for the cross-check logged when debug is set.
    /// </summary>
    public static bool InsideShape(Vector3 p, List<List<Vector3>> zone, bool debug = false)
    {
        List<List<Vector3>> lShape = zone;
        Vector3 intersection = new Vector3(1e8f,0,p.z);
        int nbIntersec = 0;

        for (int lShapeNum = 0; lShapeNum<lShape.Count; lShapeNum ++)
        {
            for (int lIndexInShape = 0; lIndexInShape<lShape[lShapeNum].Count-1; lIndexInShape ++)
            {
                bool debugP1 =  Geometry.Intersects(p, intersection, lShape[lShapeNum][lIndexInShape], lShape[lShapeNum][lIndexInShape + 1]);
                if (Geometry.HorizRightIntersects(p, lShape[lShapeNum][lIndexInShape], lShape[lShapeNum][lIndexInShape + 1]))
                {
                    if (p == new Vector3(175,0,58))
                    {
                        Vector3 intersec = Geometry.GetIntersectionVector3(p, intersection, lShape[lShapeNum][lIndexInShape],lShape[lShapeNum][lIndexInShape + 1]);
                        GameObject.CreatePrimitive(PrimitiveType.Sphere).transform.position = intersec + Vector3.up * 60;
                        Debug.Log("intersection: " + p + " " + intersection + " " + lShape[lShapeNum][lIndexInShape] + " " + lShape[lShapeNum][lIndexInShape + 1]);
                    }
                    nbIntersec ++;
                }
                else if (debug & debugP1)
                {
                    Debug.LogError ("HorizRightIntersects error");
                    Geometry.HorizRightIntersects(p, lShape[lShapeNum][lIndexInShape], lShape[lShapeNum][lIndexInShape + 1], debug);
                }
            }
        }
        // One crossing, or any odd count, means inside. Zero or two crossings mean outside.
        return nbIntersec %2 != 0;
    }    
    
    public Vector3 GetPos()
    {
        return transform.position;
    }

    public Quaternion GetRot()
    {
        return transform.rotation;
    }

    /// <summary>
    /// Unlike Translate, this places the camera exactly, before the terrain and area clamps.
    /// </summary>
    public void SetPos(Vector3 position)
    {
        transform.position = position;
        ApplyTerrainCollision();        
        ApplyAreaLimits();
    }

    /// <summary>
    /// Moves by 80 percent of the requested translation, so a 10-unit move advances 8 units, and
    /// then clamps to terrain and area limits.
    /// </summary>
    public void Translate(Vector3 translation, Space relativeTo = Space.World, bool allowSliding = true)
    {
        Vector3 p = transform.position;
        transform.Translate (translation, relativeTo);
        transform.position = Vector3.Lerp( p, transform.position, 0.8f);
        ApplyTerrainCollision (allowSliding);        
        ApplyAreaLimits();
    }
    /// <summary>
    /// Sets follow distance and altitude for speeds 1, 2, 4, 8 and 16, scaled by the coordinate
    /// system scale. Any other value leaves both unchanged.
    /// </summary>
    public void SetFollowSpeed (int speed)
    {
        switch (speed)
        {
            case 1:
                TargetFollowDistance = 200f * BaseApplication.GetInstance().CoordSystem.Scale;
                TargetFollowAltitude = 100f * BaseApplication.GetInstance().CoordSystem.Scale;
                break;
            case 2:
                TargetFollowDistance = 250f * BaseApplication.GetInstance().CoordSystem.Scale;
                TargetFollowAltitude = 150f * BaseApplication.GetInstance().CoordSystem.Scale;
                break;
            case 4:
                TargetFollowDistance = 300f * BaseApplication.GetInstance().CoordSystem.Scale;
                TargetFollowAltitude = 200f * BaseApplication.GetInstance().CoordSystem.Scale;
                break;
            case 8:
                TargetFollowDistance = 400f * BaseApplication.GetInstance().CoordSystem.Scale;
                TargetFollowAltitude = 500f * BaseApplication.GetInstance().CoordSystem.Scale;
                break;
            case 16:
                TargetFollowDistance = 600f * BaseApplication.GetInstance().CoordSystem.Scale;
                TargetFollowAltitude = 650f * BaseApplication.GetInstance().CoordSystem.Scale;
                break;
            case 3:
                break;
            default:
                break;
        }
    }
    public void ForwardTranslate(float zoomValue, bool allowSlinding = true)
    {
        // The forward vector is in world space, so it is applied in world space. This move is not
        // damped like Translate.
        transform.Translate(transform.forward * zoomValue, Space.World);
        ApplyTerrainCollision (allowSlinding);
        ApplyAreaLimits();
    }
    
    public void SetRot(Quaternion q)
    {
        transform.rotation = q;
    }
    
    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
    {
        transform.Rotate(axis, angle, relativeTo);
    }   
    
    /// <summary>
    /// Ignored unless the mode is Basic and no rotation animation is running.
    /// </summary>
    public void DoAnimateRotation(Vector3 center, Vector3 axis, float angle, float duration, Space relativeTo = Space.Self)
    {
        if (!rotate && Mode == CamMode.Basic)
        {
            rotate = true;
            StartCoroutine (AnimatingRotation (center, axis, angle, duration, relativeTo));
        }
    }    
    /// <summary>
    /// The end pose is found by doing the full RotateAround once and then restoring the start pose.
    /// Each frame rebuilds the pose from the start pose with the elapsed fraction of the angle.
    /// Area-limit corrections therefore do not build up from frame to frame, and the last frame
    /// snaps to the precomputed end pose.
    /// </summary>
    IEnumerator AnimatingRotation(Vector3 center, Vector3 axis, float angle, float duration, Space relativeTo = Space.Self)
    {
        float lTime = 0;
        float lStartTime = Time.time;
        Quaternion startRotation = transform.rotation;
        Vector3 startPosition = transform.position;
        //pre compute the rotation and the end position and put back the initial position ...
        {           
            transform.RotateAround(center, axis, angle);
            Quaternion endRotation = transform.rotation;
            Vector3 endPosition = transform.position;
            transform.rotation = startRotation;
            transform.position = startPosition;
            
            while (lTime < 1)
            {
                lTime = (Time.time - lStartTime) / duration;
                transform.rotation = startRotation;
                transform.position = startPosition;
                transform.RotateAround(center, axis, angle * Mathf.Min(1, lTime) );
                ApplyAreaLimits();
                yield return null;
            }
            transform.rotation = endRotation;
            transform.position = endPosition;
            ApplyAreaLimits();      
            rotate = false;         
        }
    }

    public void LookAt(Vector3 target)
    {
        transform.LookAt (target);
    }
    
    /// <summary>
    /// Call once per frame. SmoothDamp moves dampenedTarget toward target over dampeningSmoothTime
    /// seconds, and the camera looks at the eased point.
    /// </summary>
    public void DampenedLookAt(Vector3 target)
    {
        dampenedTarget = Vector3.SmoothDamp (dampenedTarget, target, ref dampeningVelocity, dampeningSmoothTime);
        LookAt (dampenedTarget);
    }
    
    public Vector3 GetDampeningVelocity()
    {
        return dampeningVelocity;
    }
    
    public void ResetDampening()
    {
        dampeningVelocity = Vector3.zero;
    }

    /// <summary>
    /// Resets the easing to start at newTarget, so the next DampenedLookAt does not swing in from
    /// the old point.
    /// </summary>
    public void ResetDampeningAndTarget (Vector3 newTarget)
    {
        dampeningVelocity = Vector3.zero;
        dampenedTarget = newTarget;
    }
    
    public void SetDampeningInertia(float value)
    {
        dampeningSmoothTime = value;
    }
    
    /// <summary>
    /// Yaws about world up by a tenth of the horizontal drag. It pitches only if the new pitch
    /// stays below 70 degrees or above 300, which is -60. For example, pitch 65 with drag y 100
    /// gives 75 and is refused.
    /// </summary>
    public void RotateFromUser(Vector2 deltaScreenPosition)
    {
        if (Mode == CamMode.RotateAround) 
        {
            rotationDriver = Vector2.SmoothDamp (rotationDriver, deltaScreenPosition * 0.1f, ref velocityRotation, latencyRotation, Mathf.Infinity, Time.deltaTime);
            rotationDriver = (deltaScreenPosition) * 0.1f;
            Rotate (Vector3.up, -rotationDriver.x, Space.World);
            float lY = cam.transform.eulerAngles.x + rotationDriver.y;
            if (lY < 70 || lY > 300 )
                Rotate (Vector3.right, rotationDriver.y, Space.Self);
        }
    }
    
    /// <summary>
    /// Velocity state for the SmoothDamp in FollowTarget. The unsmoothed path resets it.
    /// </summary>
    private Vector3 positionVelocity = Vector3.zero;
    public float smoothFactor = 0.2f;
    public bool animateOriCompleted = true;
    public bool alignmentCompleted = true;
    public Vector3 follow_LookPosition;
    public Vector3 follow_Position;

    private Vector3 savePosTrackBegining;
    private Quaternion saveRotTrackBegining;

    /// <summary>
    /// Reads follow_Position and follow_LookPosition, which this class never writes. When smooth,
    /// the position uses SmoothDamp over smoothFactor seconds. The rotation moves only
    /// Time.smoothDeltaTime / 0.5 of the way to the look rotation, about 3 percent at 60 frames per
    /// second. When not smooth, it snaps.
    /// </summary>
    public void FollowTarget( bool smooth = true)
    {
        if (smooth)
        {
            transform.position = Vector3.SmoothDamp (transform.position, follow_Position, ref positionVelocity, smoothFactor);
            Quaternion lLocalRot = transform.rotation;
            transform.LookAt (follow_LookPosition);
            transform.rotation = Quaternion.Lerp (lLocalRot, transform.rotation, Time.smoothDeltaTime / 0.5f);
        }
        else
        {
            transform.position = follow_Position;
            transform.LookAt (follow_LookPosition);
            positionVelocity = Vector3.zero;
        }
    }
    
    public void AnimateOri( Quaternion sourceOri, Quaternion targetOri , float duration )
    {
        StartCoroutine(_AnimateOri(sourceOri, targetOri, duration));
    }
    /// <summary>
    /// Runs one frame past duration, and Quaternion.Slerp clamps its fraction at 1, so the final
    /// frame lands on targetOri before animateOriCompleted is set.
    /// </summary>
    private IEnumerator _AnimateOri( Quaternion sourceOri, Quaternion targetOri , float duration ){
        animateOriCompleted = false;
        float animationFrac = 0;
        while (animationFrac <= duration + Time.deltaTime){
            transform.rotation = Quaternion.Slerp( sourceOri, targetOri, animationFrac/duration);
            animationFrac += Time.deltaTime;
            yield return null;
        }

        animateOriCompleted = true;
    }

    /// <summary>
    /// Returns a camera position without moving the camera. The current position is shifted so that
    /// the point lDist along the ray through the RectView center lands on pt, and the orientation
    /// is kept. An lDist of 0 means minAltitudeAboveTerrain.
    /// </summary>
    public Vector3 CenteringCoordsOn(Vector3 pt , float lDist = 0)
    {
        Vector3 retPos = transform.position;
        Rect tRect = new Rect (RectView.x * cam.pixelWidth, RectView.y * cam.pixelHeight,
            RectView.width * cam.pixelWidth, RectView.height * cam.pixelHeight);
        Ray r = ScreenPointToRay (tRect.center);

        if (lDist == 0)
            lDist = minAltitudeAboveTerrain;
        Vector3 lLookAt = r.origin + r.direction * lDist;

        retPos = retPos + (pt - lLookAt);

        return retPos;
    }

    public Vector3 CenteringCoordsOn(List<Vector3> pts)
    {
        return CenteringCoordsOn(pts.ToArray());
    }
    /// <summary>
    /// Returns a camera position, with orientation unchanged, that frames all points in the
    /// RectView. For an empty array it returns the current position. Rays through the midpoints of
    /// the rectangle's four edges define side planes. For each side, the point farthest out along
    /// that plane's normal is kept as the extreme.
    /// </summary>
    public Vector3 CenteringCoordsOn(Vector3[] pts)
    {
        Vector3 retPos = transform.position;
        if (pts.Length == 0)
            return retPos;

        Rect tRect = new Rect (RectView.x * cam.pixelWidth, RectView.y * cam.pixelHeight,
            RectView.width * cam.pixelWidth, RectView.height * cam.pixelHeight);

        Ray ray_xm = cam.ScreenPointToRay(new Vector3(tRect.center.x, tRect.yMin, 0));
        Ray ray_xM = cam.ScreenPointToRay(new Vector3(tRect.center.x, tRect.yMax, 0));
        Ray ray_ym = cam.ScreenPointToRay(new Vector3(tRect.xMin, tRect.center.y, 0));
        Ray ray_yM = cam.ScreenPointToRay(new Vector3(tRect.xMax, tRect.center.y, 0));

        Vector3 dbg_cme = ray_xm.direction; Vector3 dbg_cMe = ray_xM.direction;
        Vector3 dbg_cem = ray_ym.direction; Vector3 dbg_ceM = ray_yM.direction;

        float dbg_dSo = float.MinValue; float dbg_dBo = float.MinValue;
        float dbg_dLe = float.MinValue; float dbg_dRi = float.MinValue;

        Vector3 dbg_SoPt = Vector3.zero; Vector3 dbg_BoPt = Vector3.zero;
        Vector3 dbg_LePt = Vector3.zero; Vector3 dbg_RiPt = Vector3.zero;

        Vector3 dbg_camPos = transform.position;
        // Normals built from each edge ray and the camera up or right axis. The loop measures each
        // point against them, relative to the camera.
        Vector3 dbg_pLe = Vector3.Cross(dbg_cem, transform.up).normalized;
        Vector3 dbg_pRi = -Vector3.Cross(dbg_ceM, transform.up).normalized;
        Vector3 dbg_pSo = Vector3.Cross(dbg_cMe, transform.right).normalized;
        Vector3 dbg_pBo = -Vector3.Cross(dbg_cme, transform.right).normalized;


        for (int lIndexPts = 0; lIndexPts < pts.Length; lIndexPts++)
        {
            float dbg_pLint = Vector3.Dot(pts[lIndexPts] - dbg_camPos, dbg_pLe);
            float dbg_pRint = Vector3.Dot(pts[lIndexPts] - dbg_camPos, dbg_pRi);
            float dbg_pSint = Vector3.Dot(pts[lIndexPts] - dbg_camPos, dbg_pSo);
            float dbg_pBint = Vector3.Dot(pts[lIndexPts] - dbg_camPos, dbg_pBo);

            if (dbg_pLint > dbg_dLe)
            {
                dbg_dLe = dbg_pLint; dbg_LePt = pts[lIndexPts];
            }
            if (dbg_pRint > dbg_dRi)
            {
                dbg_dRi = dbg_pRint; dbg_RiPt = pts[lIndexPts];
            }
            if (dbg_pSint > dbg_dSo)
            {
                dbg_dSo = dbg_pSint; dbg_SoPt = pts[lIndexPts];
            }
            if (dbg_pBint > dbg_dBo)
            {
                dbg_dBo = dbg_pBint; dbg_BoPt = pts[lIndexPts];
            }
        }
        // Midpoint of the two extremes found against the planes through the top and bottom edge
        // rays.
        Vector3 centerPt = (dbg_SoPt + dbg_BoPt) * 0.5f;

        // Lines through the left and right extremes, running along their edge rays, are flattened
        // to the camera's local horizontal plane. They are then passed to
        // Geometry.GetIntersectionVector3, and the result is mapped back to world space.
        Vector3 n = transform.InverseTransformPoint(dbg_LePt);
        Vector3 n1 = transform.InverseTransformPoint(dbg_LePt - dbg_cem * 10000);
        Vector3 j = transform.InverseTransformPoint(dbg_RiPt);
        Vector3 j1 = transform.InverseTransformPoint(dbg_RiPt - dbg_ceM * 10000);
        n = new Vector3(n.x, 0, n.z);
        n1 = new Vector3(n1.x, 0, n1.z);
        j = new Vector3(j.x, 0, j.z);
        j1 = new Vector3(j1.x, 0, j1.z);
        Vector3 lPoint = Geometry.GetIntersectionVector3(n,n1,j,j1);
        lPoint = transform.TransformPoint(lPoint);

        // The point found above is slid along camera up until it meets the plane through the
        // extreme point from the bottom edge ray. If that result lies above the plane through
        // centerPt normal to camera up, the lower point on the centerPt plane is used instead.
        Vector3 lPl1 = Vector3.Cross(transform.right, -  ray_xm.direction).normalized;
        Plane lPlane = new Plane(lPl1, dbg_BoPt);
        Ray lRay = new Ray(lPoint - transform.up * 10000, transform.up);
        float dist = 0;
        Vector3 p = lPoint;
        Vector3 retLookAt = lPoint;
        if (lPlane.Raycast(lRay, out dist))
        {
            p = retLookAt = lRay.GetPoint(dist);

            Plane lPlaneA = new Plane(transform.up, centerPt);
            Ray lRayA = new Ray(p - transform.up * 10000, transform.up);
            float distA = 0;
            Vector3 pA = lPoint;
            if (lPlaneA.Raycast(lRayA, out distA))
            {
                pA = lRayA.GetPoint(distA);
                if (Vector3.Dot(retLookAt - pA, transform.up) > 0)
                    p = pA;
            }
        }

        retPos = p;
        return retPos;
    }

    /// <summary>
    /// Computes the final pose by snapping with FollowTarget(false), restores the saved pose, and
    /// animates to the final pose over one second. The mode stays AlignWithTrack afterward, because
    /// nextMode is None. In Terrain3DVue the viewport also widens to x 0.26, width 0.74, full
    /// height.
    /// </summary>
    public void AlignWithTrackBegining(Transform target)
    {
        SetCamMode(CamMode.AlignWithTrack);
        savePosTrackBegining = transform.position;
        saveRotTrackBegining = transform.rotation;
        CurrentTarget = target;
        FollowTarget (false);
        Vector3 lFinalPos = transform.position;
        Quaternion lFinalRot = transform.rotation;
        transform.position = savePosTrackBegining;
        transform.rotation = saveRotTrackBegining;
        StartCoroutine(_GoTo(lFinalPos, lFinalRot, 1.0f, CamMode.None, pSlerp:false));
        var lTemplate = BaseApplication.GetInstance().currentTemplate;

        if (lTemplate == BaseApplication.Template.Terrain3DVue)
        {
            StartCoroutine (SetViewportRect (new Rect (26 * 0.01f, 0 * 0.01f, 74 * 0.01f, 100 * 0.01f)));
        }
    }
    /// <summary>
    /// Lerps cam.rect over 0.5 seconds and then sets pRect exactly.
    /// </summary>
    public IEnumerator SetViewportRect (Rect pRect)
    {
        float lStartTime = Time.time;
        float lTime = 0;
        Rect lBase = cam.rect;
        while (lTime < 1)
        {
            lTime = (Time.time - lStartTime)/0.5f;
            cam.rect = Utils.RectLerp(lBase, pRect, lTime);
            yield return null;
        }
        cam.rect = pRect;
    }
    public void GoTo(Vector3 tgtPos, bool pSlerp, CamMode nextMode = CamMode.None)
    {
        GoTo (tgtPos, transform.rotation, pSlerp, nextMode);
    }
    /// <summary>
    /// A target below ground plus clearance is moved back along the current forward by twice the
    /// shortfall. For example, ground 50 and clearance 10 give 60, so a target at y 40 moves back
    /// 40 units.
    /// </summary>
    public void GoTo(Vector3 tgtPos, Quaternion tgtRot, bool pSlerp, CamMode nextMode = CamMode.None)
    {
        Mode = CamMode.GoTo;
        if (world!= null)
        {
            lastPosition = transform.position;
            float altitude = world.GetTerrainAltitudeUnder(tgtPos) + minAltitudeAboveTerrain;
            if(altitude > tgtPos.y )
                tgtPos = tgtPos - transform.forward * (altitude - tgtPos.y)*2f;                
        }
        
        StartCoroutine(_GoTo(tgtPos, tgtRot, 1, nextMode, pSlerp));
    }
    /// <summary>
    /// Eases position and lerps rotation over duration seconds and clears alignmentCompleted until
    /// done. With pSlerp the height first rises to topY and then falls to the target height. The
    /// clamps run after each yield, and the final pose is set exactly, without clamping, before
    /// nextMode is applied.
    /// </summary>
    private IEnumerator _GoTo(Vector3 tgtPos, Quaternion tgtRot, float duration, CamMode nextMode, bool pSlerp)
    {
        alignmentCompleted = false;
        float lTime = 0;
        float lStartTime = Time.time;
        {
            Vector3 lStartPos = transform.position;
            Quaternion lStartRot = transform.rotation;
            float startY = lStartPos.y;
            float endY = tgtPos.y;
            // Arc top is the start height plus a quarter of the travel distance, and never below
            // the end height. For example, start y 20 and 200 units of travel give 70.
            float topY = startY + Vector3.Distance(lStartPos, tgtPos) / 4f;
            topY = Math.Max(topY, endY);
            Vector3 lTmpPos = Vector3.zero;
            while (lTime <= 1)
            {
                lTime = (Time.time - lStartTime) / duration;
                lTmpPos = Mathfx.Hermite(lStartPos, tgtPos,
                    lTime);
                transform.rotation = Quaternion.Lerp (lStartRot, tgtRot, lTime);
                if (pSlerp)
                {
                    if (lTime < 0.5f)
                    {
                        lTmpPos.y = Mathfx.Hermite (startY, topY, lTime * 2f);
                    }
                    else
                    {
                        lTmpPos.y = Mathfx.Hermite (topY, endY, (lTime - 0.5f) * 2f);
                    }
                }
                transform.position = lTmpPos;
                yield return null;
                ApplyAreaLimits();
                ApplyTerrainCollision();
            }
        }
        transform.position = tgtPos;
        transform.rotation = tgtRot;
        alignmentCompleted = true;
        if (nextMode != CamMode.None)
        {
            SetCamMode(nextMode);
        }
    }    
    
    public void GetPositionToSeeAllPoints (Vector3[] points, out Vector3 oPosition, Quaternion oRotation)
    {
        oPosition = transform.position;
        oRotation = transform.rotation;
    }
    
    /// <summary>
    /// Pivots about the terrain point at the viewport center. If the view ray misses the terrain,
    /// nothing starts.
    /// </summary>
    public void AnimateRotAround(float totalAngle, float duration )
    {
        Ray lViewRay = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        Vector3 lPivot;
        if (world.RaycastOnTerrain(lViewRay, out lPivot))
        {
            StartCoroutine(_AnimateRotAround(lPivot, totalAngle, duration));
        }
    }

    /// <summary>
    /// Turns about world up until 90 degrees are covered in total, whatever totalAngle is. The
    /// angle only sets the peak speed. The speed factor is about 0.22 at the start, 1 at 45
    /// degrees, and at least 0.1 near 90, so the turn eases in and out. The last step is trimmed to
    /// land exactly on 90.
    /// </summary>
    private IEnumerator _AnimateRotAround(Vector3 pivot, float totalAngle, float duration)
    {
        animateOriCompleted = false;
        float animationFrac = 0;
        float anglePerSec = totalAngle / duration;
        float cumulAngle = 0; 
        while (cumulAngle < 90)
        {
            float lAngle = anglePerSec * Time.deltaTime * Mathf.Max(0.1f, 1 - Mathf.Abs(45 - Mathf.Max(cumulAngle, 10))/45);
            cumulAngle += lAngle;
            if (cumulAngle > 90)
                lAngle -= (cumulAngle - 90);
            transform.RotateAround(pivot, Vector3.up, lAngle);
            ApplyTerrainCollision();
            ApplyAreaLimits();
            animationFrac += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        // The new orientation becomes the base orientation for later code.
        baseOrientation = cam.transform.rotation;
    }
}
