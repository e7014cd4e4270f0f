/*
 * Pushes one stencil value into shaders around a portal camera's render. CustomPreRender sets it
 * as a global and on every listed and registered material, and CustomPostRender sets the global
 * back to 0. Init must run first, since it caches the property IDs and cameras that the other
 * methods use.
 */
using UnityEngine;
using System.Collections.Generic;

public class PortalCam : MonoBehaviour {
    public int StencilValue = 1;
    public float m_ClipPlaneOffset = 0.07f;
    public Transform MainCamera = null;
    public List<Material> Mats;
    public Shader StencilShader = null;
    public Shader NoStencilShader = null;
    public Shader SecondStencilShader = null;
    public Camera Cam = null;
    private Camera MainCam = null;

    private List<Material> DynMats = new List<Material>();
    private int IDGlobalStencilVal;
    private int IDStencilVal;

    public void Init()
    {
        IDGlobalStencilVal = Shader.PropertyToID("_GlobalStencilVal");
        IDStencilVal = Shader.PropertyToID("_StencilVal");

        Cam = gameObject.GetComponent<Camera>();
        MainCam = MainCamera.gameObject.GetComponent<Camera>();
    }

    public void RegisterDynMat(Material NewMat)
    {
        DynMats.Add(NewMat);
    }

	public void CustomPreRender (bool IsFirstStep) {
        Shader.SetGlobalInt(IDGlobalStencilVal, StencilValue);
        foreach (Material Mat in Mats)
        {
            if (Mat != null)
            {
                Mat.SetInt(IDStencilVal, StencilValue);
            }
        }

        // The null checks skip plain nulls and also materials that were destroyed, since Unity's
        // overloaded null test catches both.
        foreach (Material Mat in DynMats)
        {
            if (Mat != null)
            {
                Mat.SetInt(IDStencilVal, StencilValue);
            }
        }
    }

    public void CustomPostRender()
    {
        Shader.SetGlobalInt(IDGlobalStencilVal, 0);
    }

}
