/*
 * Describes one portal end. At start it finds its child centre and mask, takes whatever it hits
 * within 5 units along the centre's right axis as its wall collider, and registers with
 * PortalManager only if it has a target portal. Each physics step it turns off collision with that
 * wall through the manager's Controler while InsideRangeTimer is positive.
 */
using UnityEngine;

public class PortalLocation : MonoBehaviour {

    public int StencilValue = 1;
    public Transform CenterPos = null;
    public MeshRenderer PortalMask = null;
    public Material MaskMat = null;

    public float InsideRangeTimer = 0;
    public GameObject WallCollider = null;
    public bool WallColliderDisabled = false;
    public float PerPortalDistance = 100;
    public bool UsePerPortalDistance = false;

    public bool DontRealyTeleport = false;

    public PortalLocation TargetPortal = null;

    private int WallLayer = 0;

	// Use this for initialization
	void Start () {
        CenterPos = transform.Find("PortalLocation");
        Transform MaskT = transform.Find("PortalMask");
        PortalMask = MaskT.gameObject.GetComponent<MeshRenderer>();

        RaycastHit Hit;
        if (Physics.Raycast(CenterPos.position, CenterPos.right, out Hit, 5f))
        {
            WallCollider = Hit.collider.gameObject;
        }

        if (TargetPortal != null)
            PortalManager.Instance.RegisterPortal(this);
	}

    public void SetStencilValue(int InStencilValue)
    {
        StencilValue = InStencilValue;
        // Renderer.material gives this renderer its own material instance, so the stencil value
        // set here stays specific to this portal.
        MaskMat = PortalMask.material;
        MaskMat.SetInt("_StencilVal", StencilValue);
    }

    public Transform GetLocation()
    {
        return CenterPos;
    }

    public void UpdateCollider(float DeltaTime)
    {
        if (WallCollider != null)
        {
            if (InsideRangeTimer > 0)
            {
                // The flag makes each DisableCollision call happen once per change instead of
                // every step. With a timer of 0.1 and a 0.02 step, collision stays off for about
                // five steps and is restored on the next.
                if (!WallColliderDisabled)
                {
                    PortalManager.Instance.Controler.DisableCollision(WallCollider, true);
                    WallColliderDisabled = true;
                }
                InsideRangeTimer -= DeltaTime;
            } else if (WallColliderDisabled) {
                PortalManager.Instance.Controler.DisableCollision(WallCollider, false);
                WallColliderDisabled = false;
            }
        }
    }

    void FixedUpdate()
    {
        UpdateCollider(Time.fixedDeltaTime);
    }
}
