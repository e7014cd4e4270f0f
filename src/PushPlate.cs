/*
 * Works as a pressure plate. It counts players and DuplicateObj objects inside its trigger, opens
 * its target doors and activates its spline links when the first one enters, and reverses both
 * when the last one leaves. Update eases the child MovingPlate down while anything is on it and
 * back up otherwise. Doors with Inverted set work the other way round, closing while the plate is
 * pressed.
 */
using UnityEngine;
using System.Collections.Generic;

public class PushPlate : MonoBehaviour
{
    public List<ClosingDoor> Targets = new List<ClosingDoor>();
    public List<SplineMesh> Links = new List<SplineMesh>();

    private Transform Plate;
    /// <summary>
    /// Number of qualifying colliders now inside. Only the change from 0 to 1 and from 1 to 0 plays
    /// a sound and switches doors, so further objects stepping on do nothing more.
    /// </summary>
    private int ItemQuantity = 0;

    // transition
    private float PlateAnim;

    public bool ActiveWhenEmpty;

    private AudioSource AudioSrc;
    public AudioClip OnSound;
    public AudioClip OffSound;

    // Use this for initialization
    void Start()
    {
        // A child named MovingPlate must exist, since Update moves it every frame.
        Plate = transform.FindChild("MovingPlate");

        AudioSrc = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // Speed of the press animation per second: PlateAnim goes from 0 to 1, or back, in a third
        // of a second.
        float PlateTimer = 3.0f;

        if (ItemQuantity > 0)
        {
            //Plate move down
            PlateAnim = Mathf.Clamp01(PlateAnim += Time.deltaTime * PlateTimer);
        }
        else
        {
            //Plate move Up
            PlateAnim = Mathf.Clamp01(PlateAnim -= Time.deltaTime * PlateTimer);
        }

        Vector3 LocalPosition = Plate.localPosition;
        // When fully pressed, the plate sits 0.003 units back along its local z axis.
        LocalPosition.z = -PlateAnim * 0.003f;
        Plate.localPosition = LocalPosition;
    }

    void OnTriggerEnter(Collider Other)
    {
        FPSControler player = Other.gameObject.GetComponent<FPSControler>();
        DuplicateObj duplicateObj = Other.gameObject.GetComponent<DuplicateObj>();

        if (player != null || duplicateObj != null)
        {
            if (ItemQuantity == 0)
            {
                //play sound
                AudioSrc.clip = OnSound;
                AudioSrc.Play();

                foreach (ClosingDoor Target in Targets)
                {
                    if (Target != null)
                    {
                        Target.Open = !Target.Inverted;
                    }
                }

                foreach (SplineMesh Link in Links)
                {
                    if (Link != null)
                    {
                        Link.SetActivation(true, false);
                    }
                }
            }

            //Add 1 to inside item quantity
            ItemQuantity++;
        }
    }

    void OnTriggerExit(Collider Other)
    {
        FPSControler player = Other.gameObject.GetComponent<FPSControler>();
        DuplicateObj duplicateObj = Other.gameObject.GetComponent<DuplicateObj>();

        if (player != null || duplicateObj != null)
        {
            // The counter is lowered before the test, so the doors switch only when the last
            // occupant leaves.
            ItemQuantity--;
            if (ItemQuantity == 0)
            {
                //play sound
                AudioSrc.clip = OffSound;
                AudioSrc.Play();

                foreach (ClosingDoor Target in Targets)
                {
                    if (Target != null)
                    {
                        Target.Open = Target.Inverted;
                    }
                }

                foreach (SplineMesh Link in Links)
                {
                    if (Link != null)
                    {
                        Link.SetActivation(false, false);
                    }
                }
            }
        }
    }
}
