/*
 * Plays a slideshow. It makes one copy of Prefab per texture and fades each copy in and out in
 * turn over eight seconds, then restarts the cycle.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenDiapo : MonoBehaviour
{
    public List<Texture> Screens;

    public Transform Prefab;

    private List<Transform> Prefs;
    
    private float Timer;
    
    // Use this for initialization
    void Start()
    {
        Prefs = new List<Transform>();

        foreach (Texture tex in Screens)
        {
            Transform trans = Instantiate(Prefab);
            trans.SetParent(transform);

            MeshRenderer rend = trans.GetComponent<MeshRenderer>();

            // A material per copy lets each slide hold its own texture and transparency.
            rend.material = new Material(rend.sharedMaterial);
            rend.material.SetTexture("_MainTex", tex);
            rend.material.SetFloat("_Transparency",0.0f);
            trans.localPosition = new Vector3(0, 0, Prefs.Count*0.01f);

            Prefs.Add(trans);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Timer += Time.deltaTime;

        float Interval = 8.0f;
        float Offset = 0;
        
        foreach (Transform trans in Prefs)
        {
            float t = Mathf.Clamp01((Timer - Offset) / Interval);
            // Traces a trapezoid: val rises from 0 to 1 over the first 2 seconds, holds at 1 until
            // 6 seconds, then falls to 0; for example, t 0.125 gives 0.5.
            float val = 1-Mathf.Clamp01(Mathf.Abs(t * 2 - 1)*2 - 1);
            MeshRenderer rend = trans.GetComponent<MeshRenderer>();
            rend.material.SetFloat("_Transparency",val);
            Offset += Interval;
        }

        // Offset now equals the slide count times 8 seconds, so the timer wraps after the last
        // slide.
        if (Timer > Offset){
            Timer = 0.0f;
        }
    }
}
