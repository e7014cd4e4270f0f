using UnityEngine;

/// <summary>
/// Trigger that ends the game once the player stands in it, passing its two flags to PortalManager.
/// </summary>
public class FinalLaunch : MonoBehaviour {
	
	bool PlayerIsInRange;
	bool BeenActivated;

	public bool GoToEaster;
	public bool GoToEnding;
	void Start () {
	
	}

	void Update () {

		if(PlayerIsInRange)
		{
			// Fires once per instance; leaving and re-entering does nothing more.
			if(!BeenActivated)
			{
				PortalManager Manager = PortalManager.Instance;

				Manager.FinishGoToEaster = GoToEaster;
				Manager.FinishGoToEnding = GoToEnding;
				Manager.FinishGame = true;
				BeenActivated = true;
			}
		}
	}

	void OnTriggerEnter(Collider other) {
	    // other is the other Collider involved in this collision.
		
		
		FPSControler Player = other.GetComponent<FPSControler>();
		if(Player != null)
		{
			PlayerIsInRange = true;
		}
	}
	
	
	void OnTriggerExit(Collider other) {
	    // other is the other Collider involved in this collision.
		
		
		FPSControler Player = other.GetComponent<FPSControler>();
		if(Player != null)
		{
			PlayerIsInRange = false;
		}
	}
}
