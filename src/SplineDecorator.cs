/*
 * Spawns copies of the item transforms, frequency rounds of the whole array in order. It places
 * them at even parameter steps along the spline, can turn each one along the spline's direction,
 * and parents them under this object.
 */
using UnityEngine;

public class SplineDecorator : MonoBehaviour {
	
	public BezierSpline spline;

	public int frequency;

	public bool lookForward;

	public Transform[] items;

	private void Awake () {
		if (frequency <= 0 || items == null || items.Length == 0) {
			return;
		}
		float stepSize = frequency * items.Length;
		// With 2 items and frequency 3 on an open spline, the step is 1/5, so items sit at t = 0,
		// 0.2, …, 1. A loop uses 1/6 instead, so the last item does not land on the first.
		if (spline.Loop || stepSize == 1) {
			stepSize = 1f / stepSize;
		}
		else {
			stepSize = 1f / (stepSize - 1);
		}
		int placedSegment = 0;
		for (int p = 0; p < frequency; p++) {
			for (int i = 0; i < items.Length; i++) {
				Transform item = Instantiate(items[i]);
				Vector3 position = spline.GetPoint(placedSegment * stepSize);
				item.transform.localPosition = position;
				if (lookForward) {
					item.transform.LookAt(position + spline.GetDirection(placedSegment * stepSize));
				}
				item.transform.parent = transform;
                placedSegment++;
            }
		}
	}
}
