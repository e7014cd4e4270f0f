/*
 * Feeds two randomly jittering colour vectors, _Off1 and _Off2, to a set of materials and to a
 * full-screen pass. Every VisTime1 seconds of level time, each of the four channel pairs is
 * re-rolled with chance 1 − VisTime2 (0.8 at the default 0.2) and otherwise kept. The external
 * materials get the values even when DrawPostProcess is off, and in that case the frame is copied
 * unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
public class EuclidPostProcess : MonoBehaviour {

	public Material FinalPost;

	public List<Material> ExternalMats;

	public bool DrawPostProcess = true;

	public float VisTime1 = 0.1f;
	public float VisTime2 = 0.2f;
	private Color LastOffsets1;
	private Color LastOffsets2;
	private float OffsetTimer;
	void Start () {

		LastOffsets1 = new Color(Random.value, Random.value, Random.value, Random.value);
		LastOffsets2 = new Color(Random.value, Random.value, Random.value, Random.value);

	}
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if(Time.timeSinceLevelLoad > OffsetTimer)
		{
			OffsetTimer = Time.timeSinceLevelLoad + VisTime1;

			// VisTime2 is the chance that a channel pair keeps its old value on a tick.
			float OffsetChance = VisTime2;

			if(Random.value > OffsetChance)
			{
				LastOffsets1.r = Random.value;
				LastOffsets1.g = Random.value;
			}
			if(Random.value > OffsetChance)
			{
				LastOffsets1.b = Random.value;
				LastOffsets1.a = Random.value;
			}
			if(Random.value > OffsetChance)
			{
				LastOffsets2.r = Random.value;
				LastOffsets2.g = Random.value;
			}
			if(Random.value > OffsetChance)
			{
				LastOffsets2.b = Random.value;
				LastOffsets2.a = Random.value;
			}
		}

		foreach(Material mat in ExternalMats)
		{
			if(mat != null)
			{
				mat.SetColor("_Off1", this.LastOffsets1);
				mat.SetColor("_Off2", this.LastOffsets2);
			}
		}

		if(!DrawPostProcess)
		{
			Graphics.Blit(source, destination);
			return;
		}

		FinalPost.SetColor("_Off1", this.LastOffsets1);
		FinalPost.SetColor("_Off2", this.LastOffsets2);
		Graphics.Blit(source, destination, FinalPost);
	}
}
