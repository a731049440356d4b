// Plain stand-in for the analytics service (not the service itself): it keeps the current menu
// and logs each event with its values. LevelEvents is the same kit's level hook; the stand-in can
// raise it, as the kit's debug "win level" does.
using System;
using System.Collections.Generic;

namespace AnalyticsPack
{
    public enum Menu { Levels, NoMoneyWindow, WinWindow, LoseWindow }

    public class Analytics
    {
        public static Analytics Instance { get; } = new Analytics();
        public Menu CurrentMenu { get; set; }
    }
}

public class AnalyticsWizard
{
    public static AnalyticsWizard Instance { get; } = new AnalyticsWizard();
    public readonly List<string> events = new List<string>();

    void Log(string e) => events.Add(e);
    public void StartLevel(int level, int mode) => Log($"StartLevel {level} {mode}");
    public void WinLevel(int level) => Log($"WinLevel {level}");
    public void LoseLevel(int level) => Log($"LoseLevel {level}");
    public void BuyItem(int category, int item) => Log($"BuyItem {category} {item}");
    public void BuyUpgrade(int item, int upgrade, float level) => Log($"BuyUpgrade {item} {upgrade} {level}");
    public void NoMoney() => Log("NoMoney");
}

public static class LevelEvents
{
    public static event Action OnWinLevel;

    public static void WinLevel() => OnWinLevel?.Invoke();
}
