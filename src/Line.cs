/*
 * Holds two public endpoints, p0 and p1, and has no behaviour of its own.
 */
using UnityEngine;

public class Line : MonoBehaviour {

	public Vector3 p0, p1;
}
