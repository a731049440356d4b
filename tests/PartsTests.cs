/*
 * Test single components in small scenes built by hand, and a few inside a running game: hiding
 * distant hangars, fog, water following the camera, copying static objects, rebuilding a stored
 * hierarchy, flares, rotors, landing gear and turbulence, the chase and air cameras, HUD bars and
 * sliders, and the plane's snapshot, trigger rules and rotor speeds. Time-based checks rely on
 * frames of 1/60 s, which the 300 shakes counted over 5 s confirm.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests : World
{
    /// <summary>
    /// The object is deactivated before AddComponent, so the component's start-up waits for
    /// SetActive(true), after the test has set its fields.
    /// </summary>
    static T Make<T>(string name = "Thing") where T : Component
    {
        var go = Scenes.Obj(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void Distant_objects_hide_each_time_the_game_starts_and_show_inside_the_observer()
    {
        Game();
        // Game start hides both hangars; after WinLevel and a frame, the air camera's trigger
        // shows only the hangar that enters it and hides it again on exit.
        var hangars = Object.FindObjectsOfType<HideWhenDistant>();
        Assert.Equal(2, hangars.Length);
        Assert.All(hangars, h => Assert.False(h.GetComponent<Renderer>().enabled));
        LevelEvents.WinLevel();
        Engine.Step();
        var observer = Find("AirCamera");
        var hangar = hangars[0].GetComponent<Collider>();
        observer.SendMessage("OnTriggerEnter", hangar);
        Assert.True(hangar.GetComponent<Renderer>().enabled);
        Assert.False(hangars[1].GetComponent<Renderer>().enabled);
        observer.SendMessage("OnTriggerExit", hangar);
        Assert.False(hangar.GetComponent<Renderer>().enabled);
        // A new game hides every hangar again, including the one shown before.
        Game();
        Assert.All(Object.FindObjectsOfType<HideWhenDistant>(), h => Assert.False(h.GetComponent<Renderer>().enabled));
    }

    [Fact]
    public void Enabling_a_fog_switcher_sets_the_fog_and_hands_on_its_transform()
    {
        Transform switched = null;
        // OnCameraSwitched is static, so it is cleared right after use to keep the handler out of
        // later tests.
        FogSettingsSwitcher.OnCameraSwitched = t => switched = t;
        var fog = Make<FogSettingsSwitcher>();
        fog.fogStart = 120;
        fog.fogEnd = 900;
        fog.gameObject.SetActive(true);
        FogSettingsSwitcher.OnCameraSwitched = null;
        Assert.Equal(120, RenderSettings.fogStartDistance);
        Assert.Equal(900, RenderSettings.fogEndDistance);
        Assert.Same(fog.transform, switched);
    }

    [Fact]
    public void Water_stays_under_the_main_camera_at_its_own_height_until_told_to_stop()
    {
        var camera = Scenes.Obj("Camera", null, new Vector3(50, 30, 70), typeof(Camera));
        camera.tag = "MainCamera";
        var water = Scenes.Obj("Water", null, new Vector3(0, -1, 0), typeof(AnchoredWater));
        Engine.Step();
        // The water takes the camera's x and z but keeps its own y: camera (50, 30, 70) gives (50,
        // -1, 70).
        Assert.Equal(new Vector3(50, -1, 70), water.transform.position);
        camera.transform.position = new Vector3(-20, 90, 5);
        Engine.Step();
        Assert.Equal(new Vector3(-20, -1, 5), water.transform.position);
        water.GetComponent<AnchoredWater>().keepFollowingMainCamera = false;
        camera.transform.position = Vector3.zero;
        Engine.Step();
        Assert.Equal(new Vector3(-20, -1, 5), water.transform.position);
    }

    [Fact]
    public void World_start_creates_a_copy_of_each_static_object()
    {
        var rock = Scenes.Obj("Rock", null, new Vector3(1, 2, 3), typeof(Renderer));
        var init = Make<WorldInit>();
        Scenes.Wire(init, ("staticObjectsToInit", new[] { rock }));
        init.gameObject.SetActive(true);
        // Activating WorldInit adds one copy of the rock at the same position and leaves the rock
        // where it was; the original comes first in the results.
        var rocks = Object.FindObjectsOfType<Renderer>().Select(r => r.gameObject).ToArray();
        Assert.Equal(2, rocks.Length);
        Assert.Same(rock, rocks[0]);
        Assert.NotSame(rock, rocks[1]);
        Assert.Equal(rock.transform.position, rocks[1].transform.position);
        Assert.Equal(new Vector3(1, 2, 3), rock.transform.position);
    }

    [Fact]
    public void Stored_hierarchy_is_rebuilt_once_under_an_empty_transform()
    {
        var holder = Scenes.Obj("Prefabs");
        holder.SetActive(false);
        var tree = Scenes.Obj("Tree", holder.transform, typeof(Renderer)).transform;
        Scenes.Obj("Leaf", tree);
        // Builds a stored entry with a 90 degree turn about y and a scale of 2; the leaf entry
        // gets the tree as prefab, so its name "ignored" is not used.
        TurboPrefaberItem.ChildInfo Info(string name, Vector3 at, params TurboPrefaberItem.ChildInfo[] children) => new TurboPrefaberItem.ChildInfo
        { nonPrefabName = name, position = at, rotation = Quaternion.Euler(0, 90, 0), scale = Vector3.one * 2, children = children };
        var leafInfo = Info("ignored", new Vector3(0, 5, 0));
        leafInfo.prefab = tree;
        var item = ScriptableObject.CreateInstance<TurboPrefaberItem>();
        item.root = Info("Island", new Vector3(1, 0, 0), Info("Grove", new Vector3(0, 0, 3), leafInfo));

        var root = Scenes.Obj("Root").transform;
        // Read applies the root entry to the given transform itself, then makes one child per
        // entry: Grove by name, and under it a clone named Tree at the stored local position, with
        // its Leaf and active although its source holder is not.
        item.Read(root);
        Assert.Equal("Island", root.name);
        Assert.Equal(new Vector3(1, 0, 0), root.localPosition);
        var grove = root.GetChild(0);
        Assert.Equal("Grove", grove.name);
        Assert.Equal(90f, grove.localRotation.eulerAngles.y, 0.01f);
        Assert.Equal(Vector3.one * 2, grove.localScale);
        var clone = grove.GetChild(0);
        Assert.Equal("Tree", clone.name);
        Assert.Equal(new Vector3(0, 5, 0), clone.localPosition);
        Assert.NotNull(clone.Find("Leaf"));
        Assert.True(clone.gameObject.activeInHierarchy);

        // A second Read leaves one child at each level, so the tree is not built twice.
        item.Read(root);
        Assert.Equal(1, root.childCount);
        Assert.Equal(1, grove.childCount);
    }

    [Fact]
    public void Flare_swings_between_its_ranges_and_rotors_turn_at_their_speed()
    {
        var up = Scenes.Obj("Up", null, typeof(LensFlare), typeof(Flare));
        var down = Scenes.Obj("Down", null, typeof(LensFlare), typeof(Flare));
        down.GetComponent<Flare>().startFirst = false;
        var rotor = Scenes.Obj("Rotor", null, typeof(RotorRotator)).GetComponent<RotorRotator>();
        var still = Scenes.Obj("Still", null, typeof(RotorRotator)).GetComponent<RotorRotator>();
        rotor.rotationSpeed = 90;
        Engine.Step(3);
        // Brightness swings 30 about 80 at 20 radians per second of game time, the flare with
        // startFirst off in the opposite sense; at 0.05 s, sin(1) ≈ 0.84 gives about 105.2 and
        // 54.8.
        float swing = 30f * Mathf.Sin(Time.time * 20);
        Assert.Equal(80f + swing, up.GetComponent<LensFlare>().brightness, 0.01f);
        Assert.Equal(80f - swing, down.GetComponent<LensFlare>().brightness, 0.01f);
        // Three steps of 1/60 s and 0.95 s make 1 s, so the rotor stands near 90 degrees and stays
        // below 360, where the angle would wrap; the rotor left at its default speed does not
        // turn.
        Engine.Run(0.95f);
        Assert.Equal(Time.time * 90f, rotor.transform.localRotation.eulerAngles.z, 0.1f);
        Assert.Equal(Quaternion.identity, still.transform.localRotation);
    }

    [Fact]
    public void Landing_gear_folds_in_half_a_second_and_scales_turbulence_by_exposure()
    {
        var plane = Make<LandingGearController>("Plane");
        var gear = Scenes.Obj("Gear", plane.transform, new Vector3(0, -1, 0), typeof(LandingGear)).GetComponent<LandingGear>();
        gear.retractedRotation = new Vector3(90, 0, 0);
        gear.needRetractedPosition = true;
        gear.retractedPosition = Vector3.zero;
        plane.transform.position = new Vector3(0, 50, 0);
        plane.gameObject.SetActive(true);
        Engine.Step();
        // Turbulence is 0.2 for these arguments with the gear fully out, 0 with 60 instead of 10,
        // and follows the gear: 0.1 half retracted, 0 fully in.
        Assert.Equal(0.2f, plane.GetTurbulence(10, 200), 0.001f);
        Assert.Equal(0f, plane.GetTurbulence(60, 200));

        // Retraction takes 0.5 s: half way the gear is at 45 degrees, at the end at 90 and at its
        // retracted position; lowering for 0.5 s restores (0, -1, 0) and no rotation.
        plane.retracted = true;
        Engine.Run(0.25f);
        Assert.Equal(45f, gear.transform.localRotation.eulerAngles.x, 1f);
        Assert.Equal(0.1f, plane.GetTurbulence(10, 200), 0.01f);
        Engine.Run(0.25f);
        Assert.Equal(90f, gear.transform.localRotation.eulerAngles.x, 0.01f);
        Assert.Equal(Vector3.zero, gear.transform.localPosition);
        Assert.Equal(0f, plane.GetTurbulence(10, 200));
        plane.retracted = false;
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(0, -1, 0), gear.transform.localPosition);
        Assert.Equal(Quaternion.identity, gear.transform.localRotation);
    }

    [Fact]
    public void Chase_camera_stays_behind_and_above_its_target_and_turns_after_it()
    {
        var target = Scenes.Obj("Target").transform;
        var follow = Scenes.Obj("Camera", null, typeof(SmoothFollowCSharp)).GetComponent<SmoothFollowCSharp>();
        int shakes = 0;
        follow.target = target;
        // ApplyShake runs once a frame: 300 times in 5 s.
        follow.ApplyShake = () => shakes++;
        Engine.Run(5f);
        Assert.Equal(300, shakes);
        // With the target at the origin facing +z, the camera settles 10 behind and 5 above it.
        Assert.True(Vector3.Distance(new Vector3(0, 5, -10), follow.transform.position) < 0.001f);
        // Turning the target to face +x moves the camera gradually: one frame later x lies between
        // 0 and -10, and after 5 s it is at (-10, 5, 0).
        target.rotation = Quaternion.Euler(0, 90, 0);
        Engine.Step();
        Assert.True(follow.transform.position.x < 0 && follow.transform.position.x > -10);
        Engine.Run(5f);
        Assert.True(Vector3.Distance(new Vector3(-10, 5, 0), follow.transform.position) < 0.01f);
    }

    [Fact]
    public void Air_camera_shakes_above_the_calm_level_with_the_gear_down_but_not_when_paused()
    {
        var p = Flying();
        // The plane is steered at the lit ring each frame until it is above 100, within 30 s.
        Player.Until(() => { p.SteerTo(p.LitRing.transform.position); return p.plane.transform.position.y > 100; }, 30f, "the climb");
        var camera = Find("AirCamera").transform;
        // The cross product of two unit vectors has the sine of their angle as its size, so for
        // small angles Off is the camera's angle off the pivot in degrees; MaxOff keeps the
        // largest over seconds × 60 frames.
        float Off() => Vector3.Cross(camera.forward, (p.plane.cameraPivot.position - camera.position).normalized).magnitude * Mathf.Rad2Deg;
        float MaxOff(float seconds) => Enumerable.Range(0, (int)(seconds * 60)).Select(_ => { Engine.Step(); return Off(); }).Max();
        // With the gear down the camera wobbles more than 0.01 degree; paused, or with the gear
        // up, it stays within 0.001.
        Assert.True(MaxOff(0.5f) > 0.01f);
        p.game.SetPause(true);
        Assert.True(MaxOff(0.5f) < 0.001f);
        p.game.SetPause(false);
        p.game.GearRetract();
        Engine.Run(0.6f);
        Assert.True(MaxOff(0.5f) < 0.001f);
    }

    [Fact]
    public void Hud_buttons_wait_real_time_and_bars_and_sliders_show_their_values()
    {
        var show = Make<showButtonTime>();
        show.buttons = Scenes.Obj("Buttons");
        show.timeWait = 1f;
        show.gameObject.SetActive(true);
        Assert.False(show.buttons.activeSelf);
        // Time is stopped, yet the buttons appear between 0.9 and 1.05 s, so the wait counts real
        // time.
        Time.timeScale = 0;
        Engine.Run(0.9f);
        Assert.False(show.buttons.activeSelf);
        Engine.Run(0.15f);
        Assert.True(show.buttons.activeSelf);

        var fill = Scenes.Obj("Fill", null, typeof(RectTransform), typeof(Image), typeof(BarStretcher));
        fill.GetComponent<Image>().fillAmount = 0.7f;
        var bar = Scenes.Wire(Scenes.Obj("Bar", null, typeof(SimpleBar)).GetComponent<SimpleBar>(), ("fill", fill.GetComponent<Image>()));
        Engine.Step();
        // After its first frame the bar reads 0 although the fill was set to 0.7; setting Value
        // writes fillAmount, and Value2 stays 0.
        Assert.Equal(0f, bar.Value);
        bar.Value = 0.4f;
        Assert.Equal(0.4f, fill.GetComponent<Image>().fillAmount);
        Assert.Equal(0f, bar.Value2);
        fill.GetComponent<BarStretcher>().widthMax = 200;
        // Stretch(3, 4) sets the fill width to 3/4 of widthMax: 200 × 3 / 4 = 150.
        bar.Stretch(3, 4);
        Assert.Equal(150f, ((RectTransform)fill.transform).sizeDelta.x);

        var dash = Scenes.Obj("Dash").AddComponent<DashSlider>();
        Scenes.Wire(dash, ("dummy0", Scenes.Obj("A", null, new Vector3(0, 0, 0)).transform),
            ("dummy1", Scenes.Obj("B", null, new Vector3(100, 20, 0)).transform), ("handle", Scenes.Obj("H").transform));
        // The handle is placed between the two dummies by value: 0.5 gives the midpoint (50, 10,
        // 0), and 1.5 is held at the end (100, 20, 0).
        dash.sliderValue = 0.5f;
        Assert.Equal(new Vector3(50, 10, 0), dash.handle.position);
        dash.sliderValue = 1.5f;
        Assert.Equal(new Vector3(100, 20, 0), dash.handle.position);
    }

    [Fact]
    public void Plane_snapshot_init_trigger_order_and_rotor_speeds_follow_the_rules()
    {
        var plane = Object.Instantiate(Scenes.Prefabs().planes[0]).GetComponent<AirPlaneController>();
        // A first Init argument of 0 gives maxSpeed 1, not 0.
        plane.Init(0, 100, 0, 200, 10);
        Assert.Equal(1f, plane.maxSpeed);
        plane.Init(300, 100, 0, 200, 10);
        plane.SetTakeOffReady();
        plane.enginePower = 0.6f;
        // The snapshot from the takeoff state at power 0.6 is restored after moving, turning, the
        // fly state and full power: origin, no rotation, speed 0, fuel 100, power 0.6 and a
        // velocity of Vector3.forward.
        var snapshot = plane.serialization;
        plane.transform.position = new Vector3(5, 6, 7);
        plane.transform.rotation = Quaternion.Euler(0, 45, 0);
        plane.SetFlyReady();
        plane.enginePower = 1f;
        plane.Deserialize(snapshot);
        Assert.Equal(Vector3.zero, plane.transform.position);
        Assert.Equal(Quaternion.identity, plane.transform.rotation);
        Assert.Equal(0f, plane.speed);
        Assert.Equal(100f, plane.fuel);
        Assert.Equal(0.6f, plane.enginePower);
        Assert.Equal(Vector3.forward, plane.GetComponent<Rigidbody>().velocity);

        // Passed and missed ring callbacks both count into rings.
        int crashes = 0, rings = 0;
        plane.RegisterCrashedCallback(() => crashes++);
        plane.RegisterPassedRingCallback(() => rings++);
        plane.RegisterMissedRingCallback(() => rings++);
        void Hit(string tag) => plane.SendMessage("OnTriggerEnter", Scenes.Trigger(tag, tag, null, Vector3.zero));
        plane.SetFlyReady();
        // In the fly state Enemy crashes at once; 3.1 s later WaypointBingo and Waypoint each
        // count a ring and Enemy crashes again.
        Hit("Enemy");
        Assert.Equal(1, crashes);
        Engine.Run(3.1f);
        Hit("WaypointBingo");
        Hit("Waypoint");
        Hit("Enemy");
        Assert.Equal((2, 2), (crashes, rings));
        Hit("CarCollider");
        Assert.False(plane.cargoClosed);
        // In the takeoff state neither CarCollider nor WaypointBingo crashes; in the landing state
        // Destination does not, but RunwayEdge does.
        plane.SetTakeOffReady();
        Hit("CarCollider");
        Hit("WaypointBingo");
        Assert.Equal(2, crashes);
        plane.SetLandReady();
        Hit("Destination");
        Assert.Equal(2, crashes);
        Hit("RunwayEdge");
        Assert.Equal(3, crashes);

        // Rotor speed is 50 + 600 × the slider value: 50, 350 and 650.
        foreach (var (value, speed) in new[] { (0f, 50f), (0.5f, 350f), (1f, 650f) })
        {
            plane.OnEngineSliderChanged(value);
            Assert.All(plane.rotors, r => Assert.Equal(speed, r.rotationSpeed));
        }
    }
}
