/*
 * Plays a walker marker along the point list of a simulable track, driving a follow camera, an
 * elevation profile panel and a scrub slider. SetTrack stores the points and their cumulative
 * lengths. Progress is kept as animationFrac, a 0 to 1 fraction of the total length, which GetSeg
 * and GetPosOnTrack turn into a segment and a point. Setup must run first, because it builds the
 * profile panel and fetches the camera, the coordinate system and the speed label. Play works in
 * two phases: the first call creates the walker and aligns the camera, and UpdateModule calls Play
 * again once alignment completes, which unpauses the simulation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SimulationModule : MonoBehaviour, IModule {
	public bool isPlaying;
	public Transform walker;
	/// <summary>
	/// An invisible anchor placed ahead of the walker on the track. The follow camera is positioned
	/// along the direction from the walker to this anchor.
	/// </summary>
	private Transform walker_camera;

	private ICoordinatesSystem coordSystem;
	private Text txt_speed;
	private CameraManager cam;

	public SliderScript sliderScript;
	
	private ProfilElevationScript mProfil;
	private float speedFactor = 1f;
    public float baseSpeed = 140f;
	private float animationFrac = 0f ;
	private bool followTrackCompleted = true;
	private bool paused = true;
	private bool firstPlay = true;
	/// <summary>
	/// Set by the first Play. UpdateModule calls Play again when the camera alignment completes.
	/// </summary>
	private bool waitForCam = false;
	
	// MAP
	private Vector3[] track;
	private float totalLength = 0;
	/// <summary>
	/// Entry i is the distance along the track from point 0 to point i+1, so the list has one entry
	/// per segment.
	/// </summary>
	private List <float> cumulativeLengths = new List <float>();
	
	private DataNode mCurrentData = null;

	private Vector3 savePos;
	private Quaternion saveRot;

    /// <summary>
    /// In world units per second. Setup sets baseSpeed to 80 times the coordinate scale, and the
    /// speed button multiplies it by 1, 2, 4, 8 or 16.
    /// </summary>
    private float speedInMeterPerSecond
    {
        get
        {
            return baseSpeed * speedFactor;
        }
    }

    private Vector3 lSavePosition;
    private float viewDistance;
    private float lookAtDistance;

	public void UnsetTrack(DataNode pNode) {
		// Acts only when the node is the one being simulated. For any other node nothing changes.
		if (mCurrentData == pNode) {
			Stop();
            mCurrentData.MapObject.SetMode(MapObject.eMODE.NORMAL);
			Deactivate();
		}
	}
	
	public void SetTrack (DataNode data) {
		// Only simulable Tracks are accepted; any other node is silently ignored and the current
		// simulation is left as it was. A simulable one first stops the current simulation.
		if (data.MapObject is Track && (data.MapObject as Track).Simulable) {
			Stop();
			mCurrentData = data;
			
			TrackModule lModule;
			if (BaseApplication.GetModule<TrackModule>(out lModule)) {
				lModule.HideAll();
				lModule.Show(data);
			}
			POIModule lModuleP;
			if (BaseApplication.GetModule<POIModule>(out lModuleP)) {
                lModuleP.HideAll();
            }
			
			firstPlay = true;
			paused = true;
			animationFrac = 0;
			track = (data.MapObject as Track).Points;
			
			cumulativeLengths.Clear();
			float lTotalLength = 0;
			for (int i = 1; i < track.Length; ++i) {
				lTotalLength += (track[i] - track[i-1]).magnitude;
				cumulativeLengths.Add(lTotalLength);
			}
			// Example: points 0, 3 and 7 units apart give cumulativeLengths [3, 10] and totalLength
			// 10.
			totalLength = cumulativeLengths[cumulativeLengths.Count - 1];
			
			mProfil.SetProfile (track);
			mProfil.Show();

            mCurrentData.MapObject.SetMode(MapObject.eMODE.SELECTED);
			Activate();
			
			// Resets playback to x1, which also refreshes the speed label, the camera distances
			// and the smoothing.
			SetSpeedFactor(1);

            UpdateLanguage();
		}
		
	}
	
	public void Activate () {
		gameObject.SetActive(true);
		// Leaves the simulation paused, so Play must be called before the walker moves.
		followTrackCompleted = true;
		paused = true;
	}
	
	public void Deactivate () {
		mProfil.Hide();
		gameObject.SetActive(false);
	}
	
	public bool IsAnimationCompleted () {
		return followTrackCompleted;
	}
	
	private int GetSeg (float t) {
		// Returns the first segment whose cumulative end reaches the distance t times the total.
		// With lengths [3, 10]: t of 0 gives 0, t of 0.5 (distance 5) gives 1, and t of 1
		// (distance 10) gives 1. Clamping t keeps the loop inside the list. An empty list returns
		// 0.
		if (cumulativeLengths != null && cumulativeLengths.Count > 0) {
			t = Mathf.Clamp (t, 0, 1);
			float totalLength = cumulativeLengths[cumulativeLengths.Count - 1];
			float distFromBegin = t * totalLength;
			int seg = 0;
			while (distFromBegin > cumulativeLengths[seg]) {
				++seg;
			}
			return seg;
		}
		return 0;
	}
	
	public float GetCoveredDistanceInKilometers () {
        return GetCoveredDistanceInMeters() * 0.001f;
	}

    public float GetCoveredDistanceInMeters()
    {
		// Track lengths are in world units, and dividing by the coordinate scale gives meters. For
		// example, a fraction of 0.5 of 10000 units at scale 2 gives 2500 m.
		return animationFrac * totalLength / coordSystem.Scale;
	}
	
	public float GetTargetAltitudeInMeters () {
		// The profile is looked up by segment index, so the altitude changes in steps at the track
		// points.
		return mProfil.GetAltitude(GetSeg(animationFrac));
	}
	
	public void SetProgression (float progression) {
		progression = Mathf.Min(Mathf.Max(progression, 0), 1);
		animationFrac = progression;
	}
	
	// ---- PLAY ----
	
	public void Play () {
		
		// Does nothing while the camera is still aligning.
		if (!cam.alignmentCompleted)
			return;
		
        mCurrentData.MapObject.SetMode(2);

		// First call: create the walker and place it by force at the start, then align the camera
		// and save its pose for Stop to restore. Then wait: UpdateModule calls Play again after
		// alignment completes, and that call takes the else branch and unpauses.
		if (firstPlay) {
			CreateWalker ();
			MoveWalker(true);
			SetSpeedFactor(speedFactor);
			cam.AlignWithTrackBegining(walker_camera);
			savePos = cam.GetPos();
			saveRot = cam.GetRot();
			firstPlay = false;
			waitForCam = true;

			StatisticModule statistic;
			if (BaseApplication.GetModule<StatisticModule>(out statistic))
				statistic.RegisterSimulation(mCurrentData.Url);
		}
		else {
			paused = false;
			sliderScript.showSlider();
			mProfil.simuButtons.simuPlaying();
            cam.SetCamMode(CamMode.FollowTarget, walker_camera);
		}
		isPlaying = true;
		
	}

	// ---- STOP ----
	
	public void Stop () {
		// There is nothing to stop before the first Play has created a walker.
		if (walker == null)
			return;
		isPlaying = false;
        mCurrentData.MapObject.SetMode(MapObject.eMODE.SELECTED);
        animationFrac = 0f;

		walker.position = track[0];
		walker_camera.position = track[0];
		paused = true;
		mProfil.simuButtons.simuStopped();
		mProfil.sliderScript.hideSlider();

		// Returns the camera to the pose saved by the first Play.
		cam.GoTo(savePos, saveRot, false, CamMode.Basic);

		CoroutineObject.GetInstance().StartCoroutine(cam.SetViewportRect(new Rect(0, 0, 1, 1)));
		// The next Play repeats the walker creation and the camera alignment.
		firstPlay = true;
		waitForCam = false;

		if (walker != null && walker.gameObject != null)
			Destroy(walker.gameObject);
	}

	// ---- PAUSE ----
	
	public void Pause() {
		paused = true;
		mProfil.simuButtons.simuPaused();
		cam.SetCamMode(CamMode.RotateAround, null);
	}

    // MODULE =============================

    private void Update () {
		UpdateModule();
	}

    public IEnumerator Setup(List<DataNode> pNode = null) {

		// Screen scale relative to a 1920-pixel-wide display, e.g. 0.5 at 960 px.
		float resolutionSize = Screen.width / 1920f;

		//---------------ProfilePath---------------/
		GameObject instance = Instantiate(Resources.Load<GameObject>("ProfilElevation"));
		instance.transform.SetParent(BaseApplication.GetInstance().MainCanvas.transform);
		// The panel is offset 500 px from the left of the canvas, made 260 tall, and scaled with
		// the screen width.
		instance.GetComponent<RectTransform>().offsetMin = new Vector2(500,0);
		instance.GetComponent<RectTransform>().offsetMax = Vector2.zero;
		instance.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,260);
		instance.GetComponent<RectTransform>().localScale = Vector3.one * resolutionSize;

		mProfil = instance.GetComponent<ProfilElevationScript>();
		cam = BaseApplication.GetInstance().CameraMgr;
		// Before Setup, which hides the profile (children lookups skip inactive objects).
		txt_speed = mProfil.SpeedButton.GetComponentInChildren<Text>();
		mProfil.Setup();
		sliderScript = mProfil.sliderScript;

		coordSystem = BaseApplication.GetInstance().CoordSystem;
		walker_camera = new GameObject("walker").transform;
		
		// Replaces the inspector value. At the coordinate scale this is 80 meters per second in
		// the distance readout.
		baseSpeed = 80f * coordSystem.Scale;
		animationFrac = 0f * coordSystem.Scale;

		//----Speed button------------
		mProfil.SpeedButton.onClick.AddListener(delegate() { SpeedButtonClick(); });

		yield return null;
	}
	
	private void CreateWalker () {
		
		string lPath = "Arrow3D";
		
		// A style entry named simulationObject can name another Resources prefab for the walker.
		// Otherwise Arrow3D is used.
		if (mCurrentData != null && mCurrentData.Behaviour.MainStyle != null && mCurrentData.Behaviour.MainStyle.InfoExist("simulationObject")) {
			lPath = mCurrentData.Behaviour.MainStyle.GetString ("simulationObject");
		}
		
		walker = Instantiate(Resources.Load<GameObject>(lPath)).transform;
		walker.localScale = Vector3.one * 1;
		walker.SetParent(transform);
		walker.SetAsFirstSibling();
	}
	
	// ---- SPEED ----
	
	public void SpeedButtonClick () {
		if (txt_speed == null)
			Debug.LogError("txtSpeed n'est pas initialisé!");
		// SetSpeedFactor wraps any value past 16 back to 1, so clicks cycle through x1, x2, x4,
		// x8, x16 and back to x1.
		SetSpeedFactor(speedFactor * 2f);
	}
	
	// MODULE =============================

	public bool SetMode (int pMode) {
		// Mode 0 activates and mode 1 deactivates. Any other value is ignored, and true is
		// returned in every case.
		switch(pMode) {
			case 0: Activate(); break;
			case 1: Deactivate(); break;
		}
		return true;
	}

    public void UpdateModule() {
		// There is nothing to animate until SetTrack has stored a track.
		if (mCurrentData == null || cumulativeLengths == null) {
			return;
		}
		
		// Completes the second phase of the start begun in Play.
		if (waitForCam && cam.alignmentCompleted) {
			waitForCam = false;
			Play();
		}
		
		// A value of 0 or more means the user is dragging the slider, and that value then sets the
		// progress directly. A value of -1 means no drag is in progress.
		float lNewValue = sliderScript.getTouchValue();
		if (lNewValue >= 0)
		{
			animationFrac = lNewValue;
            cam.SetCamMode(CamMode.FollowTarget, walker_camera);
        } else if (paused && !firstPlay && cam.alignmentCompleted) {
            cam.SetCamMode(CamMode.RotateAround, walker_camera);
        }

		// Normal playback advances the walker. While the user scrubs, the selection variant is
		// used instead, and it keeps the camera at the saved pose.
		if (lNewValue < 0) {
			MoveWalker();
        }
		else {
			MoveWalker_Selection();
        }

        sliderScript.setAltitude((int)GetTargetAltitudeInMeters());
        sliderScript.setDistance(GetCoveredDistanceInKilometers());

        // Writes the progress back so the slider follows playback when it is not being dragged.
        sliderScript.setValue(animationFrac);
        UpdateWalkerScale();
	}
	
	// ---- WALKER ----
	
	private void SetSpeedFactor(float speed)
	{
		speedFactor = speed;
		// Only factors above 16 wrap to 1.
		if (speedFactor > 16) speedFactor = 1;
		txt_speed.text = "x " + speedFactor;
		cam.SetFollowSpeed((int)speedFactor);

        float lScale = BaseApplication.GetInstance().CoordSystem.Scale;

        // Default look-ahead distance. The listed cases override it. Any factor not listed keeps
        // this default along with the previous viewDistance and smoothFactor.
        lookAtDistance = 10 * lScale;
        // Faster playback pulls the camera back and looks further ahead. At x16 the camera sits
        // 1400 scaled units behind the walker, compared with 300 at x1.
        switch ((int)speedFactor)
        {
                case 1:
                   viewDistance = 300 * lScale;
                   lookAtDistance = 15 * lScale;
                   cam.smoothFactor = 0.5f;
                    break;
                case 2:
                   viewDistance = 400 * lScale;
                    lookAtDistance = 20 * lScale;
                    cam.smoothFactor = 0.55f;
                    break;
                case 4:
                   viewDistance = 500 * lScale;
                    lookAtDistance = 30 * lScale;
                    cam.smoothFactor = 0.6f;
                   break;
                case 8:
                    viewDistance = 800 * lScale;
                    lookAtDistance = 60 * lScale;
                    cam.smoothFactor = 0.75f;
                    break;
                case 16:
                    viewDistance = 1400 * lScale;
                    lookAtDistance = 120 * lScale;
                    cam.smoothFactor = 1.1f;
                    break;
        }
    }
	
	private void SetWalkerSpeed () {
		if (walker.GetComponentInChildren<Animator>() != null)
			walker.GetComponentInChildren<Animator>().speed = (int)speedFactor;
	}

	private void MoveWalker (bool force = false) {
        if (walker == null)
            return;

		Vector3 forwardCam = Vector3.zero;
		
		// The walker advances only while playing, or once when forced by the first Play to place
		// it at the start.
		if (!paused || force) {

            // Smooth Walker 
			walker.position = GetPosOnTrack(animationFrac, out forwardCam);
			Quaternion lSave = walker.rotation;
			walker.LookAt(walker.position + forwardCam);
			// Turns 30% of the way toward the segment direction each frame, which smooths the
			// corners.
			walker.rotation = Quaternion.Lerp(lSave, walker.rotation, 0.3f);
			
			// SMOOTH CAM
			float fracCam = animationFrac + (speedInMeterPerSecond * 240f) * (1f / totalLength) * Time.smoothDeltaTime;
			walker_camera.position = GetPosOnTrack(fracCam, out forwardCam);

            if (lSavePosition == Vector3.zero)
            {
                lSavePosition = walker.position;
            }

            Vector3 lCamToWalker = walker_camera.position - walker.position;

            // The camera sits viewDistance behind the walker along the walker-to-anchor direction
            // and is raised by the tangent of a fixed angle times viewDistance. It looks at a
            // point lookAtDistance ahead of the walker.
            Vector3 lCamPos = walker.position - lCamToWalker.normalized * viewDistance;
            float y = (Mathf.Tan(0.55850536f)) * viewDistance;
            lCamPos.y += y;
            cam.follow_LookPosition = walker.position + lCamToWalker.normalized * lookAtDistance;
            cam.follow_Position = lCamPos;

            // Advances by speed over total length. For example, at 80 units/s on an 8000-unit
            // track, each 0.02 s frame adds 0.0002, so the whole track takes 100 s.
            animationFrac += speedInMeterPerSecond  * (1f / totalLength) * Time.smoothDeltaTime;



            lSavePosition = walker_camera.position;
        } else {
			walker.position = GetPosOnTrack(animationFrac, out forwardCam);
			walker_camera.position = walker.position;
			cam.follow_LookPosition = walker.position;
		}
		
		// Stops once progress passes 1 by more than two frames of travel. A forced call never
		// stops.
		if (animationFrac > 1 + (speedInMeterPerSecond * (1f / totalLength) * Time.smoothDeltaTime * 2f) && !force) {
			Stop();
		}
	}

	private Vector3 GetPosOnTrack (float perc, out Vector3 forward) {
		
		int seg = GetSeg (perc);
		// Turns the distance into a fraction within segment seg. With lengths [3, 10] and perc of
		// 0.5: seg is 1, the distance is 5, and (5 - 3) / 7 ≈ 0.29 of the way from point 1 to
		// point 2.
		float segDist = perc * totalLength;
		if (seg > 0) {
			segDist -= cumulativeLengths[seg - 1];
			segDist /= cumulativeLengths[seg] - cumulativeLengths[seg - 1];
		}
		else {
			segDist /= cumulativeLengths[0];
		}
		
		Vector3 a = track[seg];
		Vector3 b = track[seg + 1];
		// The segment direction. It is used to turn the walker and is ignored when placing the
		// anchor.
		forward = (b - a).normalized;
		
		return Vector3.Lerp (a, b, segDist);
	}
	
	private void MoveWalker_Selection () {
		
		Vector3 forwardCam = Vector3.zero;
		
		// Does not advance animationFrac, because the slider sets it each frame.
		if (!paused) {
			walker.position = GetPosOnTrack(animationFrac, out forwardCam);
			
			// Smooth Walker 
			Quaternion lSave = walker.rotation;
			walker.LookAt(walker.position + forwardCam);
			walker.rotation = Quaternion.Lerp(lSave, walker.rotation, 0.1f);
			
			// SMOOTH CAM
			float fracCam = animationFrac + (speedInMeterPerSecond * 240f) * (1f / totalLength) * Time.smoothDeltaTime;
			walker_camera.position = GetPosOnTrack(fracCam, out forwardCam);
			
			if (lSavePosition == Vector3.zero)
				lSavePosition = walker.position;
			
			Vector3 lCamToWalker = walker_camera.position - walker.position;
			
			Vector3 lCamPos = walker.position - lCamToWalker.normalized * viewDistance;
			float y = (Mathf.Tan(0.55850536f)) * viewDistance;
			lCamPos.y += y;
			cam.follow_LookPosition = walker.position + lCamToWalker.normalized * lookAtDistance;
			// The camera position stays at the pose saved by the first Play, and only the look
			// target follows the walker.
			cam.follow_Position = savePos;
			
			lSavePosition = walker_camera.position;
			
			// Replaces the speed-dependent smoothFactor until SetSpeedFactor is called again.
			cam.smoothFactor = 1f;
		}
		else {
			walker.position = GetPosOnTrack(animationFrac, out forwardCam);
			walker_camera.position = walker.position;
			cam.follow_LookPosition = walker.position;
		}
		
		if (animationFrac > 1 + (speedInMeterPerSecond * (1f / totalLength) * Time.smoothDeltaTime * 2f)) {
			Stop();
		}
		
	}
    
    private void UpdateWalkerScale() {
		if (walker != null)
			walker.localScale = Vector3.one * Mathf.Max (1, Vector3.Distance (walker.position, cam.transform.position) / 7.5f);
	}
	
	public void UpdateLanguage() {
		mProfil.UpdateLanguage();
    }
}
