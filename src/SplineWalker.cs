/*
 * Moves this object along the spline, taking duration seconds per pass. Depending on mode it stops
 * at the end, wraps around, or bounces back and forth. It can optionally face along the spline or
 * toward a point further ahead.
 */
using UnityEngine;

public class SplineWalker : MonoBehaviour {
	
	public BezierSpline spline;

	public float duration;

	public bool lookForward;

	public SplineWalkerMode mode;

    public bool lookAhead;
    public float lookAheadAmount;

	private float progress;
	private bool goingForward;

	private void Update () {
		if (goingForward) {
			// Dividing by duration makes one full pass from 0 to 1 take duration seconds.
			progress += Time.deltaTime / duration;
			if (progress > 1f) {
				if (mode == SplineWalkerMode.Once) {
					progress = 1f;
				}
				else if (mode == SplineWalkerMode.Loop) {
					progress -= 1f;
				}
				else {
					// Overshoot is mirrored: a progress of 1.05 becomes 0.95, and the walker turns
					// back.
					progress = 2f - progress;
					goingForward = false;
				}
			}
		}
		else {
			progress -= Time.deltaTime / duration;
			if (progress < 0f) {
				// The same mirroring applies at the start: −0.03 becomes 0.03, and the walker
				// moves forward again.
				progress = -progress;
				goingForward = true;
			}
		}


		Vector3 position = spline.GetPoint(progress);
		transform.localPosition = position;
		if (lookForward) {
			transform.LookAt(position + spline.GetDirection(progress));
		}

		// This runs after lookForward, so when both are set the look-ahead target decides the
		// final facing.
		if (lookAhead	)
        {
            Vector3 ahead = spline.GetPoint(progress + lookAheadAmount);
            transform.LookAt(ahead);
        }
    }
}
