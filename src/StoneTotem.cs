/*
 * Interactive totem: while the player is inside its trigger, an Activate label shows and Fire1
 * activates it. Activation plays a sound and swings the lever over one second. About a second
 * after activation, it switches on the laser, looping laser audio and emissive colours, saves a
 * PlayerPrefs key and asks PortalManager to recheck puzzle completion. Start restores the
 * activated state from that key and gives the lever and goal per-instance materials registered
 * with the other portal camera. BeenActivated marks the input; RealActivated marks the saved,
 * completed state.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class StoneTotem : MonoBehaviour
{
	public Transform Lever;
	public Transform Laser;
	public Transform LaserGoal;

	public GUISkin MySkin;

	bool PlayerIsInRange = false;
	public bool BeenActivated;
	public bool RealActivated;
	public string SaveString;

	/// <summary>
	/// Counts down from 2 after activation: the lever moves while it is above 1, and the effects
	/// start once it drops below 1.
	/// </summary>
	float MessageTimer = 0;

	// Activation sound
	AudioSource AudioSrc;
	public AudioClip ActivateSound;
	public AudioClip LaserSound;

	// Start is called before the first frame update
	void Start()
    {
		AudioSrc = GetComponent<AudioSource>();

		// An empty SaveString turns off persistence, so nothing is loaded or saved.
		if (SaveString.Length > 0 && PlayerPrefs.HasKey(SaveString))
		{
			BeenActivated = true;
			RealActivated = true;
		}

		PortalCam otherCam = PortalManager.Instance.OtherCam.GetComponent<PortalCam>();
		if (Laser != null) Laser.gameObject.SetActive(BeenActivated);
		if (Lever != null)
		{
			// -150 degrees is the pulled position and -90 the resting one.
			Lever.localRotation = Quaternion.Euler(BeenActivated ? -150 : -90, 0, 0);

			MeshRenderer mr = Lever.GetComponent<MeshRenderer>();
			// Copying the shared material lets this totem change emission without altering other
			// objects that share it.
			mr.material = new Material(mr.sharedMaterial);

			if (BeenActivated) mr.material.SetColor("_EmissionColor", Color.black);


			if (otherCam != null)
			{
				otherCam.RegisterDynMat(mr.material);
			}
		}
		if (LaserGoal != null)
		{
			MeshRenderer mr2 = LaserGoal.GetComponent<MeshRenderer>();
			mr2.material = new Material(mr2.sharedMaterial);

			if (otherCam != null)
			{
				otherCam.RegisterDynMat(mr2.material);
			}

			if (BeenActivated) mr2.material.SetColor("_EmissionColor", Color.white);

			if (BeenActivated)
			{
				AudioSrc.clip = LaserSound;
				AudioSrc.loop = true;
				AudioSrc.Play();

				AudioSource audioSrc = LaserGoal.GetComponent<AudioSource>();
				if (audioSrc != null) audioSrc.Play();
			}
		}
	}

    // Update is called once per frame
    void Update()
    {
		if (MessageTimer > 0)
		{
			MessageTimer -= Time.deltaTime;

			if (Lever != null)
			{
				// Worked example: timer 1.5 gives Clamp01(0.5) = 0.5 and an angle of -120; at 1 or
				// less the lever holds at -150.
				Lever.localRotation = Quaternion.Euler(Mathf.Lerp(-150, -90, Mathf.Clamp01(MessageTimer-1f)), 0, 0);
			}

			if (MessageTimer < 1 && BeenActivated)
			{
				// The clip check starts the laser audio once rather than on every frame of the
				// remaining second.
				if (AudioSrc.clip != LaserSound)
				{
					AudioSrc.clip = LaserSound;
					AudioSrc.loop = true;
					AudioSrc.Play();

					AudioSource audioSrc = LaserGoal != null ? LaserGoal.GetComponent<AudioSource>() : null;
					if (audioSrc != null) audioSrc.Play();
				}

				if (Laser != null) Laser.gameObject.SetActive(true);
				if (Lever != null)
				{
					MeshRenderer mr = Lever.GetComponent<MeshRenderer>();
					mr.material.SetColor("_EmissionColor", Color.black);
				}
				if (LaserGoal != null)
				{
					MeshRenderer mr = LaserGoal.GetComponent<MeshRenderer>();
					mr.material.SetColor("_EmissionColor", Color.white);
				}
	
				// Saves and notifies PortalManager only once, while the timer is still counting
				// down.
				if (!RealActivated)
				{
					RealActivated = true;
					if (SaveString.Length > 0) PlayerPrefs.SetInt(SaveString, 1);
					PortalManager.Instance.UpdateAllPuzzleComplete();
				}
			}
		}
		else
		{
			// Covers BeenActivated being set with no timer running, since the field is public; it
			// saves the state without the laser effects.
			if (BeenActivated && !RealActivated)
			{
				RealActivated = true;
				if (SaveString.Length > 0) PlayerPrefs.SetInt(SaveString, 1);
				PortalManager.Instance.UpdateAllPuzzleComplete();
			}
		}

		if (PlayerIsInRange && !BeenActivated)
		{
			if (CrossPlatformInputManager.GetButtonDown("Fire1"))
			{
				AudioSrc.clip = ActivateSound;
				AudioSrc.Play();

				BeenActivated = true;
				// Starts the two-second sequence that the top of Update runs on later frames.
				MessageTimer = 2;

				PortalManager.Instance.DrawEuclidMessagePuzzle(2, 3f);
			}
		}
    }

	private void OnTriggerEnter(Collider other)
	{
		// Only colliders carrying an FPSControler count as the player.
		FPSControler controler = other.GetComponent<FPSControler>();
		if (controler != null)
		{
			PlayerIsInRange = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		FPSControler controler = other.GetComponent<FPSControler>();
		if (controler != null)
		{
			PlayerIsInRange = false;
		}
	}

	private void OnGUI()
	{
		if (PlayerIsInRange)
		{
			GUI.skin = MySkin;

			GUIStyle guiStyle = GUI.skin.GetStyle("Label");
			guiStyle.fontSize = 30;
			guiStyle.alignment = TextAnchor.MiddleCenter;
			guiStyle.normal.textColor = Color.black;

			// A 400 by 100 box centred horizontally at three quarters of the screen height.
			Rect activateRect = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.75f - 50, 400, 100);
			if (!BeenActivated)
			{
				GUI.Box(activateRect, string.Empty);
				GUI.Label(activateRect, "Activate");
			}
		}
	}
}
