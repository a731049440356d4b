/*
 * When enabled, copies this component's fog start and end distances into the global render
 * settings and then raises OnCameraSwitched with its transform.
 */
using UnityEngine;

public class FogSettingsSwitcher : MonoBehaviour
{
    public float fogStart;
    public float fogEnd;

    /// <summary>
    /// Static, so a subscriber hears from whichever switcher was enabled last; it is null until
    /// something subscribes.
    /// </summary>
    public static System.Action<Transform> OnCameraSwitched;

    private static void CheckFog(FogSettingsSwitcher activeSettings)
    {
        if(activeSettings)
        {
            RenderSettings.fogStartDistance = activeSettings.fogStart;
            RenderSettings.fogEndDistance = activeSettings.fogEnd;

            if(OnCameraSwitched != null) OnCameraSwitched(activeSettings.transform);
        }
    }
    private void OnEnable()
    {
        CheckFog(this);
    }
}
