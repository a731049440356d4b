/*
 * Play the game scene phase by phase: driving the car into the plane, closing the cargo bay and
 * taking off, flying the rings, landing, driving out and parking, with crashes, repairs, car
 * damage, fuel, controls, pause and scene buttons along the way. Game and Flying return a player
 * object whose methods perform the scripted moves, while single events are fed to the trigger and
 * collision handlers by SendMessage. Gold is read from the static ShopController.Scores, and a
 * mission pays 10 for parking in the plane, 10 per passed ring, 60 for landing and 10 for parking
 * at the end.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

public class MissionTests : World
{
    static int Gold => ShopController.Scores;

    [Fact]
    public void Example_plays_a_mission_to_the_win_and_spends_the_gold_on_a_speed_upgrade()
    {
        // Main returns 0 after a won mission; the route reward, 160 or 150, less 45 for the first
        // speed level, is the gold that remains.
        Assert.Equal(0, Program.Main());
        int start = PlayerPrefs.GetInt("Mission_Start"), finish = PlayerPrefs.GetInt("Mission_Finish");
        Assert.Equal((start + finish == 1 ? 160 : 150) - 45, Gold);
        Assert.Equal(1, PlayerPrefs.GetInt("AirPlane_0 _speed_upgrade_"));
    }

    [Fact]
    public void Drive_in_puts_car_and_plane_at_the_start_and_parking_in_the_plane_starts_the_takeoff()
    {
        var p = Game();
        var airport = p.Airport(p.start);
        // The car stands on one of the start airport's car places and the plane on its spawn point
        // raised by spawnHeight.
        Assert.Contains(p.car.transform.position, Field<Transform[]>(airport, "carPlaces").Select(t => t.position));
        Assert.Equal(airport.planeSpawn.transform.position + Vector3.up * p.plane.spawnHeight, p.plane.transform.position);
        var square = Arrow.Instance.ParringSguare.transform.position;
        // The parking square lies spawnHeight below the plane's waypoint holder, and the arrow
        // starts on the car.
        Assert.Equal(p.plane.waypointHolder.position - Vector3.up * p.plane.spawnHeight, square);
        Assert.Equal(p.car.transform.position, Arrow.Instance.transform.position);
        Assert.False(p.rcc.canControl);

        p.CloseMissionWindow();
        Assert.True(p.rcc.canControl);
        Assert.Equal("Take the car to the airplane", Text("InfoPanel"));

        // The car collider reaching the plane opens the cargo bay.
        p.plane.SendMessage("OnTriggerEnter", p.CarCollider);
        Assert.False(p.plane.cargoClosed);
        var cargoPoint = p.plane.cargoPoint.GetComponent<Collider>();
        p.car.SendMessage("OnTriggerEnter", cargoPoint);
        Assert.Equal("Stop the car in square", Text("InfoPanel"));
        // Leaving the cargo point before stopping hides the info panel.
        p.car.SendMessage("OnTriggerExit", cargoPoint);
        Assert.False(Shown("InfoPanel"));

        p.car.SendMessage("OnTriggerEnter", cargoPoint);
        // Payment needs both a place close to the square and a low speed: 2.1 to the side pays
        // nothing, 1.9 at speed 0.5 pays nothing, and 1.9 at 0.3 pays 10.
        p.car.transform.position = square + Vector3.right * 2.1f;
        Engine.Step();
        p.car.transform.position = square + Vector3.right * 1.9f;
        p.rcc.speed = 0.5f;
        Engine.Step();
        Assert.Equal(0, Gold);
        p.rcc.speed = 0.3f;
        Engine.Step();
        Assert.Equal(10, Gold);
        Assert.Equal("Close the cargo bay", Text("InfoPanel"));
    }

    [Fact]
    public void Takeoff_throttle_spins_the_rotors_and_the_runway_edge_starts_the_flight()
    {
        var p = Game();
        p.CloseMissionWindow();
        p.DriveIn();
        // The engine slider appears only once the cargo bay is closed.
        Assert.False(Shown("EngineSlider"));
        p.game.OnCloseCargoButton();
        Assert.True(Shown("EngineSlider") && Shown("SpeedSlider"));
        Find("EngineSlider").GetComponent<Slider>().value = 1f;
        Engine.Run(2f);
        // At full throttle the speed starts at 25 and grows 12 per second, so after 2 s it is 49,
        // within 0.5; each rotor turns at 650.
        Assert.Equal(25f + 2 * 12f, p.plane.speed, 0.5f);
        Assert.All(p.plane.rotors, r => Assert.Equal(650f, r.rotationSpeed));
        Assert.Null(p.LitRing);
        // The runway edge ends the takeoff: a frame later the altitude slider and the first lit
        // ring appear and the speed is 200.
        p.plane.SendMessage("OnTriggerEnter", p.Airport(p.start).runwayEdge.GetComponent<Collider>());
        Engine.Step();
        Assert.True(Shown("AltSlider"));
        Assert.NotNull(p.LitRing);
        Assert.Equal(200f, p.plane.speed, 1f);
    }

    [Fact]
    public void Takeoff_speed_alone_starts_the_flight_of_a_fast_plane()
    {
        // With plane 0's saved speed at 12, the flight begins from speed alone within 30 s,
        // without the runway edge trigger, at 199 or more.
        PlayerPrefs.SetFloat("AirPlane_0 _speed_", 12f);
        var p = Game();
        p.CloseMissionWindow();
        p.DriveIn();
        p.game.OnCloseCargoButton();
        Find("EngineSlider").GetComponent<Slider>().value = 1f;
        Player.Until(() => Shown("AltSlider"), 30f, "the flight");
        Assert.True(p.plane.speed >= 199f);
    }

    [Fact]
    public void Rings_light_in_turn_pay_when_passed_and_lead_to_the_landing_place()
    {
        var p = Flying();
        // The ring array is read from a field named after the airport pair, such as way02 for
        // start 0 and finish 2.
        var way = Field<GameObject[]>(p.game, "way" + p.start + p.finish);
        Assert.Same(way[0], p.LitRing);
        int gold = Gold;
        p.plane.SendMessage("OnTriggerEnter", way[0].GetComponent<Collider>());
        Assert.Equal(gold + 10, Gold);
        Assert.Same(way[1], p.LitRing);
        // A Waypoint-tagged trigger that is not the lit ring counts as missed: no gold, but way[2]
        // is lit next; the Waypoint arrow stays hidden while rings remain.
        var miss = Scenes.Trigger("Miss", "Waypoint", null, Vector3.zero);
        p.plane.SendMessage("OnTriggerEnter", miss);
        Assert.Equal(gold + 10, Gold);
        Assert.Same(way[2], p.LitRing);
        Assert.False(Shown("Waypoint"));

        // After the last ring the arrow moves to the finish airport's landing arrow place, the
        // plane is below the gear limit height and the button to lower the gear is offered.
        p.FlyRings();
        Assert.Null(p.LitRing);
        Assert.Equal(p.Airport(p.finish).arrowPlaceLanding.position, Find("Waypoint").transform.position);
        Assert.True(Shown("Waypoint"));
        Assert.True(p.plane.transform.position.y < Scenes.GearLimitHeight);
        Assert.True(Shown("ExposeGear"));
    }

    [Fact]
    public void Throttle_burns_fuel_and_an_empty_tank_cuts_the_engine()
    {
        var p = Flying();
        float fuel = p.plane.fuel;
        // At full power one second burns one unit of fuel, within 0.05.
        Engine.Run(1f);
        Assert.Equal(fuel - 1f, p.plane.fuel, 0.05f);
        Assert.Equal(1f, p.plane.enginePower);
        // Running 0.1 s past the remaining fuel empties the tank: engine power drops to 0 while
        // the slider is left at 1.
        Engine.Run(p.plane.fuel + 0.1f);
        Assert.Equal(0f, p.plane.enginePower);
        Assert.Equal(1f, Find("EngineSlider").GetComponent<Slider>().value);
    }

    [Fact]
    public void Joystick_and_yaw_buttons_turn_the_plane_and_gear_buttons_move_the_gear()
    {
        var p = Flying();
        var t = p.plane.transform;
        var euler = t.eulerAngles;
        CrossPlatformInputManager.SetAxis("Vertical", -1f);
        Engine.Run(0.5f);
        // LerpAngle with t = 1 returns the new angle moved to within 180 of the old one, so a
        // pitch going from 2 to 359 compares as -1 and the 0/360 wrap cannot spoil the check; the
        // yaw check below works the same way.
        Assert.True(Mathf.LerpAngle(euler.x, t.eulerAngles.x, 1f) < euler.x - 1f);
        CrossPlatformInputManager.SetAxis("Vertical", 0f);
        p.game.OnYawButton(0.5f);
        Engine.Run(0.5f);
        Assert.True(Mathf.LerpAngle(euler.y, t.eulerAngles.y, 1f) > euler.y + 1f);

        // Retracting swings the first gear to 90 on x within 0.6 s and hides the retract button;
        // lowering brings it back to 0.
        var gear = p.plane.GetComponentsInChildren<LandingGear>().First().transform;
        Assert.True(Shown("RetractGear"));
        p.game.GearRetract();
        Engine.Run(0.6f);
        Assert.Equal(90f, gear.localRotation.eulerAngles.x, 0.1f);
        Assert.False(Shown("RetractGear"));
        p.game.GearExpose();
        Engine.Run(0.6f);
        Assert.Equal(0f, gear.localRotation.eulerAngles.x, 0.1f);
    }

    [Fact]
    public void Crash_pauses_and_repair_puts_back_the_last_checkpoint()
    {
        var p = Flying();
        var stray = Scenes.Trigger("Rock", "Untagged", null, Vector3.zero);
        // Right after takeoff the untagged rock causes no crash; the same trigger does crash the
        // plane further on, after a ring and 4 s of flight.
        p.plane.SendMessage("OnTriggerEnter", stray);
        Assert.False(Shown("BreakAirPlanePanel"));
        // Passing the lit ring sets the checkpoint; its position, speed and fuel are noted before
        // the gear, time and throttle are changed.
        p.plane.SendMessage("OnTriggerEnter", p.LitRing.GetComponent<Collider>());
        var position = p.plane.transform.position;
        float speed = p.plane.speed, fuel = p.plane.fuel;
        p.game.GearRetract();
        Engine.Run(4f);
        Find("EngineSlider").GetComponent<Slider>().value = 0.5f;

        p.plane.SendMessage("OnTriggerEnter", stray);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("BreakAirPlanePanel"));
        // Repairing restarts time and restores the noted position, speed and fuel, full throttle,
        // the lowered gear and the enabled controller.
        p.game.ResetAirplaneToCheckpoint();
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown("BreakAirPlanePanel"));
        Assert.Equal(position, p.plane.transform.position);
        Assert.Equal(speed, p.plane.speed);
        Assert.Equal(fuel, p.plane.fuel);
        Assert.Equal(1f, Find("EngineSlider").GetComponent<Slider>().value);
        Assert.False(p.plane.GetComponent<LandingGearController>().retracted);
        Assert.True(p.plane.enabled);

        // An Enemy-tagged trigger crashes again; refusing repair swaps the repair panel for the
        // lose panel.
        p.plane.SendMessage("OnTriggerEnter", Scenes.Trigger("Bounds", "Enemy", null, Vector3.zero));
        Assert.True(Shown("BreakAirPlanePanel"));
        p.game.RefuseRepair();
        Assert.False(Shown("BreakAirPlanePanel"));
        Assert.True(Shown("LosePanel"));
    }

    [Fact]
    public void Water_is_a_crash_even_in_the_first_seconds_of_flight()
    {
        var p = Flying();
        // Water crashes the plane at once, unlike the untagged rock in the crash test.
        p.plane.SendMessage("OnTriggerEnter", Scenes.Trigger("Sea", "water", null, Vector3.zero));
        Assert.True(Shown("BreakAirPlanePanel"));
    }

    [Fact]
    public void Landing_with_the_gear_down_pays_and_the_open_cargo_bay_lets_the_car_out()
    {
        var p = Flying();
        p.FlyRings();
        int gold = Gold;
        // Landing pays 60; once the plane stops, one more frame leaves it within 0.5 of spawn y +
        // spawnHeight + 0.1.
        p.Land();
        Assert.Equal(gold + 60, Gold);
        Player.Until(() => p.plane.speed <= 0, 30f, "the stop");
        Engine.Step();
        float runway = p.Airport(p.finish).planeSpawn.transform.position.y + p.plane.spawnHeight + 0.1f;
        Assert.Equal(runway, p.plane.transform.position.y, 0.5f);
        Assert.Equal("Open the cargo bay", Text("InfoPanel"));
        Assert.True(Shown("OpenCargoButton"));
        // The car stays inactive inside the plane until the cargo bay is opened and a frame has
        // passed.
        Assert.False(p.car.gameObject.activeSelf);
        p.game.OnOpenCargoButton();
        Engine.Step();
        Assert.True(p.car.gameObject.activeSelf);
        Assert.Equal("Take the car to the parking lot", Text("InfoPanel"));
    }

    [Fact]
    public void Landing_with_the_gear_up_is_a_crash()
    {
        var p = Flying();
        p.FlyRings();
        int gold = Gold;
        // FlyRings leaves the gear up, as the offered expose button shows, so touching the landing
        // zone directly pays nothing and crashes.
        p.plane.SendMessage("OnTriggerEnter", p.Airport(p.finish).landZone.GetComponent<Collider>());
        Assert.Equal(gold, Gold);
        Assert.True(Shown("BreakAirPlanePanel"));
    }

    [Fact]
    public void Drive_out_starts_where_the_car_stood_and_parking_wins_the_mission()
    {
        // The saved mission counter starts at 3 and must read 0 after the win.
        PlayerPrefs.SetInt("Mission", 3);
        var p = Game();
        p.CloseMissionWindow();
        p.DriveIn();
        // The car's place in the plane's own frame, taken at drive-in, must match after landing:
        // the car leaves from the same spot relative to the plane standing on the finish spawn.
        var inPlane = p.plane.transform.InverseTransformPoint(p.car.transform.position);
        p.TakeOff();
        p.FlyRings();
        p.Land();
        Player.Until(() => Shown("OpenCargoButton"), 60f, "the stop");
        p.game.OnOpenCargoButton();
        Engine.Step();
        Assert.Equal(p.Airport(p.finish).planeSpawn.transform.position + Vector3.up * p.plane.spawnHeight, p.plane.transform.position);
        Assert.Equal(p.plane.transform.TransformPoint(inPlane), p.car.transform.position);

        var parking = p.Airport(p.finish).carDestination.GetComponent<Collider>();
        p.car.SendMessage("OnTriggerEnter", parking);
        p.car.transform.position = Arrow.Instance.ParringSguare.transform.position;
        p.rcc.speed = 0;
        // While paused, a car stopped on the square does not win; the first unpaused frame pays
        // 10, stops time, hides the arrow and parking square and shows the route reward.
        p.game.SetPause(true);
        Engine.Step();
        Assert.False(Shown("WinPanel"));
        int gold = Gold;
        p.game.SetPause(false);
        Engine.Step();
        Assert.Equal(gold + 10, Gold);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("WinPanel"));
        Assert.False(Shown("Arrow") || Shown("ParkingSquare"));
        Assert.Equal(p.start + p.finish == 1 ? "160" : "150", Text("WinPanel"));
        Assert.Equal(0, PlayerPrefs.GetInt("Mission"));
        // Unpausing again after the win pays nothing more.
        p.game.SetPause(false);
        Engine.Step();
        Assert.Equal(gold + 10, Gold);
    }

    [Fact]
    public void Car_hits_cost_gold_and_fill_the_damage_bar_until_the_repair_panel_opens()
    {
        // Gold is set in both the static and PlayerPrefs so the game starts with 100.
        ShopController.Scores = 100;
        PlayerPrefs.SetInt("Scores", 100);
        var p = Game();
        var bar = Find("DamageBar").GetComponent<SimpleBar>();
        var wall = new GameObject("Wall");
        var prop = new GameObject("Cone") { tag = "LightProps" };
        // A 1999 impulse against a wall and any impulse against a LightProps prop cost nothing;
        // five 2001 hits cost 10 each, leaving 50, and fill the damage bar to 5/6.
        p.car.SendMessage("OnCollisionEnter", new Collision(wall, new Vector3(0, 0, 1999)));
        p.car.SendMessage("OnCollisionEnter", new Collision(prop, new Vector3(0, 0, 5000)));
        Assert.Equal(100, Gold);
        for (int hit = 1; hit <= 5; hit++)
            p.car.SendMessage("OnCollisionEnter", new Collision(wall, new Vector3(0, 0, 2001)));
        Assert.Equal(50, Gold);
        Assert.Equal(5 / 6f, bar.Value, 0.001f);
        Assert.False(Shown("BreakCarPanel"));
        // The sixth hit, along x this time, fills the bar, stops time and opens the car repair
        // panel; repairing sets the bar to 0.5 and restarts time.
        p.car.SendMessage("OnCollisionEnter", new Collision(wall, new Vector3(2001, 0, 0)));
        Assert.Equal(1f, bar.Value, 0.001f);
        Assert.True(Shown("BreakCarPanel"));
        Assert.Equal(0f, Time.timeScale);
        p.game.ResetCollisions();
        Assert.Equal(0.5f, bar.Value, 0.001f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown("BreakCarPanel"));

        // Water ends the game for the car at once, with the lose panel and time stopped.
        p.car.SendMessage("OnTriggerEnter", Scenes.Trigger("Sea", "water", null, Vector3.zero));
        Assert.True(Shown("LosePanel"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Buttons_pause_reload_the_game_open_the_shop_and_ask_for_the_pause_ad()
    {
        var p = Game();
        p.game.SetPause();
        Assert.Equal(0f, Time.timeScale);
        p.game.SetPause(false);
        Assert.Equal(1f, Time.timeScale);
        // The pause ad is requested under the placement name "pause".
        p.game.PauseAdsButton();
        Assert.Equal("pause", AdsManager.Instance.placements.Last());

        // Restart reloads scene 1, seen as a new GameController within 2 s; next level also
        // replaces the controller, and the shop button saves StartByShopInMenu = 1 and opens scene
        // 0.
        p.game.OnRestartButton();
        Player.Until(() => Object.FindObjectOfType<GameController>() != p.game, 2f, "the reload");
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        var next = new Player().game;
        next.OnNextLevelbutton();
        Player.Until(() => Object.FindObjectOfType<GameController>() != next, 2f, "the next level");

        Object.FindObjectOfType<GameController>().OnShopButton();
        Assert.Equal(1, PlayerPrefs.GetInt("StartByShopInMenu"));
        Player.Until(() => Object.FindObjectOfType<ShopController>() != null, 2f, "the shop");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void Level_win_event_moves_the_mission_one_phase_on_after_a_frame()
    {
        var p = Game();
        // Each WinLevel call advances one phase a frame later: the first pays 10 and turns off the
        // cargo collider, the second, after two frames, pays the landing 60 (70) with no altitude
        // slider, the third lets the car out, and the fourth pays the last 10 (80) and shows the
        // win panel.
        LevelEvents.WinLevel();
        Assert.Equal(0, Gold);
        Engine.Step();
        Assert.Equal(10, Gold);
        Assert.False(p.plane.cargoCollider.activeSelf);

        LevelEvents.WinLevel();
        Engine.Step(2);
        Assert.Equal(70, Gold);
        Assert.False(Shown("AltSlider"));

        LevelEvents.WinLevel();
        Engine.Step();
        Assert.True(p.car.gameObject.activeSelf);
        LevelEvents.WinLevel();
        Engine.Step();
        Assert.Equal(80, Gold);
        Assert.True(Shown("WinPanel"));
    }

    [Fact]
    public void Level_win_event_in_flight_goes_to_the_landing()
    {
        var p = Flying();
        int gold = Gold;
        // In flight the event skips to the landing and pays its 60.
        LevelEvents.WinLevel();
        Engine.Step();
        Assert.Equal(gold + 60, Gold);
        Assert.False(Shown("AltSlider"));
    }
}
