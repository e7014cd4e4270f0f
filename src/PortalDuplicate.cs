/*
 * Plain record linking an original transform to its duplicate and the portal nearest to it, all
 * set once by the constructor.
 */
using UnityEngine;



public class PortalDuplicate
{
    public Transform Original;
    public Transform Duplicated;
    public PortalLocation NearestPortal;

    public PortalDuplicate(Transform InOriginal, Transform InDuplicated, PortalLocation InNearestPortal)
    {
        Original = InOriginal;
        Duplicated = InDuplicated;
        NearestPortal = InNearestPortal;
    }
}
