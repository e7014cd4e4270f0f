using UnityEngine;

/// <summary>
/// A dynamic object that falls along its own gravity and shows a duplicate at the far side of the
/// portal it is near, so PortalManager can carry it over.
/// </summary>
public class DuplicateObj : MonoBehaviour {

	public Vector3 GravityVector = Vector3.down;

	private Transform Duplicated;
	private PortalLocation NearestPortal;
	private Rigidbody Body;
	private bool IsPicked;

	private Vector3 StartPosition;
	private Quaternion StartRotation;
	private Vector3 StartGravity;

	// Use this for initialization
	void Start () {
		PortalManager.Instance.RegisterDynamic(this);

		StartPosition = transform.position;
		StartRotation = transform.rotation;
		StartGravity = GravityVector;

		Body = GetComponent<Rigidbody>();
		Body.useGravity = false;

		// The duplicate only holds the visible part: no scripts, colliders or rigidbody.
		GameObject Copy = new GameObject(name + "Duplicate");
		Copy.AddComponent<MeshFilter>().sharedMesh = GetComponent<MeshFilter>().sharedMesh;
		Copy.AddComponent<MeshRenderer>().sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
		Copy.transform.localScale = transform.lossyScale;
		Copy.SetActive(false);
		Duplicated = Copy.transform;
	}

	public Transform GetDuplicated () {
		return Duplicated;
	}

	/// <summary>
	/// Called by PortalManager after each fixed step: falls along GravityVector and keeps one
	/// duplicate link with the nearest portal within the 2 units CheckTeleport uses.
	/// </summary>
	public void UpdateGravity () {
		if (IsPicked)
			return;

		Body.velocity += GravityVector * Physics.gravity.magnitude * Time.fixedDeltaTime;

		PortalLocation Nearest = null;
		float NearestSqrDistance = 2.0f * 2.0f;
		foreach (PortalLocation Portal in PortalManager.Instance.Portals)
		{
			float SqrDistance = Vector3.SqrMagnitude(Portal.GetLocation().position - transform.position);
			if (SqrDistance < NearestSqrDistance)
			{
				Nearest = Portal;
				NearestSqrDistance = SqrDistance;
			}
		}

		if (Nearest != NearestPortal)
		{
			RemoveLink();
			if (Nearest != null)
				PortalManager.Instance.RegisterDuplicate(new PortalDuplicate(transform, Duplicated, Nearest));
			NearestPortal = Nearest;
		}
		Duplicated.gameObject.SetActive(NearestPortal != null);
	}

	void RemoveLink () {
		if (NearestPortal != null)
			PortalManager.Instance.RemoveDuplicate(transform, NearestPortal);
		NearestPortal = null;
	}

	/// <summary>
	/// While held, PortalManager places the duplicate at the portal nearest the player.
	/// </summary>
	public void Pick () {
		IsPicked = true;
		RemoveLink();
	}

	public void Drop () {
		IsPicked = false;
	}

	/// <summary>
	/// Back to the location's pose, or to the start pose when none is given.
	/// </summary>
	public void Reset (Transform Location = null) {
		transform.position = Location != null ? Location.position : StartPosition;
		transform.rotation = Location != null ? Location.rotation : StartRotation;
		Body.velocity = Vector3.zero;
		GravityVector = StartGravity;
	}
}
