/*
 * Lists a room's portal sites; the brancher treats index j and j+3 as opposite.
 */
using UnityEngine;
using System.Collections.Generic;

public class HexRoom : MonoBehaviour {
	
	public List<PortalLocation> Portals = new List<PortalLocation>();
}
