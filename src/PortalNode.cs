/*
 * Node in a tree of portal views. It holds a stencil mask, the portal, a camera pose, screen
 * bounds and child nodes.
 */
using UnityEngine;

public class PortalNode
{
    public int StencilMask = 0;
    public PortalLocation Location = null;
    public Vector3 CameraPosition;
    public Quaternion CameraRotation;
    public Bounds ScreenBounds = new Bounds();
    public System.Collections.Generic.List<PortalNode> Childs = new System.Collections.Generic.List<PortalNode>();

    public PortalNode(PortalLocation InLocation)
    {
        Location = InLocation;
    }
}
