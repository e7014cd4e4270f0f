/*
 * Registers itself as one artefact with the PortalManager singleton on start. Once the player
 * stands inside its trigger and presses Fire1, it counts itself done, plays its sound and child
 * fireworks, and briefly shows the remaining/total count. The trigger callbacks set the in-range
 * flag that Update and OnGUI both read, and BeenActivated limits the press to one.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

public class PushButton : MonoBehaviour
{
    public Font TextFont;

    private bool PlayerIsInRange;
    private bool BeenActivated;
    private float MessageTimer = 0;

    // Use this for initialization
    void Start()
    {
        PortalManager manager = PortalManager.Instance;

        // Each button raises both counters in Start, while pressing lowers only the remaining one.
        manager.TotalArtefact++;
        manager.RemainingArtefact++;

        ParticleSystem fireworks = transform.GetComponentInChildren<ParticleSystem>();
        fireworks.Stop();
    }

    // Update is called once per frame
    void Update()
    {
        //Timers
        if (MessageTimer > 0.0f){
            MessageTimer -= Time.deltaTime;
        }

        if (PlayerIsInRange && !BeenActivated && CrossPlatformInputManager.GetButtonDown("Fire1"))
        {
            AudioSource audioSr = gameObject.GetComponent<AudioSource>();
            audioSr.Play();

            PortalManager manager = PortalManager.Instance;

            manager.RemainingArtefact--;
            // The count is lowered before UpdateAllPuzzleComplete, so that check already sees this
            // button as done.
            manager.UpdateAllPuzzleComplete();

            BeenActivated = true;

            // Keeps the count label up for two seconds: Update counts this down, and OnGUI stops
            // drawing the label at zero.
            MessageTimer = 2.0f;

            ParticleSystem fireworks = transform.GetComponentInChildren<ParticleSystem>();
            fireworks.Play();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        FPSControler player = other.GetComponent<FPSControler>();
        if (player != null)
        {
            PlayerIsInRange = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        FPSControler player = other.GetComponent<FPSControler>();
        if (player != null)
        {
            PlayerIsInRange = false;
        }
    }

    private void OnGUI()
    {
        if (PlayerIsInRange)
        {
            GUI.skin.font = TextFont;
            GUIStyle guiTextstyle = GUI.skin.GetStyle("Label");

            guiTextstyle.fontSize = 50;
            guiTextstyle.alignment = TextAnchor.MiddleCenter;
            guiTextstyle.normal.textColor = Color.black;

            // A 400x100 box, centred horizontally and three quarters down the screen; at 1920x1080
            // its top-left corner is (760, 760).
            Rect rect = new Rect(Screen.width * 0.5f - 200, Screen.height * 0.75f - 50, 400, 100);
            if (BeenActivated)
            {
                if (MessageTimer > 0.0f)
                {
                    PortalManager manager = PortalManager.Instance;
                    GUI.Label(rect, "" + manager.RemainingArtefact + "/" + manager.TotalArtefact);
                }
            }
            else
            {
                GUI.Label(rect, "Activate");
            }
        }
    }
}
