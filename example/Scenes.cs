// The host's part: builds the two scenes the game loads (0, the menu with the shop; 1, the game)
// with the objects, tags and references its scripts read, as Unity would load them from scene files.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// SpawnHeight is wired into each plane's spawnHeight and places its CargoPoint. Player also
    /// uses it: it aims the car at (0, -2, -20) in plane space, 2 units below and 20 behind the
    /// plane's origin.
    /// </summary>
    public const float SpawnHeight = 2f;
    /// <summary>
    /// This is the y of the LandingGearLimit object handed to the GameController as
    /// landingGearLimit.
    /// </summary>
    public const float GearLimitHeight = 200f;
    /// <summary>
    /// Three airports, indexed as PlayerPrefs' Mission_Start and Mission_Finish are. Their centroid
    /// is (1500, 0, 866.67), the point each airport is turned to face.
    /// </summary>
    public static readonly Vector3[] AirportPositions =
    {
        new Vector3(0, 0, 0), new Vector3(3000, 0, 0), new Vector3(1500, 0, 2600)
    };

    public static void Register()
    {
        // Each build index gets its builder: 0 the menu and shop, 1 the game. Program.Main calls
        // this before SceneManager.LoadScene(1).
        SceneManager.Register(0, BuildMenu);
        SceneManager.Register(1, BuildGame);
    }

    // ---- helpers -------------------------------------------------------------------------------

    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        // Passing false for worldPositionStays keeps the new object's local values, so it sits at
        // its parent's origin until a position is set.
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Obj(string name, Transform parent, Vector3 localPosition, params Type[] components)
    {
        var go = Obj(name, parent, components);
        // The position is set after parenting, so it is relative to the parent's position and
        // rotation.
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>Fills serialized fields by name, private ones included, as a scene file does.</summary>
    public static T Wire<T>(T target, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
        {
            FieldInfo f = null;
            // The walk up BaseType is needed because GetField on a derived type does not return
            // private fields declared in a base class.
            for (var t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A misspelled or missing field name fails here and names the type, instead of leaving
            // the field at its default.
            if (f == null) throw new ArgumentException(target.GetType().Name + " has no field " + field);
            // A value of the wrong type makes SetValue throw, so each tuple's value must match the
            // field's declared type.
            f.SetValue(target, value);
        }
        return target;
    }

    /// <summary>
    /// Unlike Wire, this searches only the runtime type's own fields, and a name that is not found
    /// makes GetValue fail on null. Player reads GameController's currentCar, plane and airports
    /// through it.
    /// </summary>
    public static T Field<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    /// <summary>An instance of a private serializable class, such as the shop's AirPlane.</summary>
    public static object Make(Type owner, string nested, params (string field, object value)[] values) =>
        Wire(Activator.CreateInstance(owner.GetNestedType(nested, BindingFlags.NonPublic), true), values);

    public static Collider Trigger(string name, string tag, Transform parent, Vector3 localPosition)
    {
        // The GameObject constructor adds the Collider, and the tag is set right after, before
        // anything looks it up.
        var go = Obj(name, parent, localPosition, typeof(Collider));
        go.tag = tag;
        var c = go.GetComponent<Collider>();
        // The collider is a trigger. The host delivers OnTriggerEnter itself through SendMessage,
        // as Player does for rings, runway edges and destinations.
        c.isTrigger = true;
        return c;
    }

    static GameObject Panel(string name, Transform parent, bool active = false)
    {
        var go = Obj(name, parent, typeof(RectTransform));
        // Panels start inactive unless asked otherwise. Player.Shown and Player.Say judge what the
        // player sees by which of them are active.
        go.SetActive(active);
        return go;
    }

    static Text Label(string name, Transform parent) => Obj(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

    static SimpleBar Bar(string name, Transform parent, float width = 0)
    {
        var bar = Obj(name, parent, typeof(RectTransform), typeof(SimpleBar));
        // Both fills get the same widthMax, which Bar's callers set to 400 for the loader and 240
        // for shop upgrades; game bars keep 0.
        var fill = Obj("Fill", bar.transform, typeof(RectTransform), typeof(Image), typeof(BarStretcher));
        var fill2 = Obj("Fill2", bar.transform, typeof(RectTransform), typeof(Image), typeof(BarStretcher));
        Wire(fill.GetComponent<BarStretcher>(), ("widthMax", width));
        Wire(fill2.GetComponent<BarStretcher>(), ("widthMax", width));
        return Wire(bar.GetComponent<SimpleBar>(), ("fill", fill.GetComponent<Image>()), ("fill2", fill2.GetComponent<Image>()));
    }

    static DashSlider Dash(string name, Transform parent)
    {
        // The slider's two ends are empty children 100 units apart on x, wired as dummy0 and
        // dummy1, with a separate Handle child.
        var go = Obj(name, parent, typeof(RectTransform), typeof(DashSlider));
        return Wire(go.GetComponent<DashSlider>(),
            ("dummy0", Obj("Min", go.transform, new Vector3(0, 0, 0)).transform),
            ("dummy1", Obj("Max", go.transform, new Vector3(100, 0, 0)).transform),
            ("handle", Obj("Handle", go.transform).transform));
    }

    static AudioSource Audio(string name, out AudioClip[] clips, params string[] clipNames)
    {
        // Each clip is 44100 samples at 44100 Hz on one channel, so one second long. Clips come
        // back in clipNames order, which the builders index by position, such as clips[0] for
        // checkpoint.
        clips = clipNames.Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToArray();
        return Obj(name, null, typeof(AudioSource)).GetComponent<AudioSource>();
    }

    static LevelLoader Loader(Transform canvas)
    {
        var go = Panel("Loader", canvas);
        Bar("LoadingBar", go.transform, 400);
        // The panel is made inactive first, so the LevelLoader added to it does not wake until the
        // panel is activated.
        return go.AddComponent<LevelLoader>();
    }

    // ---- prefabs -------------------------------------------------------------------------------

    /// <summary>Plane and car prefabs, kept under an inactive holder so that only clones run.</summary>
    public static (GameObject[] planes, GameObject[] cars) Prefabs()
    {
        var holder = Obj("Prefabs");
        holder.SetActive(false);
        // The plane order and names match the shop's AirPlane entries built in BuildMenu: index 0
        // Cargo Plane, index 1 Heavy Plane. Only the cargo-gate open angle differs, 326 against
        // 320.
        var planes = new[] { Plane("Cargo Plane", holder.transform, 326f), Plane("Heavy Plane", holder.transform, 320f) };
        var car = Obj("Car", holder.transform, typeof(Rigidbody), typeof(RCCCarControllerV2), typeof(Car));
        // The car's child trigger is tagged CarCollider, the tag Player.CarCollider searches for
        // when it hands the car to the plane's OnTriggerEnter.
        Trigger("CarCollider", "CarCollider", car.transform, Vector3.zero);
        return (planes, new[] { car });
    }

    static GameObject Plane(string name, Transform parent, float cargoOpenAngle)
    {
        var plane = Obj(name, parent, typeof(Rigidbody), typeof(Animation), typeof(LandingGearController), typeof(AirPlaneController));
        var t = plane.transform;
        Obj("Body", t, typeof(MeshCollider), typeof(Renderer));
        var gate = Obj("CargoGate", t, new Vector3(0, 0, -8));
        // Tagged Destination and placed SpawnHeight below the origin, 4 units toward the gate.
        // Player.DriveIn stops 3 units behind it before sending it to the car's OnTriggerEnter.
        var cargoPoint = Trigger("CargoPoint", "Destination", t, new Vector3(0, -SpawnHeight, -4)).gameObject;
        // The cargo collider shares the gate's spot, 8 units behind the plane's origin.
        var cargoCollider = Obj("CargoCollider", t, new Vector3(0, 0, -8), typeof(MeshCollider));
        var rotors = new[] { -6f, 6f }.Select(x => Obj("Rotor", t, new Vector3(x, 1, 3), typeof(RotorRotator)).GetComponent<RotorRotator>()).ToArray();
        foreach (var x in new[] { -2f, 2f })
            Wire(Obj("Gear", t, new Vector3(x, -1, 0), typeof(LandingGear)).GetComponent<LandingGear>(), ("retractedRotation", new Vector3(90, 0, 0)));
        // Each of these names must match a serialized field of AirPlaneController or one of its
        // base classes, or Wire throws.
        Wire(plane.GetComponent<AirPlaneController>(),
            ("spawnHeight", SpawnHeight), ("cargoOpenAngleX", cargoOpenAngle), ("cargoGate", gate.transform),
            ("cargoPoint", cargoPoint), ("cargoCollider", cargoCollider),
            ("cameraPivot", Obj("CameraPivot", t, new Vector3(0, 3, 0)).transform),
            ("waypointHolder", Obj("WaypointHolder", t, new Vector3(0, 0, -4)).transform),
            ("rotors", rotors));
        return plane;
    }

    // ---- scene 1: the game ---------------------------------------------------------------------

    static Airport Airport(int index, Transform world)
    {
        var pos = AirportPositions[index];
        var centre = AirportPositions.Aggregate(Vector3.zero, (a, b) => a + b) / AirportPositions.Length;
        var go = Obj("Airport " + index, world, pos, typeof(Airport));
        // LookRotation points each airport's forward at the centroid. Airport 0 faces (1500, 0,
        // 866.67) and airport 1 faces (-1500, 0, 866.67), so every runway points inward.
        go.transform.rotation = Quaternion.LookRotation(centre - pos);
        var t = go.transform;
        // Two car places, 20 units to either side and 40 behind the airport's origin.
        var places = new[] { -20f, 20f }.Select(x => Obj("CarPlace", t, new Vector3(x, 0, -40)).transform).ToArray();
        var parking = Obj("ArrowPlaceCarParking", t, new Vector3(30, 0, -10)).transform;
        // The hangar sits 60 units to the side with HideWhenDistant, the kind of object the air
        // camera's DistantObjectsObserver is there for.
        Obj("Hangar", t, new Vector3(-60, 0, 0), typeof(Collider), typeof(Renderer), typeof(HideWhenDistant));
        // In order: runwayEdge lies 300 ahead, which Player.TakeOff waits for the plane to pass.
        // landZone lies 100 behind, with its arrow place 20 above. carDestination shares the
        // parking arrow's local position, (30, 0, -10), and Player.DriveOut stops 6 units behind
        // it.
        return Wire(go.GetComponent<Airport>(),
            ("planeSpawn", Obj("PlaneSpawn", t, Vector3.zero)),
            ("runwayEdge", Trigger("RunwayEdge", "RunwayEdge", t, new Vector3(0, 0, 300)).gameObject),
            ("landZone", Trigger("LandZone", "Destination", t, new Vector3(0, 0, -100)).gameObject),
            ("arrowPlaceLanding", Obj("ArrowPlaceLanding", t, new Vector3(0, 20, -100)).transform),
            ("arrowPlaceCarParking", parking),
            ("carPlaces", places),
            ("carDestination", Trigger("CarDestination", "Destination", t, parking.localPosition).gameObject));
    }

    /// <summary>Rings from one airport to another: the first straight off the runway, the last on
    /// the approach. Flights between airports 0 and 1 have eight, the others seven, so that all
    /// rings and a good landing make up the briefing's maximum reward.</summary>
    public static GameObject[] Rings(Airport from, Airport to, int count, Transform world)
    {
        // The path is a quadratic Bezier curve. It starts 700 ahead of the departure airport at
        // 120 up, bends toward a control point 1600 ahead at 250 up, and ends 900 behind the
        // destination's origin in its own frame, at 80 up.
        var start = from.transform.position + from.transform.forward * 700 + Vector3.up * 120;
        var end = to.transform.TransformPoint(new Vector3(0, 80, -900));
        var control = from.transform.position + from.transform.forward * 1600 + Vector3.up * 250;
        var rings = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            // With count 8, s runs 0, 1/7, 2/7 and so on up to 1, so the first ring lands exactly
            // on start and the last exactly on end.
            float s = i / (float)(count - 1);
            // This is B(s) = (1-s)²·start + 2(1-s)s·control + s²·end. At s = 0.5 it gives
            // 0.25·start + 0.5·control + 0.25·end.
            var p = (1 - s) * (1 - s) * start + 2 * (1 - s) * s * control + s * s * end;
            // Names read like "Ring Airport 0-Airport 1 3". The WaypointBingo tag is what
            // Player.LitRing looks for.
            rings[i] = Trigger("Ring " + from.name + "-" + to.name + " " + i, "WaypointBingo", world, p).gameObject;
            // Every ring is built inactive, so none counts as lit until something activates it.
            rings[i].SetActive(false);
        }
        return rings;
    }

    static void BuildGame()
    {
        // Prefabs come first, because GameController receives the plane and car arrays as
        // airPlanePrefabs and carPrefabs.
        var (planes, cars) = Prefabs();
        var world = Obj("World").transform;
        var airports = Enumerable.Range(0, 3).Select(i => Airport(i, world)).ToArray();
        // Only the pairs (0,1) and (1,0) have a + b == 1 and get 8 rings. For example, (1,2) sums
        // to 3 and gets 7.
        GameObject[] Way(int a, int b) => Rings(airports[a], airports[b], a + b == 1 ? 8 : 7, world);

        var carCamera = Obj("CarCamera", null, typeof(Camera), typeof(RCCCarCamera));
        carCamera.tag = "MainCamera";
        var airCamera = Obj("AirCamera", null, typeof(Camera), typeof(SmoothFollowCSharp), typeof(DistantObjectsObserver));
        airCamera.tag = "MainCamera";
        // Both cameras carry the MainCamera tag, but the air camera starts inactive, so at load
        // only the car camera is live.
        airCamera.SetActive(false);
        var waypoint = Obj("Waypoint", null, typeof(Waypoint));
        waypoint.SetActive(false);
        var square = Obj("ParkingSquare");
        square.SetActive(false);
        var arrow = Obj("Arrow", null, typeof(Arrow));
        // The arrow is left active so that its Awake runs and sets Arrow.Instance, which Player
        // reads for the parking square. The square itself starts hidden.
        Wire(arrow.GetComponent<Arrow>(), ("ParringSguare", square));

        // Player.Say lists the canvas's direct children that are active and named MissionInfo or
        // ending in Panel.
        var canvas = Obj("Canvas", null, typeof(RectTransform)).transform;
        var main = Panel("MainPanel", canvas, true);
        var info = Panel("InfoPanel", canvas);
        Label("Text", info.transform);
        var missionInfo = Panel("MissionInfo", canvas, true);
        // The mission window starts active with a LevelController. Its Info label is the first
        // Text under MissionInfo, which Program prints as the briefing.
        var levelController = missionInfo.AddComponent<LevelController>();
        Wire(levelController, ("info", Label("Info", missionInfo.transform)));
        var carPanel = Panel("CarControlPanel", main.transform, true);
        var airPanel = Panel("AirControlPanel", main.transform);
        // The engine slider is named EngineSlider, the name Player.TakeOff searches for before
        // setting it to full.
        var engine = Obj("EngineSlider", airPanel.transform, typeof(RectTransform), typeof(Slider));
        var winPanel = Panel("WinPanel", canvas);
        var audio = Audio("Audio", out var clips, "checkpoint", "crash", "damage");
        // The gear limit sits at GearLimitHeight, 200, and the no-turbulence level at 50. Only
        // their transforms are handed over.
        var gearLimit = Obj("LandingGearLimit", null, new Vector3(0, GearLimitHeight, 0));
        var noTurbulence = Obj("NoTurbulenceLevel", null, new Vector3(0, 50, 0));

        var game = Obj("GameController").AddComponent<GameController>();
        // Several names here are what the host polls: RetractGear and ExposeGear in flight,
        // OpenCargoButton after touchdown, Scores1 and SpeedText in Say, WinPanel for the reward.
        // Renaming one breaks those lookups.
        Wire(game,
            ("landingGearLimit", gearLimit.transform), ("noTurbulenceLevel", noTurbulence.transform),
            ("groupRetractGear", Panel("RetractGear", airPanel.transform)), ("groupExposeGear", Panel("ExposeGear", airPanel.transform)),
            ("mainPanel", main), ("scoresText1", Label("Scores1", main.transform)), ("scoresText2", Label("Scores2", canvas)),
            ("fuelBar", Bar("FuelBar", airPanel.transform)), ("damageBar", Bar("DamageBar", main.transform)),
            ("infoPanel", info), ("missionInfo", missionInfo), ("airHelpPanel", Panel("AirHelpPanel", canvas)),
            ("carControlPanel", carPanel), ("airControlPanel", airPanel),
            ("engineSlider", engine.GetComponent<Slider>()), ("joystick", Panel("Joystick", airPanel.transform)),
            ("speedSlider", Dash("SpeedSlider", airPanel.transform)), ("speedText", Label("SpeedText", airPanel.transform)),
            ("takeoffSpeedFill", Obj("TakeoffSpeedFill", airPanel.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>()),
            ("altSlider", Dash("AltSlider", airPanel.transform)), ("altText", Label("AltText", airPanel.transform)),
            ("openCargoButton", Panel("OpenCargoButton", airPanel.transform)), ("closeCargoButton", Panel("CloseCargoButton", airPanel.transform)),
            ("pausePanel", Panel("PausePanel", canvas)), ("winPanel", winPanel), ("winText", Label("WinText", winPanel.transform)),
            ("losePanel", Panel("LosePanel", canvas)), ("breakCarPanel", Panel("BreakCarPanel", canvas)),
            ("breakAirPlanePanel", Panel("BreakAirPlanePanel", canvas)), ("loader", Loader(canvas)),
            ("airPlanePrefabs", planes), ("airports", airports),
            ("waypoint", waypoint.GetComponent<Waypoint>()), ("arrow", arrow.GetComponent<Arrow>()),
            ("way01", Way(0, 1)), ("way10", Way(1, 0)), ("way02", Way(0, 2)), ("way20", Way(2, 0)), ("way12", Way(1, 2)), ("way21", Way(2, 1)),
            ("carCamera", carCamera.GetComponent<RCCCarCamera>()), ("airCamera", airCamera.GetComponent<Camera>()),
            ("audioSource", audio), ("checkPointClip", clips[0]), ("crashClip", clips[1]), ("airplaneDamage", clips[2]),
            ("carPrefabs", cars));
    }

    // ---- scene 0: the menu and shop ------------------------------------------------------------

    static object Upgrade(int val) => Make(typeof(ShopController), "Parameter", ("val", val), ("maxLevel", 8));

    /// <summary>
    /// For the name SpeedBar this makes a 240-wide bar, a SpeedBarPrice label that Program prints,
    /// an active SpeedBarBuy button and an inactive SpeedBarLock.
    /// </summary>
    static object UpgradeBar(string name, Transform parent) => Make(typeof(ShopController), "UpgradeBar",
        ("bar", Bar(name, parent, 240)), ("price", Label(name + "Price", parent)),
        ("buyButton", Panel(name + "Buy", parent, true)), ("lockButton", Panel(name + "Lock", parent)));

    static void BuildMenu()
    {
        var (planes, _) = Prefabs();
        // One camera is made per plane prefab, in the same order, and wired beside
        // orderedPlanesPrefabs so index i pairs a camera with a plane.
        var cameras = planes.Select(p => Obj(p.name + " Camera", null, typeof(Camera))).ToArray();
        var view = Obj("MenuAirplanes").AddComponent<MenuAirplanes>();
        Wire(view, ("camerasForPlanes", cameras), ("orderedPlanesPrefabs", planes));

        var canvas = Obj("Canvas", null, typeof(RectTransform)).transform;
        var airPlaneType = typeof(ShopController).GetNestedType("AirPlane", BindingFlags.NonPublic);
        // The array must have the private nested element type. A plain object[] would make Wire's
        // SetValue throw on the airPlanes field.
        var airPlanes = Array.CreateInstance(airPlaneType, 2);
        // The Cargo Plane starts owned at price 0. The Heavy Plane costs 500 and is left unowned
        // by default, with higher speed and fuel values, each capped at maxLevel 8.
        airPlanes.SetValue(Make(typeof(ShopController), "AirPlane", ("name", "Cargo Plane"), ("owned", true), ("price", 0), ("speed", Upgrade(2)), ("fuel", Upgrade(2))), 0);
        airPlanes.SetValue(Make(typeof(ShopController), "AirPlane", ("name", "Heavy Plane"), ("price", 500), ("speed", Upgrade(4)), ("fuel", Upgrade(3))), 1);
        var audio = Audio("Audio", out var clips, "nomoney", "buy");

        var shop = Obj("ShopController").AddComponent<ShopController>();
        // The shop is added after the canvas, bars and plane entries it refers to exist.
        Wire(shop, ("airplanesView", view), ("noMoneyPanel", Panel("NoMoneyPanel", canvas)),
            ("scoreText", Label("ScoreText", canvas)), ("image", Obj("Image", canvas, typeof(Image)).GetComponent<Image>()),
            ("priceText", Label("PriceText", canvas)), ("buyButton", Panel("BuyButton", canvas)), ("playButton", Panel("PlayButton", canvas)),
            ("speedBar", UpgradeBar("SpeedBar", canvas)), ("fuelBar", UpgradeBar("FuelBar", canvas)), ("prestigeBar", UpgradeBar("PrestigeBar", canvas)),
            ("audioSource", audio), ("noMoneyClip", clips[0]), ("buyClip", clips[1]), ("airPlanes", airPlanes));
        // Both scenes put a Loader under their canvas.
        Loader(canvas);
    }
}
