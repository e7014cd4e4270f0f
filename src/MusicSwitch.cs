/*
 * Trigger that changes the music track through PortalManager when the player enters or leaves it,
 * with the tracks and the transition length set per switch.
 */
using UnityEngine;

public class MusicSwitch : MonoBehaviour {

	public int MusicIndexToLaunch;

	public enum SwitchType {
		OnEntering,
		InsideOutside,
		FrontBack
	}
	public SwitchType SwitchMethod;

	public int SecondMusic = 1;

	public float TransitionDuration = 3.0f;

	void OnTriggerEnter( Collider other ) {
		FPSControler PlayerControl = other.GetComponent<FPSControler>();
		if ( PlayerControl != null ) {
			// OnEntering and InsideOutside start the first track on entry; FrontBack waits for the
			// exit.
			if ( SwitchMethod != SwitchType.FrontBack ) {
				PortalManager.Instance.ChangeMusic( MusicIndexToLaunch, TransitionDuration );
			}
		}
	}

	void OnTriggerExit( Collider other ) {
		FPSControler PlayerControl = other.GetComponent<FPSControler>();
		if ( PlayerControl != null ) {
			// InsideOutside returns to SecondMusic when the player leaves the volume.
			if ( SwitchMethod == SwitchType.InsideOutside ) {
				PortalManager.Instance.ChangeMusic( SecondMusic, TransitionDuration );
			}
			if ( SwitchMethod == SwitchType.FrontBack ) {
				Vector3 TriggerToPLayerDir = PlayerControl.transform.position - this.transform.position;
				TriggerToPLayerDir.Normalize();
				// A positive dot means the player left through the side the trigger's forward axis
				// faces, which selects MusicIndexToLaunch; leaving through the back side selects
				// SecondMusic.
				float DotProduct = Vector3.Dot( TriggerToPLayerDir, this.transform.forward );
				if ( DotProduct > 0.0f ) {
					PortalManager.Instance.ChangeMusic( MusicIndexToLaunch, TransitionDuration );
				} else {
					PortalManager.Instance.ChangeMusic( SecondMusic, TransitionDuration );
				}
			}
		}
	}
}
