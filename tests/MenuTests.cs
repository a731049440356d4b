/*
 * Drive the menu scene through the shop controller and its UI: browsing planes, buying, upgrading,
 * the rewarded ad, the loading screen, analytics windows, a level button and the display planes.
 * The tests read their results from saved PlayerPrefs, the static gold in ShopController, which
 * named objects are shown, texts and bar widths, and the analytics and ads records. The upgrade
 * test then starts a game to see the saved values take effect on the flying plane.
 */
using System.Collections.Generic;
using System.Linq;
using AnalyticsPack;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : World
{
    /// <summary>
    /// Scene 0 holds the shop; two frames are stepped after the load before the controller is
    /// looked up.
    /// </summary>
    static ShopController Shop()
    {
        SceneManager.LoadScene(0);
        Engine.Step(2);
        return Object.FindObjectOfType<ShopController>();
    }

    /// <summary>
    /// Reads the x of the RectTransform size of the named fill child under the named bar.
    /// </summary>
    static float Width(string bar, string fill) => ((RectTransform)Find(bar).transform.Find(fill)).sizeDelta.x;

    [Fact]
    public void Browsing_wraps_around_saves_the_choice_and_shows_that_plane_with_its_offer()
    {
        var shop = Shop();
        var planes = Field<List<GameObject>>(Object.FindObjectOfType<MenuAirplanes>(), "planes");
        // Plane i must be the saved choice, the only active menu plane and the only one whose
        // camera is shown; with two planes the expected flags are (true, false) or (false, true).
        void Showing(int i)
        {
            Assert.Equal(i, PlayerPrefs.GetInt("CurrentAirPlane", 0));
            Assert.Equal(new[] { i == 0, i == 1 }, planes.Select(p => p.activeSelf));
            Assert.Equal(new[] { i == 0, i == 1 }, new[] { "Cargo Plane Camera", "Heavy Plane Camera" }.Select(Shown));
        }
        Showing(0);
        Assert.False(Shown("PriceText") || Shown("BuyButton"));
        Assert.True(Shown("PlayButton") && Shown("SpeedBarBuy") && Shown("FuelBarBuy"));
        // A full bar is 240 wide for a value of 12: for plane 0, (2 + 8) / 12 gives 200 for Fill2
        // and 2 / 12 gives 40 for Fill; plane 1 below gives 4 / 12, or 80.
        Assert.Equal(240f * (2 + 8) / 12, Width("SpeedBar", "Fill2"));
        Assert.Equal(240f * 2 / 12, Width("SpeedBar", "Fill"));

        shop.NextButtonClicked();
        Showing(1);
        Assert.Equal("500", Text("PriceText"));
        Assert.True(Shown("PriceText") && Shown("BuyButton") && Shown("SpeedBarLock") && Shown("FuelBarLock"));
        Assert.False(Shown("PlayButton") || Shown("SpeedBarBuy") || Shown("FuelBarBuy"));
        Assert.Equal(240f * (4 + 0) / 12, Width("SpeedBar", "Fill"));

        // With two planes, Next from plane 1 wraps to 0 and Previous from 0 wraps back to 1.
        shop.NextButtonClicked();
        Showing(0);
        shop.PreviousButtonClicked();
        Showing(1);
    }

    [Fact]
    public void Buying_a_plane_takes_its_price_and_without_the_gold_opens_the_no_money_panel()
    {
        // 100 gold is below the 500 price shown for plane 1, so the first purchase changes nothing
        // and opens the no-money panel.
        PlayerPrefs.SetInt("Scores", 100);
        var shop = Shop();
        shop.NextButtonClicked();
        shop.BuyPlaneButtonClicked();
        Assert.Equal(100, ShopController.Scores);
        Assert.True(Shown("NoMoneyPanel"));
        Assert.Equal("NoMoney", AnalyticsWizard.Instance.events.Last());
        Assert.Equal(Menu.NoMoneyWindow, Analytics.Instance.CurrentMenu);

        // Only the static gold is raised here, not the saved Scores; the purchase takes 500 of the
        // 600 and saves the remaining 100 to PlayerPrefs.
        ShopController.Scores = 600;
        shop.BuyPlaneButtonClicked();
        Assert.Equal(100, ShopController.Scores);
        Assert.Equal(100, PlayerPrefs.GetInt("Scores"));
        Assert.Equal(1, PlayerPrefs.GetInt("AirPlane_1_owned"));
        Assert.Equal("BuyItem 1 2", AnalyticsWizard.Instance.events.Last());
        Assert.True(Shown("PlayButton"));
        Assert.False(Shown("BuyButton"));
    }

    [Fact]
    public void Upgrades_cost_more_each_level_stop_at_the_top_and_make_the_next_game_plane_faster()
    {
        // 2000 gold covers plane 1 at 500 and all eight speed levels, 45 + 60 + ... + 150 = 780,
        // leaving 720.
        PlayerPrefs.SetInt("Scores", 2000);
        var shop = Shop();
        shop.NextButtonClicked();
        shop.BuyPlaneButtonClicked();
        for (int level = 0; level < 8; level++)
        {
            // Level n costs 45 + 15n, so 45 at level 0 and 150 at level 7.
            Assert.Equal((45 + 15 * level).ToString(), Text("SpeedBarPrice"));
            int gold = ShopController.Scores;
            shop.UpgradeSpeedButtonClicked();
            Assert.Equal(gold - 45 - 15 * level, ShopController.Scores);
        }
        Assert.True(Shown("SpeedBarLock"));
        Assert.False(Shown("SpeedBarBuy"));
        // A ninth click past the top level leaves the saved level at 8.
        shop.UpgradeSpeedButtonClicked();
        // The saved keys have a space after the plane number, as in "AirPlane_1 _speed_", and
        // reads must match that spelling exactly.
        Assert.Equal(8, PlayerPrefs.GetInt("AirPlane_1 _speed_upgrade_"));
        // Each speed level adds 0.2 to the base of 4, so 8 levels give 5.6; one fuel level takes 3
        // to 3.2 and raises the next fuel price to 45 + 15 = 60.
        Assert.Equal(4 + 0.2f * 8, PlayerPrefs.GetFloat("AirPlane_1 _speed_"), 0.001f);
        shop.UpgradeFuelButtonClicked();
        Assert.Equal(3 + 0.2f, PlayerPrefs.GetFloat("AirPlane_1 _fuel_"), 0.001f);
        Assert.Equal("60", Text("FuelBarPrice"));

        // The game flies the owned plane 1 with maxSpeed 100 + 10 × 5.6 = 156 and maxFuel 100 + 10
        // × 3.2 = 132.
        var p = Game();
        Assert.StartsWith("Heavy Plane", p.plane.name);
        Assert.Equal(100f + 10f * 5.6f, p.plane.maxSpeed, 0.01f);
        Assert.Equal(100f + 10f * 3.2f, p.plane.maxFuel, 0.01f);
    }

    [Fact]
    public void Rewarded_ad_adds_the_ad_services_whole_gold()
    {
        var shop = Shop();
        // Before a value is set for "reward1" the ad adds nothing; 25.7 adds 25, the whole part,
        // and the value is put back to 0 afterwards.
        shop.ScoresForReward();
        Assert.Equal(0, ShopController.Scores);
        AdsManager.SetDelay("reward1", 25.7f);
        shop.ScoresForReward();
        AdsManager.SetDelay("reward1", 0f);
        Assert.Equal(25, ShopController.Scores);
    }

    [Fact]
    public void Loading_screen_follows_the_load_with_time_stopped_and_brings_up_the_asked_scene()
    {
        Shop();
        var loader = Find("Loader");
        var bar = loader.GetComponentsInChildren<SimpleBar>(true)[0];
        loader.GetComponent<LevelLoader>().LoadLevel(1);
        Assert.True(Shown("Loader"));
        var seen = new List<(float, float)>();
        // Each pass steps one frame and records the bar value rounded to three places with the
        // time scale, until scene 0 is no longer active.
        while (SceneManager.GetActiveScene().buildIndex == 0)
        {
            Engine.Step();
            seen.Add(((float)System.Math.Round(bar.Value, 3), Time.timeScale));
        }
        // Loading is seen at a third and at two thirds with time stopped.
        Assert.Contains((0.333f, 0f), seen);
        Assert.Contains((0.667f, 0f), seen);
        // The last sample is taken on the frame that switched scenes, so the one before it is the
        // last frame of scene 0, where the bar is full and time runs again.
        Assert.Equal((1f, 1f), seen[^2]);
        Assert.NotNull(Object.FindObjectOfType<GameController>());
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Fake_loading_fills_below_nine_tenths_until_its_end_fills_and_hides_the_loader()
    {
        var loader = Scenes.Obj("Loader");
        Scenes.Obj("Bar", loader.transform, typeof(Image), typeof(SimpleBar));
        var bar = Scenes.Wire(loader.GetComponentInChildren<SimpleBar>(), ("fill", loader.GetComponentInChildren<Image>()));
        var levelLoader = loader.AddComponent<LevelLoader>();
        levelLoader.FakeStartLoading();
        var steps = new HashSet<float>();
        // The set keeps only distinct values, so more than five means the bar moved in steps;
        // after 600 frames it must still be below 0.9.
        for (int i = 0; i < 600; i++, Engine.Step()) steps.Add(bar.Value);
        Assert.True(steps.Count > 5);
        Assert.InRange(bar.Value, 0.5f, 0.8999f);
        // Ending lifts the bar into 0.8..0.95 at once; within 0.4 s it reaches 1 and the loader
        // object is deactivated.
        levelLoader.FakeEndLoading();
        Assert.InRange(bar.Value, 0.8f, 0.95f);
        Engine.Run(0.4f);
        Assert.Equal(1f, bar.Value);
        Assert.False(loader.activeSelf);
    }

    [Fact]
    public void Analytics_window_sets_the_current_menu_at_once_or_a_frame_later()
    {
        var window = Scenes.Obj("Window", null, typeof(AnalyticsWindow)).GetComponent<AnalyticsWindow>();
        // The int overload on an instance and the static Menu overload both take effect at once.
        window.ApplyWindow((int)Menu.WinWindow);
        Assert.Equal(Menu.WinWindow, Analytics.Instance.CurrentMenu);
        AnalyticsWindow.ApplyWindow(Menu.Levels);
        Assert.Equal(Menu.Levels, Analytics.Instance.CurrentMenu);
        // The delayed form keeps the old menu for the rest of this frame and applies the new one
        // after one step, for the int and the Menu overload alike.
        window.ApplyWindowDelayed((int)Menu.LoseWindow);
        Assert.Equal(Menu.Levels, Analytics.Instance.CurrentMenu);
        Engine.Step();
        Assert.Equal(Menu.LoseWindow, Analytics.Instance.CurrentMenu);
        window.ApplyWindowDelayed(Menu.NoMoneyWindow);
        Assert.Equal(Menu.LoseWindow, Analytics.Instance.CurrentMenu);
        Engine.Step();
        Assert.Equal(Menu.NoMoneyWindow, Analytics.Instance.CurrentMenu);
    }

    [Fact]
    public void Level_button_shows_its_number_and_lock_and_a_click_shows_the_mission_again()
    {
        var info = Scenes.Obj("Info", null, typeof(Text)).GetComponent<Text>();
        // The lock starts inactive, so seeing it shown later proves the blocked button turned it
        // on.
        Scenes.Obj("Lock").SetActive(false);
        LevelController lc = null;
        LevelButton button = null;
        Engine.Build(() =>
        {
            lc = Scenes.Wire(Scenes.Obj("Levels", null, typeof(LevelController)).GetComponent<LevelController>(), ("info", info));
            button = Scenes.Wire(Scenes.Obj("Button", null, typeof(LevelButton)).GetComponent<LevelButton>(),
                ("text", Scenes.Obj("Label", null, typeof(Text)).GetComponent<Text>()), ("blockedImage", Find("Lock")),
                ("lc", lc), ("missionIdx", 2), ("blocked", true));
        });
        lc.GenerateMissionContr();
        var mission = info.text;
        Engine.Step();
        // Mission index 2 is labelled 3, one more than the index.
        Assert.Equal("3", Text("Label"));
        Assert.True(Shown("Lock"));
        // Clearing the info text before the click shows that the click writes back the same
        // mission text generated earlier.
        info.text = "";
        button.OnButtonClicked();
        Assert.Equal(mission, info.text);
    }

    [Fact]
    public void Menu_planes_are_still_copies_with_slow_rotors()
    {
        Shop();
        var planes = Field<List<GameObject>>(Object.FindObjectOfType<MenuAirplanes>(), "planes");
        // Two display planes, each with its controller disabled, no Rigidbody, no Collider even on
        // inactive children, and every rotor at 150.
        Assert.Equal(2, planes.Count);
        foreach (var plane in planes)
        {
            Assert.False(plane.GetComponent<AirPlaneController>().enabled);
            Assert.Null(plane.GetComponent<Rigidbody>());
            Assert.Empty(plane.GetComponentsInChildren<Collider>(true));
            Assert.All(plane.GetComponentsInChildren<RotorRotator>(true), r => Assert.Equal(150f, r.rotationSpeed));
        }
    }
}
