using UnityEngine;
using System.Collections.Generic;

public class Selector : MonoBehaviour
{
	private List<float> cumulativeLengths = new List<float>();
	private Vector3[] track;
	private bool move = true;
	private float animationFrac;
	private float totalLength;
	private TrailRenderer lTrail;
	private Transform cam;
	private float deltaHeight;


	void Update()
	{
		Move ();
		if (lTrail != null)
			lTrail.widthMultiplier = Mathf.Max(0.2f, Vector3.Distance(transform.position, cam.position) * 0.025f);
	}

	/// <summary>
	/// Starts a selector moving along the track from pStartPercent, taking about eight seconds for the whole track.
	/// Initial position is the first point of the track.
	/// </summary>
	/// <param name="pTrack">Track on which the selector will move.</param>
	/// <param name="pStartPercent">Begin the animation at pStartPercent (fraction of the track)</param>
	public void SetTrack(Track pTrack, float pStartPercent = 0.0f)
	{
		cam = BaseApplication.GetInstance().CameraMgr.transform;
		animationFrac = pStartPercent;
		track = pTrack.Points;
		cumulativeLengths.Clear ();

		try
		{
			// A missing style value leaves deltaHeight unchanged. A read error sets it to 0.
			if (pTrack.Data.Behaviour.WorldStyle.InfoExist("track_deltaHeight"))
			{
				deltaHeight = pTrack.Data.Behaviour.WorldStyle.GetFloat("track_deltaHeight", true);
				deltaHeight *= BaseApplication.GetInstance().CoordSystem.Scale;
			}
		}
		catch
		{
			deltaHeight = 0.0f;
		}

		transform.position = track [0];

		// This calculation is in the class just itself to avoid calculation duplication.
		float currLength = 0.0f; // Dummy one, for length calc

		// cumulativeLengths[i] is the cumulative length up to point i+1. The track needs at least 2
		// points, otherwise totalLength indexes an empty list.
		for (int i = 1; i < track.Length; i++)
		{
			currLength += (track [i] - track [i-1]).magnitude;
			cumulativeLengths.Add (currLength);
		}

		totalLength = cumulativeLengths [cumulativeLengths.Count-1];

		lTrail = GetComponentInChildren<TrailRenderer>();
		AnimationCurve lCurve = new AnimationCurve ();
		lCurve.AddKey (0.0f, 1.0f);
		lCurve.AddKey (1.0f, 0.0f);
		lTrail.widthCurve = lCurve;
		lTrail.time = 0.5f;
		
		Color lColor = pTrack.gameObject.GetComponent<Renderer> ().material.color;
		lColor += new Color (0.3f, 0.3f, 0.3f);
		lColor.a = 0.5f;
		lTrail.material.color = lColor;
	}

	/// <summary>
	/// Moves the selector along the track.
	/// Sets the Time.deltatime in the lerp equation
	/// </summary>
	private void Move()
	{
		if (move)
		{
			Vector3 forward;
			transform.position = GetPosOnTrack (animationFrac, out forward);
			transform.LookAt (transform.position+forward.normalized);
			lTrail.enabled = true;
		}
		// Overshooting by one frame step lets the final position reach the track end before the
		// reset.
		if (animationFrac > 1.0f+Time.smoothDeltaTime)
		{
			animationFrac = 0.0f;
			endReachTime = Time.time;
			move = false;
		}
		
		if (move)
			animationFrac += Time.smoothDeltaTime / 8.0f;

		// Waits for twice the trail lifetime so the trail fades before the marker jumps back to
		// the start.
		if (!move && (Time.time - endReachTime) > (lTrail.time*2.0f))
		{
			lTrail.enabled = false;
			Vector3 dummyForward;
			transform.position = GetPosOnTrack(0.0f, out dummyForward);
			lTrail.Clear();
			move = true;
		}
	}

	private float endReachTime;

	/// <summary>
	/// Gets the position on track.
	/// </summary>
	/// <returns>The position on track.</returns>
	/// <param name="perc">Perc.</param>
	/// <param name="forward">Forward.</param>
	private Vector3 GetPosOnTrack(float perc, out Vector3 forward)
	{
		int segment = GetSeg (perc);
		float tDist = perc*totalLength;
		if (segment > 0)
		{
			tDist -= cumulativeLengths[segment-1];
			// Converts the distance into a 0..1 fraction within the segment. A zero-length segment
			// would divide by zero.
			tDist /= (cumulativeLengths[segment] - cumulativeLengths[segment-1]);
		}
		else
		{
			tDist /= cumulativeLengths[0];
		}
		Vector3 p1 = track[segment];
		// GetSeg never returns more than Count-1, so segment+1 stays within the points.
		Vector3 p2 = track[segment+1];
		forward = (p2 - p1).normalized;
		return Vector3.Lerp (p1, p2, tDist) + (Vector3.up * deltaHeight);
	}
	
	/// <summary>
	/// Gets the segment.
	/// </summary>
	/// <returns>The segment.</returns>
	/// <param name="t">T.</param>
	private int GetSeg(float t)
	{
		if (cumulativeLengths != null && cumulativeLengths.Count > 0)
		{
			t = Mathf.Clamp (t, 0.0f, 1.0f);
			float segDist = cumulativeLengths [cumulativeLengths.Count - 1];
			float tDist = t * segDist;
			int curSeg = 0;

			// Finds the first cumulative length at or above tDist. Clamping t stops the loop from
			// running past the end.
			while (tDist > cumulativeLengths[curSeg])
			{
				curSeg++;
			}
			return curSeg;
		}
		else
			return 0;
	}
}
