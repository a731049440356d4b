/*
 * Records which menu is on screen by writing a Menu value into the shared
 * Analytics.Instance.CurrentMenu. The int overloads cast the number to Menu first. The delayed
 * forms start a coroutine on this component and write one frame later, while the static
 * ApplyWindow(Menu) needs no component reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AnalyticsPack;
public class AnalyticsWindow : MonoBehaviour
{
    static void _ApplyWindow(int target)
    {
        Analytics.Instance.CurrentMenu = (Menu)target;
    }

    public void ApplyWindowDelayed(int target)
    {
        StartCoroutine(_ApplyWindowDelayed(target));
    }

    IEnumerator _ApplyWindowDelayed(int target)
    {
        // Yielding null resumes on the next frame, so the menu is set one frame after the call.
        yield return null;

        _ApplyWindow(target);
    }

    public void ApplyWindowDelayed(Menu target)
    {
        StartCoroutine(_ApplyWindowDelayed(target));
    }

    IEnumerator _ApplyWindowDelayed(Menu target)
    {
        yield return null;

        ApplyWindow(target);
    }

    public static void ApplyWindow(Menu target)
    {
        Analytics.Instance.CurrentMenu = target;
    }

    public void ApplyWindow(int target)
    {
        _ApplyWindow(target);
    }
}
