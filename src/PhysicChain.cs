/*
 * Turns a bone hierarchy into a physics chain at startup. The object holding this component
 * becomes a kinematic anchor, and each first-child bone below it, up to ChainMaxLinks, gets a
 * capsule collider, a Rigidbody and spring-limited ConfigurableJoints to its neighbours. Each
 * processed bone is moved under this object's grandparent, so the rigidbodies end up as siblings
 * instead of nested. The walk then continues from the moved bone's own first child.
 */
using UnityEngine;
using System.Collections.Generic;

public class PhysicChain : MonoBehaviour {
    public bool LastLinkKinematic = false;
    /// <summary>
    /// Holds the link bodies in order down the chain. The anchor body on this object is not in it,
    /// so its Count also serves as the loop's link counter.
    /// </summary>
    private List<Rigidbody> Chain;
    public int ChainMaxLinks = 5;
    public float CapsuleHeight = 0.001f;
    public float CapsuleRadius = 0.0002f;

	// Use this for initialization
	void Start () {
        Chain = new List<Rigidbody>();

        Transform ParentOfChain = transform.parent.parent;

        Rigidbody First = gameObject.AddComponent<Rigidbody>();
        First.isKinematic = true;
        // CurrentBox is the previous link; each pass joins the next bone to it and then advances.
        Rigidbody CurrentBox = First;
        while (CurrentBox.transform.childCount > 0 && Chain.Count < ChainMaxLinks)
        {
            Transform NewBone = CurrentBox.transform.GetChild(0);

            CapsuleCollider ChainCapsule = NewBone.gameObject.AddComponent<CapsuleCollider>();
            ChainCapsule.height = CapsuleHeight;
            ChainCapsule.radius = CapsuleRadius;
            Rigidbody NewBox = NewBone.gameObject.AddComponent<Rigidbody>();

            // Both joint anchors sit at the world midpoint between the two bodies, converted into
            // each body's local space, so the pair meet halfway.
            Vector3 mid = (CurrentBox.position + NewBone.position) * 0.5f;

            // When LastLinkKinematic is set, the final link (the last bone, or the ChainMaxLinks-th)
            // gets no joint and is pinned kinematic instead, holding the chain's end in place.
            if ((Chain.Count < ChainMaxLinks - 1 && NewBone.childCount > 0) || !LastLinkKinematic)
            {
                ConfigurableJoint NewJoint = NewBone.gameObject.AddComponent<ConfigurableJoint>();
                NewJoint.autoConfigureConnectedAnchor = false;
                NewJoint.connectedBody = CurrentBox;
                NewJoint.anchor = NewBone.InverseTransformPoint(mid);
                NewJoint.connectedAnchor = CurrentBox.transform.InverseTransformPoint(mid);
                NewJoint.xMotion = ConfigurableJointMotion.Limited;
                NewJoint.yMotion = ConfigurableJointMotion.Limited;
                NewJoint.zMotion = ConfigurableJointMotion.Limited;
                SoftJointLimitSpring X = NewJoint.linearLimitSpring;
                X.spring = 10;
                X.damper = 10;
                NewJoint.linearLimitSpring = X;
                NewJoint.angularZMotion = ConfigurableJointMotion.Locked;
            }
            else
            {
                NewBox.isKinematic = true;
            }

            // Interior links also get a joint toward the following link, so they carry two joints;
            // the kinematic anchor gets none.
            if (CurrentBox != First)
            {
                ConfigurableJoint NewJoint = CurrentBox.gameObject.AddComponent<ConfigurableJoint>();
                NewJoint.autoConfigureConnectedAnchor = false;
                NewJoint.connectedBody = NewBox;
                NewJoint.connectedAnchor = NewBone.InverseTransformPoint(mid);
                NewJoint.anchor = CurrentBox.transform.InverseTransformPoint(mid);
                NewJoint.xMotion = ConfigurableJointMotion.Limited;
                NewJoint.yMotion = ConfigurableJointMotion.Limited;
                NewJoint.zMotion = ConfigurableJointMotion.Limited;
                SoftJointLimitSpring X = NewJoint.linearLimitSpring;
                X.spring = 10;
                X.damper = 10;
                NewJoint.linearLimitSpring = X;
                NewJoint.angularYMotion = ConfigurableJointMotion.Locked;
            }

            // World pose is kept. The bone's children move with it, so GetChild(0) on the next
            // pass finds the following bone.
            NewBone.SetParent(ParentOfChain, true);

            Chain.Add(NewBox);
            CurrentBox = NewBox;
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
