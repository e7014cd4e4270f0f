/*
 * Runs only in the editor while not playing, and only while NeedUpdate is set. It can first turn
 * the object to face GoalLocation, then stretches its local Z scale from a raycast against the
 * Default layer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PointingLaser : MonoBehaviour {
    public bool UseGoalLocation = false;
    public Vector3 GoalLocation = new Vector3();
    public bool NeedUpdate = true;
    public float Width = 20;

	// Use this for initialization
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {
        if (NeedUpdate && Application.isEditor && !Application.isPlaying)
        {
            Vector3 fwd;
            if (UseGoalLocation)
            {
                fwd = (GoalLocation - transform.position).normalized;
                transform.rotation = Quaternion.FromToRotation(Vector3.forward, fwd);
            }

            RaycastHit Hit;
            int LayerMask = (1 << 0);	/*Only hit 'Default' Layer*/
            float MaxDistance = 10000; bool DidHit = Physics.Raycast(transform.position, transform.forward, out Hit, MaxDistance, LayerMask, QueryTriggerInteraction.Ignore);
            if (DidHit)
            {
                // A hit 2 units away gives a Z scale of 100; with no hit the scale stays 10000,
                // and 0.1 is the floor.
                MaxDistance = Hit.distance * 50;
            }

            transform.localScale = new Vector3(Width, Width, Mathf.Max(0.1f, MaxDistance));
        }
	}
}
