// The host's part in a mission: it does what the player and the physics engine would, each action
// a UI handler call, a joystick axis, or a trigger message the engine would deliver, and it steps
// the frames in between.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Object = UnityEngine.Object;

public class Player
{
    public readonly GameController game;
    public readonly int start, finish;

    public Player()
    {
        game = Object.FindObjectOfType<GameController>();
        start = PlayerPrefs.GetInt("Mission_Start");
        finish = PlayerPrefs.GetInt("Mission_Finish");
    }

    public Car car => Scenes.Field<GameObject>(game, "currentCar").GetComponent<Car>();
    public RCCCarControllerV2 rcc => car.GetComponent<RCCCarControllerV2>();
    public AirPlaneController plane => Scenes.Field<AirPlaneController>(game, "plane");
    public Airport Airport(int i) => Scenes.Field<Airport[]>(game, "airports")[i];
    public Collider CarCollider => car.GetComponentsInChildren<Collider>().First(c => c.CompareTag("CarCollider"));

    public static bool Shown(string name) => GameObject.Find(name) != null;
    public static string Text(string name) => GameObject.Find(name)?.GetComponentInChildren<Text>()?.text;

    /// <summary>Steps frames until the condition holds; fails after the given game seconds.</summary>
    public static void Until(Func<bool> done, float seconds, string what)
    {
        for (int i = 0; !done(); i++)
        {
            if (i * Engine.FrameTime > seconds) throw new TimeoutException("Gave up waiting for: " + what);
            Engine.Step();
        }
    }

    /// <summary>What the player sees: the info panel, the gold, the speed, the open panels and the arrow.</summary>
    public void Say(string step)
    {
        var canvas = GameObject.Find("Canvas").transform;
        var panels = Enumerable.Range(0, canvas.childCount).Select(canvas.GetChild)
            .Where(t => t.gameObject.activeSelf && (t.name.EndsWith("Panel") || t.name == "MissionInfo")).Select(t => t.name);
        Console.WriteLine($"[{step}]");
        if (Shown("InfoPanel")) Console.WriteLine("  info:   " + Text("InfoPanel").Replace("\n", " / "));
        if (Shown("Scores1")) Console.WriteLine("  gold:   " + Text("Scores1") + (Shown("SpeedText") ? "   speed: " + Text("SpeedText") : ""));
        Console.WriteLine("  panels: " + string.Join(", ", panels));
        if (Shown("Arrow")) Console.WriteLine("  arrow:  to the parking square");
    }

    /// <summary>The mission window's close button: it hides the window and lets the car drive.</summary>
    public void CloseMissionWindow()
    {
        GameObject.Find("MissionInfo").SetActive(false);
        game.CloseLevelWinwons();
    }

    // ---- on the ground -------------------------------------------------------------------------

    /// <summary>Drives the car in a straight line at 8 m/s and stops it at the target.</summary>
    public void DriveTo(Vector3 target)
    {
        var t = car.transform;
        Until(() =>
        {
            var to = target - t.position;
            float step = 8f * Time.deltaTime;
            if (to.magnitude <= step)
            {
                t.position = target;
                rcc.speed = 0;
                return true;
            }
            t.forward = to;
            t.position += to.normalized * step;
            rcc.speed = 28.8f;
            return false;
        }, 60f, "the car to reach " + target);
        Engine.Step();
    }

    public void DriveIn()
    {
        var p = plane;
        DriveTo(p.transform.TransformPoint(new Vector3(0, -Scenes.SpawnHeight, -20)));
        p.SendMessage("OnTriggerEnter", CarCollider);
        DriveTo(p.cargoPoint.transform.position + p.transform.forward * -3);
        car.SendMessage("OnTriggerEnter", p.cargoPoint.GetComponent<Collider>());
        DriveTo(Arrow.Instance.ParringSguare.transform.position);
    }

    public void DriveOut()
    {
        var p = plane;
        DriveTo(p.transform.TransformPoint(new Vector3(0, -Scenes.SpawnHeight, -20)));
        var parking = Airport(finish).carDestination;
        DriveTo(parking.transform.position + parking.transform.forward * -6);
        car.SendMessage("OnTriggerEnter", parking.GetComponent<Collider>());
        DriveTo(Arrow.Instance.ParringSguare.transform.position);
    }

    // ---- in the air ----------------------------------------------------------------------------

    public void TakeOff()
    {
        game.OnCloseCargoButton();
        Object.FindObjectsOfType<Slider>().First(s => s.name == "EngineSlider").value = 1f;
        var edge = Airport(start).runwayEdge;
        Until(() => Vector3.Dot(plane.transform.position - edge.transform.position, edge.transform.forward) >= 0, 60f, "the runway edge");
        plane.SendMessage("OnTriggerEnter", edge.GetComponent<Collider>());
        Engine.Step();
    }

    static float Signed(float angle) => angle > 180f ? angle - 360f : angle;

    /// <summary>One frame of steering toward a point with the joystick and the yaw buttons.</summary>
    public void SteerTo(Vector3 target)
    {
        var t = plane.transform;
        var to = target - t.position;
        var flat = new Vector3(to.x, 0, to.z);
        var forward = new Vector3(t.forward.x, 0, t.forward.z);
        float bearing = Vector3.Angle(forward, flat) * Math.Sign(Vector3.Cross(forward, flat).y);
        float yaw = Mathf.Clamp(bearing * 0.015f, -0.5f, 0.5f);
        game.OnYawButton(yaw);
        float roll = Signed(t.eulerAngles.z);
        CrossPlatformInputManager.SetAxis("Horizontal", Mathf.Clamp(2f * (0.01f * roll - yaw), -1f, 1f));
        float wantedPitchUp = Mathf.Clamp((float)(Math.Atan2(to.y, flat.magnitude) * Mathf.Rad2Deg), -25f, 25f);
        float pitchUp = -Signed(t.eulerAngles.x);
        CrossPlatformInputManager.SetAxis("Vertical", Mathf.Clamp(-0.03f * (wantedPitchUp - pitchUp), -1f, 1f));
    }

    public GameObject LitRing => Object.FindObjectsOfType<Collider>().FirstOrDefault(c => c.CompareTag("WaypointBingo"))?.gameObject;

    /// <summary>Flies through each lit ring in turn, retracting the gear when its button shows.</summary>
    public void FlyRings(Action<int> onRing = null)
    {
        for (int i = 0; LitRing != null; i++)
        {
            var ring = LitRing;
            Until(() =>
            {
                if (Shown("RetractGear")) game.GearRetract();
                SteerTo(ring.transform.position);
                return Vector3.Distance(plane.transform.position, ring.transform.position) < 40f;
            }, 120f, ring.name);
            plane.SendMessage("OnTriggerEnter", ring.GetComponent<Collider>());
            Engine.Step();
            onRing?.Invoke(i);
        }
    }

    /// <summary>Flies to the land zone, exposing the gear when its button shows, and touches down.</summary>
    public void Land()
    {
        var zone = Airport(finish).landZone;
        Until(() =>
        {
            if (Shown("ExposeGear")) game.GearExpose();
            SteerTo(zone.transform.position + Vector3.up * 5);
            var d = zone.transform.position - plane.transform.position;
            return new Vector3(d.x, 0, d.z).magnitude < 60f && plane.transform.position.y < 40f;
        }, 120f, "the land zone");
        game.OnYawButton(0);
        CrossPlatformInputManager.SetAxis("Horizontal", 0);
        CrossPlatformInputManager.SetAxis("Vertical", 0);
        plane.SendMessage("OnTriggerEnter", zone.GetComponent<Collider>());
        Engine.Step();
    }
}
