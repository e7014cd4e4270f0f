/*
 * Declares two volume kinds, Fixed and Float, inside the SimpleLightProbePlacer namespace.
 */
using UnityEngine;
namespace SimpleLightProbePlacer
{
	public enum LightProbeVolumeType
	{ 
		Fixed, 
		Float
	}
}
