using UnityEngine;
using System.Collections.Generic;
using System;

// The goal of this class is to set random connection between room, without creating cycle or connecting two ends of the same room.
public class HexBrancher : MonoBehaviour {


	public PortalLocation EnterPortal;
	public PortalLocation ExitPortal;

	public List<HexRoom> Rooms = new List<HexRoom>();

	void Awake () {

		// A fixed seed gives the same room layout every run.
		UnityEngine.Random.InitState(7894);
		PortalLocation CurrentOut = EnterPortal;
		for(int i = 0; i < Rooms.Count; i++)
		{

			HexRoom Room = Rooms[i];


			// Removes portals from the room's own list while linking, so this works only once per
			// room and each room needs six.
			List<PortalLocation> Locations = Room.Portals;
			Dictionary<PortalLocation, PortalLocation> OpposedSides = new Dictionary<PortalLocation, PortalLocation>();


			// Sides j and j+3 face each other across the hexagon.
			for(int j = 0; j < 6; j++)
			{
				OpposedSides[Locations[j]] = Locations[(j+3)%6];
			}

			// First connection
			int First = UnityEngine.Random.Range(0, Locations.Count);
			PortalLocation Portal1 = Locations[First];
			
			// The list shrinks by one here, so Secon indexes the remaining five.
			Locations.RemoveAt(First);

			int Secon = UnityEngine.Random.Range(0, Locations.Count);
			// We don't want a cycle or same side
			if(OpposedSides[Locations[Secon]] == Portal1)
			{
				Secon = (Secon + 1)%Locations.Count;
			}

			PortalLocation Portal2 = Locations[Secon];

			Locations.RemoveAt(Secon);

			
			// Joins the previous room's exit to this room's entry, chaining rooms from
			// EnterPortal.
			Portal1.TargetPortal = CurrentOut;
			CurrentOut.TargetPortal = Portal1;

			CurrentOut = Portal2;


			// Chain connection
			{
				// The other four sides are paired among themselves, two links per room.
				int NumConnections = 2;
				for(int j = 0; j < NumConnections; j ++)
				{
					int NextSide1Id = UnityEngine.Random.Range(0, Locations.Count);
					PortalLocation NextSide1 = Locations[NextSide1Id];
					
					Locations.RemoveAt(NextSide1Id);
					int NextSide2Id = UnityEngine.Random.Range(0, Locations.Count);
					// We don't want a cycle or same side, nor to leave two opposite sides for the last pair
					if(OpposedSides[Locations[NextSide2Id]] == NextSide1
						|| (Locations.Count == 3 && OpposedSides[Locations[(NextSide2Id + 1)%3]] == Locations[(NextSide2Id + 2)%3]))
					{
						NextSide2Id = (NextSide2Id + 1)%Locations.Count;
					}
					
					PortalLocation NextSide2 = Locations[NextSide2Id];
					
					Locations.RemoveAt(NextSide2Id);
					
					// Connect
					NextSide1.TargetPortal = NextSide2;
					NextSide2.TargetPortal = NextSide1;
				}
			}
		}
		
		
		// The last room's exit is linked to ExitPortal; with no rooms EnterPortal links straight
		// to it.
		CurrentOut.TargetPortal = ExitPortal;
		ExitPortal.TargetPortal = CurrentOut;
	}
}
