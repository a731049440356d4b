/*
 * Makes the LensFlare on the same GameObject pulse every frame, with its brightness swinging along
 * a sine wave between startRange and endRange at a rate set by speed.
 */
using System;
using UnityEngine;

[Serializable]
public class Flare : MonoBehaviour
{
    public float startRange;
    
    public float endRange;
    
    public int speed;
    
    public bool startFirst;
    
    public Flare()
    {
        this.startRange = 50f;
        this.endRange = 110f;
        this.speed = 20;
        this.startFirst = true;
    }
    
    public virtual void Update()
    {
        // With the defaults 50 and 110, amplitude is 30 and center is 80, so brightness swings
        // between 50 and 110.
        float amplitude = (this.endRange - this.startRange) / 2;
        float center = amplitude + this.startRange;
        // When startFirst is false the sine is negated, which runs the pulse in opposite phase.
        if (this.startFirst)
        {
            ((LensFlare) this.gameObject.GetComponent(typeof(LensFlare))).brightness = center + Mathf.Sin(Time.time * this.speed) * amplitude;
        }
        else
        {
            if (!this.startFirst)
            {
                ((LensFlare) this.gameObject.GetComponent(typeof(LensFlare))).brightness = center + Mathf.Sin(Time.time * this.speed) * -amplitude;
            }
        }
    }
    
    public virtual void Main()
    {
    }
}
