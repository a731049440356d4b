/*
 * Sets a UI bar's width to widthMax times level over max, keeping its height.
 */
using UnityEngine;

public class BarStretcher : MonoBehaviour
{
    public float widthMax;

    public void Set(int level, int max)
    {
        RectTransform t = (RectTransform)transform;
        t.sizeDelta = new Vector2(widthMax * level / max, t.sizeDelta.y);
    }
}
