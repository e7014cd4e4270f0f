/*
 * Builds one mesh segment for each cubic curve of a BezierSpline while editing. Each segment is a
 * copy of the template transform with its own material, sized to its curve's bounding box. The
 * curve's control points, width and an up vector are written to that material. In play mode
 * nothing is rebuilt: Start registers the materials with the other portal camera's PortalCam and
 * switches them off, and SetActivation then toggles their emission between white and black.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
/// <summary>
/// Class used for generating meshes based on bezier splines
/// </summary>
public class SplineMesh : MonoBehaviour {

    public Transform            MeshSegment;
    public BezierSpline         Spline;
    public bool                 ClearAllMeshes      = true;
    /// <summary>
    /// Rebuilding happens only in the editor outside play mode, and only while this is true.
    /// </summary>
    public bool                 NeedUpdate          = true;
    public Vector2              MeshWidth           = new Vector2(30f, 30f);
    public bool                 InvertActivation    = false;

    [SerializeField]
    private List<Transform>        Meshes              = new List<Transform>();
    private bool                   Activated           = false;

    /// <summary>
    /// Activate / Deactivate the laser
    /// </summary>
    public void SetActivation(bool Activate, bool ForceUpdate = false)
    {
        // Without ForceUpdate, a call that repeats the current state does nothing. Start forces
        // the first call because Activated already starts false.
        if (!ForceUpdate && Activated == Activate)
        {
            return;
        }
        Activated = Activate;
        foreach (var m in Meshes)
        {
            MeshRenderer mr = m.GetComponent<MeshRenderer>();
            // The XOR flips the output: for example, Activated false with InvertActivation true
            // gives white emission.
            mr.sharedMaterial.SetColor("_EmissionColor", 
                (Activated ^ InvertActivation) ? Color.white : Color.black);
        }
    }

    void ClearMeshes()
    {
        foreach (var m in Meshes)
        {
            if (m != null)
            {
                MeshRenderer mr = m.GetComponent<MeshRenderer>();
                // Each segment owns a material copy, so the material is destroyed together with
                // its object.
                DestroyImmediate(mr.sharedMaterial);
                DestroyImmediate(m.gameObject);
            }
        }
        Meshes.Clear();
    }

    void UpdateMeshes()
    {
        // ClearAllMeshes is true by default, so segments are removed until it is unticked and a
        // template is assigned.
        if (ClearAllMeshes || MeshSegment == null)
        {
            ClearMeshes();
            return;
        }

        if (Spline == null)
        {
            return;
        }
        // count the number of "cube" to use depending on the number of CP
        int count = Spline.CurveCount;

        // Segments are rebuilt only when the curve count changes; otherwise the existing ones are
        // moved and updated in place.
        if (Meshes.Count != count)
        {
            ClearMeshes();
            for (int i = 0; i < count; ++i)
            {
                Transform m = Instantiate(MeshSegment, transform.position, transform.rotation, transform);
                MeshRenderer mr = m.GetComponent<MeshRenderer>();
                // Each segment gets its own material because it needs its own per-curve shader
                // values below.
                mr.material = new Material(mr.sharedMaterial);
                Meshes.Add(m);
            }
        }

        for (int i = 0; i < Meshes.Count; ++i)
        {
            // calculate volume
            Vector3 CPN1 = Spline.GetWorldControlPoint(i * 3);
            // Neighbouring curves share an end point: curve i uses points 3i to 3i+3, so curve 1
            // reads points 3, 4, 5 and 6.
            Vector3 CPN2 = Spline.GetWorldControlPoint(i * 3 + 1);
            Vector3 CPN3 = Spline.GetWorldControlPoint(i * 3 + 2);
            Vector3 CPN4 = Spline.GetWorldControlPoint(i * 3 + 3);

            Vector3 meshUp = Vector3.up;
            Vector3 forward = (CPN2 - CPN1).normalized;
            Vector3 aheadDir = (CPN4 - CPN1).normalized;
            // When the start handle and the chord are not parallel, the up vector is the normal of
            // the plane they span. Otherwise it stays world up.
            if (Mathf.Abs(Vector3.Dot(forward, aheadDir)) < 1f)
            {
                meshUp = Vector3.Cross(forward, aheadDir).normalized;
                Vector3 endForward = (CPN3 - CPN4).normalized;
                if (Mathf.Abs(Vector3.Dot(endForward, -aheadDir)) < 1f)
                {
                    Vector3 endUp = Vector3.Cross(endForward, -aheadDir).normalized;
                    // The end normal is flipped into the same hemisphere as the start normal
                    // before averaging, so the two cannot cancel by orientation alone.
                    if (Vector3.Dot(meshUp, endUp) < 0f) endUp = -endUp;
                    Vector3 sumUp = (meshUp + endUp);
                    // If the sum is nearly zero, the start normal is used on its own.
                    if (sumUp.sqrMagnitude > 0.001f)
                    {
                        meshUp = (meshUp + endUp).normalized;
                    }
                }
            }

            // get a reference to the mesh segment
            Transform meshTransform = Meshes[i];

            // position and orient it
            meshTransform.position = CPN1;
            // Rotation is reset, so the segment stays axis-aligned with the world-space bounds
            // computed below.
            meshTransform.rotation = Quaternion.identity;
            meshTransform.localScale = Vector3.one;
            // Starting from a unit box at CPN1 gives every axis a size of at least 1, so no scale
            // component becomes zero.
            Bounds volume = new Bounds(CPN1, Vector3.one);
            volume.Encapsulate(CPN2);
            volume.Encapsulate(CPN3);
            volume.Encapsulate(CPN4);

            // For points from (0,0,0) to (4,0,0), the bounds run from (−0.5,−0.5,−0.5) to
            // (4,0.5,0.5). That gives a size of (4.5,1,1), a scale of (225,50,5), and a position
            // of (1.75,0,0.5).
            meshTransform.localScale = Vector3.Scale(volume.size, new Vector3(50f, 50f, 5f));
            meshTransform.position = new Vector3(volume.center.x, volume.center.y, volume.max.z);

            MeshRenderer mr = meshTransform.GetComponent<MeshRenderer>();
            Material mat = mr.sharedMaterial;
            // The shader receives world-space points, so these values are only correct while the
            // segment's transform matches the bounds set above.
            mat.SetVector("_p0", new Vector4(CPN1.x, CPN1.y, CPN1.z, 1f));
            mat.SetVector("_p1", new Vector4(CPN2.x, CPN2.y, CPN2.z, 1f));
            mat.SetVector("_p2", new Vector4(CPN3.x, CPN3.y, CPN3.z, 1f));
            mat.SetVector("_p3", new Vector4(CPN4.x, CPN4.y, CPN4.z, 1f));
            mat.SetVector("_MeshWidth", new Vector4(MeshWidth.x, MeshWidth.y, 0f, 1f));
            mat.SetVector("_MeshUp", new Vector4(meshUp.x, meshUp.y, meshUp.z, 1f));
        }
    }

    // Use this for initialization
    void Start () {
        // Materials are registered only in play mode and only when a PortalManager exists. The
        // activation reset still runs without a manager.
        if (Application.isPlaying)
        {
            if (PortalManager.Instance)
            {
                PortalCam other = PortalManager.Instance.OtherCam.GetComponent<PortalCam>();
                if (other != null)
                {
                    foreach (var m in Meshes)
                    {
                        MeshRenderer mr = m.GetComponent<MeshRenderer>();
                        other.RegisterDynMat(mr.sharedMaterial);
                    }
                }
            }
            SetActivation(false, true);
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Outside the editor, or while playing, segments are never rebuilt and keep their
        // serialized layout.
        if (NeedUpdate && Application.isEditor && !Application.isPlaying)
        {
            UpdateMeshes();
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        for (int i = 0; i < Meshes.Count; ++i)
        {
            Transform t = Meshes[i];
            MeshRenderer mr = t.GetComponent<MeshRenderer>();
            Gizmos.color = Color.yellow;
            Bounds bounds = mr.bounds;
            Gizmos.DrawWireCube(bounds.center, mr.bounds.size);
            Material mat = mr.sharedMaterial;
            if (mat)
            {
                // The red ray shows the up vector stored on each segment's material, starting from
                // the segment's position.
                Vector4 up = mat.GetVector("_MeshUp");
                Gizmos.color = Color.red;
                Gizmos.DrawRay(t.transform.position, new Vector3(up.x, up.y, up.z));
            }
        }
    }
}
