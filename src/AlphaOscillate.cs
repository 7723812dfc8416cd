/*
 * Pulses child renderers' alpha each frame, or clears it while hide is set; Kill restores opaque
 * white and removes this component.
 */
using UnityEngine;

public class AlphaOscillate : MonoBehaviour
{
    public float t;
    public float freq = 0.5f;
    public bool hide = false;
    void Start()
    {
        t = 0f;
    }

    public void Kill()
    {
        foreach(Renderer r in GetComponentsInChildren<Renderer>())    
        {
            r.material.color = Color.white;
        }
        Destroy(this);
    }

    void Update()
    {
        t += Time.deltaTime;

        // The -π/2 phase starts alpha at 0; with freq 0.5 it peaks at t = 1 s and repeats every 2
        // s.
        Color c = hide?Color.clear:new Color(1, 1, 1, Mathf.Sin(-Mathf.PI * 0.5f + t * freq * 2f * Mathf.PI) * 0.5f + 0.5f);
        foreach(Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.material.color = c;
        }
    }
}
