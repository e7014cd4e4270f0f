/*
 * Builds a chain from this transform and its first-child descendants, which are moved under the
 * grandparent. Each frame, every link is turned toward the next one and nudged to keep the spacing
 * recorded at start. Optional targets pin the last link and pull the middle one. Start must run
 * before Update, because Update reads the lists that Start fills.
 */
using System.Collections.Generic;
using UnityEngine;

public class TentaculeChain : MonoBehaviour
{
	// Only on child and up
	public int ChainMaxLinks = 5;

	public Transform LastLinkTarget;
	public Transform MidLinkTarget;

	List<Transform> Chain;
	List<float> ChainLengths;

    // Start is called before the first frame update
    void Start()
    {
		Chain = new List<Transform>();
		ChainLengths = new List<float>();

		// Needs both a parent and a grandparent; detached links keep their world position under
		// the grandparent.
		Transform parent = transform.parent.parent;

		// Add all children up to the chain
		Transform current = transform;
		Chain.Add(current);
		// ChainMaxLinks caps the total including this transform, so 5 gives at most four detached
		// children.
		while (current.childCount > 0 && Chain.Count < ChainMaxLinks)
		{
			Transform child = current.GetChild(0);
			child.SetParent(parent, true);
			float lenght = (current.position - child.position).magnitude;
			Chain.Add(child);
			ChainLengths.Add(lenght);

			current = child;
		}
		// The padding entry keeps ChainLengths the same length as Chain.
		ChainLengths.Add(0); // The last one don't lenght
	}

    // Update is called once per frame
    void Update()
    {
		float modulator = Time.deltaTime * 2;

		float midModulator = Time.deltaTime * 2;

		int midIndex = Chain.Count / 2;
		// Rotate to the last one, keep lentght with previous
		for (int i = 0; i < Chain.Count; i++)
		{
			Transform cur = Chain[i];
			if (i+1 < Chain.Count)
			{
				Transform next = Chain[i+1];

				float targetLentgh = ChainLengths[i];

				Vector3 wholelinkVector = next.position - cur.position;
				float currentLentgh = wholelinkVector.magnitude;
				Vector3 dir = wholelinkVector.normalized;

				Vector3 from = cur.rotation * Vector3.back;
				// The previous back axis serves as the up hint to limit twist, and the extra
				// 90-degree X turn points the link's local up axis at the next link.
				cur.rotation = Quaternion.LookRotation(dir, from) * Quaternion.Euler(90, 0, 0);


				Vector3 modulated = wholelinkVector * modulator;
				// Outside a 10% band the link is moved by deltaTime*2 of the gap vector at both
				// ends; links 0 and 1 and the last link are never moved here.
				if (currentLentgh > targetLentgh*1.1f)
				{
					if (i>1) cur.position += modulated;
					if (i+2<Chain.Count) next.position -= modulated;
				}
				else if (currentLentgh < targetLentgh*0.9f)
				{
					if (i>1) cur.position -= modulated;
					if (i+2<Chain.Count) next.position += modulated;
				}

				if (LastLinkTarget != null && i+2 == Chain.Count)
				{
					// The last link snaps exactly to LastLinkTarget every frame.
					next.position = LastLinkTarget.position;
					next.rotation = LastLinkTarget.rotation;
				}

				if (MidLinkTarget != null && i == midIndex)
				{
					// A factor of deltaTime*2, about 0.033 at 60 fps, moves the middle link part
					// way toward its target each frame.
					cur.position = Vector3.Lerp(cur.position, MidLinkTarget.position, midModulator);
					cur.rotation = Quaternion.Lerp(cur.rotation, MidLinkTarget.rotation, midModulator);
				}
			}
		}
    }
}
