using UnityEngine;

/// <summary>
/// Holds small actions meant to be called from outside events: mesh swap, sound, end of game and
/// messages.
/// </summary>
public class MeshSwitcher : MonoBehaviour {

	public Transform Target; 
	public Mesh NewMesh;
    private AudioSource AudioSrc;
	// Use this for initialization
	void Start () {
        AudioSrc = GetComponent<AudioSource>();
		
	}
	
	// Update is called once per frame
	void Update () {

	}

	public void SwitchMesh () {

		if ( Target != null ) {
			MeshFilter TargetMeshFilter = Target.GetComponent<MeshFilter>();
			if ( TargetMeshFilter != null ) {
				TargetMeshFilter.sharedMesh = NewMesh;
			}
		}
	}


	public void FinishGame() {
		PortalManager.Instance.FinishGame = true;
	}

    public void PlaySound( AudioClip ClipToPlay )
    {
        // Needs an AudioSource on the same object; Start caches it.
        AudioSrc.PlayOneShot(ClipToPlay);
    }

	public void EuclidMessage( string Message )
	{
		// The two message methods differ only in the delay after display, 1 versus 5 seconds.
		PortalManager.Instance.DrawEuclidMessage( Message, 0.0f, 1.0f, false );
	}

	public void EuclidMessageLong( string Message )
	{
		PortalManager.Instance.DrawEuclidMessage( Message, 0.0f, 5.0f, false );
	}

}
