/*
 * Wraps up to two filled UI images as a two-layer bar. Value and Value2 read and write each
 * image's fillAmount, returning 0 and ignoring writes when that image is not assigned. Stretch and
 * Stretch2 pass a level and maximum to a BarStretcher on the matching image when one is present.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleBar : MonoBehaviour
{
    [SerializeField] private Image fill;
    [SerializeField] private Image fill2;
    public float Value
    { 
        get
        {
            if (fill != null)
                return fill.fillAmount;
            return 0;
        }
        set
        {
            if (fill != null)
                fill.fillAmount = value;
        }
    }
    public float Value2
    {
        get
        {
            if (fill2 != null)
                return fill2.fillAmount;
            return 0;
        }
        set
        {
            if (fill2 != null)
                fill2.fillAmount = value;
        }
    }

    /// <summary>
    /// Both layers start empty, so a bar that is never set shows nothing.
    /// </summary>
    private void Start()
    { 
        if(fill != null)
            fill.fillAmount = 0;
        if(fill2 != null)
            fill2.fillAmount = 0;
    }

    public void Stretch(int level, int max)
    {
        if (fill != null && fill.GetComponent<BarStretcher>())
        {
            fill.GetComponent<BarStretcher>().Set(level, max);
        }
    }
    public void Stretch2(int level, int max)
    {
        if (fill2 != null && fill2.GetComponent<BarStretcher>())
        {
            fill2.GetComponent<BarStretcher>().Set(level, max);
        }
    }
}
