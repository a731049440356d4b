/*
 * Places a handle along the line between two marker transforms to match a value.
 */
using UnityEngine;

public class DashSlider : MonoBehaviour
{
    public Transform dummy0;
    public Transform dummy1;
    public Transform handle;

    private float _value;
    public float sliderValue
    {
        get { return _value; }
        set {
            _value = value;
            // A value of 0 puts the handle at dummy0 and 1 at dummy1; Lerp clamps anything outside
            // that range.
            handle.position = Vector3.Lerp(dummy0.position, dummy1.position, _value);
        }
    }
}
