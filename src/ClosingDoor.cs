using UnityEngine;

/// <summary>
/// Slides at a steady pace between its closed pose, where the scene puts it, and its open pose,
/// OpenOffset away; its collider goes with it.
/// </summary>
public class ClosingDoor : MonoBehaviour {

	public bool Open;
	public bool Inverted;
	public Vector3 OpenOffset = new Vector3(0, 3, 0);
	public float Speed = 2.0f;

	private Vector3 ClosedPosition;

	// Use this for initialization
	void Start () {
		ClosedPosition = transform.localPosition;
		// Inverted doors stand open while no plate presses them.
		if (Inverted)
			Open = true;
	}

	// Update is called once per frame
	void Update () {
		Vector3 Goal = Open ? ClosedPosition + OpenOffset : ClosedPosition;
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, Goal, Speed * Time.deltaTime);
	}
}
