// Plain stand-in for the ad service (not an ad network): it shows no ad and only notes which
// placements were asked for. GetDelay answers 0 unless a test's own call set a value for the key.
using System.Collections.Generic;

public class AdsManager
{
    static readonly Dictionary<string, float> delays = new Dictionary<string, float>();

    public static AdsManager Instance { get; } = new AdsManager();
    public readonly List<string> placements = new List<string>();

    public void Show(string placement) => placements.Add(placement);

    public static float GetDelay(string key, bool remote) => delays.TryGetValue(key, out var v) ? v : 0f;

    /// <summary>For a test's own call only.</summary>
    public static void SetDelay(string key, float value) => delays[key] = value;
}

public class ShowFullscreen
{
    public static ShowFullscreen Instance { get; } = new ShowFullscreen();
    public readonly List<string> placements = new List<string>();

    public void Show(string placement) => placements.Add(placement);
}
