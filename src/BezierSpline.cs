using UnityEngine;

public class BezierSpline : MonoBehaviour {

	/// <summary>
	/// Local control points: three per curve, plus one; curve i runs from point 3i to point 3i+3.
	/// </summary>
	public Vector3[] points;

	/// <summary>
	/// Set when the last point meets the first.
	/// </summary>
	public bool Loop;

	public int CurveCount {
		get { return (points.Length - 1) / 3; }
	}

	public Vector3 GetWorldControlPoint (int index) {
		return transform.TransformPoint(points[index]);
	}

	public Vector3 GetPoint (float t) {
		int i = CurveStart(ref t);
		return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
	}

	public Vector3 GetDirection (float t) {
		int i = CurveStart(ref t);
		// As in BezierCurve, the derivative gets rotation and scale but not translation.
		return (transform.TransformPoint(
			Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)
		) - transform.position).normalized;
	}

	/// <summary>
	/// Spreads t from 0 to 1 evenly over the curves: returns the first point of its curve and
	/// leaves t along that curve.
	/// </summary>
	int CurveStart (ref float t) {
		if (t >= 1f) {
			t = 1f;
			return points.Length - 4;
		}
		t = Mathf.Clamp01(t) * CurveCount;
		int i = (int)t;
		t -= i;
		return i * 3;
	}
}
