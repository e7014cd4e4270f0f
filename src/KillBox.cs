/*
 * Trigger volume that either resets the player or raises a shared warning, depending on which way
 * the player's gravity points relative to the box, and that returns stray cubes to their reset
 * state. The same side test decides the trigger response and, when the object has a MeshRenderer,
 * whether the box is drawn. Warnings added on entry are removed on exit through a per-box tally
 * kept alongside PortalManager's shared counter.
 */
using UnityEngine;

public class KillBox : MonoBehaviour {

	/// <summary>
	/// Shared by every box and built once, only for drawing gizmos of boxes that have no renderer.
	/// </summary>
	private static Mesh CubeMesh = null;

	public bool KillIfPlayerUp = true;
	public bool KillIfNotPlayerUp = false;
	public bool DontkillButWarn = false;
	public bool RemoveCube = true;

	private string CheatMessage = "You got lost too far";

	private int HasAddedMessageCount = 0;

	private bool ShouldBeVisible = true;

	MeshRenderer MR;

	// Use this for initialization
	void Awake () {
		MR = this.gameObject.GetComponent<MeshRenderer>();
	}

	bool CheckCondition () {
		// check player side
		Vector3 PlayerUp = -PortalManager.Instance.Controler.GetGravity();
		float UpDot = Vector3.Dot(PlayerUp, this.transform.up);
		// The player counts as up when the negated gravity lies within about 25.8 degrees of the
		// box's up axis, since the dot must exceed 0.9 and acos 0.9 is about 25.8 degrees.
		bool PlayerIsUp = UpDot > 0.9f;
		bool ShouldKillPlayer = false;
		if ( PlayerIsUp && KillIfPlayerUp ) {
			ShouldKillPlayer = true;
		}
		if ( PlayerIsUp == false && KillIfNotPlayerUp ) {
			ShouldKillPlayer = true;
		}
		return ShouldKillPlayer;
	}

	void CheckPlayer ( bool IsEnteringBox ) {
		if ( DontkillButWarn == false && IsEnteringBox == false ) {
			return;
		}
		bool ShouldKillPlayer = CheckCondition();

		// kill player
		if ( ShouldKillPlayer == true ) {
			// In warn mode nothing is reset. The shared counter is raised, and this box's own
			// tally records the increase so OnTriggerExit can undo exactly what was added.
			if ( DontkillButWarn ) {
				if ( IsEnteringBox ) {
					PortalManager.Instance.WarningMessageCounter++;
					HasAddedMessageCount ++;
				}
			} else {
				PortalManager.Instance.Reset( CheatMessage );
				PortalManager.Instance.PlayResetSound( false, false );
			}
		}
	}

	void OnTriggerEnter( Collider other ) {
		FPSControler PlayerControl = other.GetComponent<FPSControler>();
		if ( PlayerControl != null ) {
			CheckPlayer( true );
		}
		
		if ( RemoveCube ) {
			DuplicateObj CubeDup = other.GetComponent<DuplicateObj>();
			if ( CubeDup ) {
				// A held cube is dropped first, so it leaves the hand before being reset.
				if ( PortalManager.Instance.Controler.CubeInHand == CubeDup.transform ) {
					PortalManager.Instance.Controler.DropCube();
				}
				CubeDup.Reset( null );
				if ( PortalManager.Instance.CurrentSpawn != null ) {
					PortalManager.Instance.CurrentSpawn.VerifyResetCube( CubeDup );
				}
				PortalManager.Instance.PlayResetSound ( false, true );
			}
		}
	}

	void OnTriggerExit( Collider other ) {
		FPSControler PlayerControl = other.GetComponent<FPSControler>();
		if ( PlayerControl != null ) {
			// Only warnings this box added are removed, so leaving one box does not cancel
			// warnings raised by others.
			if ( HasAddedMessageCount > 0 ) {
				PortalManager.Instance.WarningMessageCounter--;
				HasAddedMessageCount--;
			}
		}
	}

	void OnDrawGizmosSelected() {
		MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();
		if ( MR ) {
			// regular draw
		} else {
			if ( CubeMesh == null ) {
				var TempCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
				CubeMesh = TempCube.GetComponent<MeshFilter>().sharedMesh;
				DestroyImmediate(TempCube);
			}

			// Maps each up component from -1..1 to 0..1 as a colour; an up of (0,1,0) gives
			// (0.5,1,0.5).
			Vector3 UpVector = 0.5f * this.transform.up + new Vector3(0.5f,0.5f,0.5f);
			Gizmos.color = new Color(UpVector.x, UpVector.y, UpVector.z);
			Gizmos.DrawMesh( CubeMesh, this.transform.position, this.transform.rotation, this.transform.localScale );
		}
	}

	// Update is called once per frame
	void Update () {
		if ( MR != null ) {
			CheckNeedVisible();
		}
	}

	void CheckNeedVisible () {
		bool NeedVisible = CheckCondition();

		// The renderer is toggled only when the condition changes. Because ShouldBeVisible starts
		// true, the first frame with a false condition hides it.
		if ( NeedVisible && ShouldBeVisible == false ) {
			MR.enabled = true;
		}

		if ( NeedVisible == false && ShouldBeVisible ) {
			MR.enabled = false;
		}
		ShouldBeVisible = NeedVisible;
	}

}
