/*
 * Drives a player airplane through a state machine of idle, take-off, flight and landing, and
 * Update runs the current state's per-frame handler. In flight, the Vertical and Horizontal input
 * axes are eased into a rotation vector. UpdateTransform then moves and turns the transform by
 * speed, and UpdateSpeed picks a speed band and an upward push from enginePower. Trigger contacts
 * become landed, crashed, runway-edge and ring callbacks that other code registers. Init supplies
 * maxSpeed and takeoffSpeed; without it both stay 0. Coroutines swing the cargo gate open and shut
 * and flip cargoClosed, which pauses take-off motion while the gate is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityStandardAssets.CrossPlatformInput;
using Gamelogic.Extensions;

public class AirPlaneController : MonoBehaviour
{
    /// <summary>
    /// Snapshot written by serialization and read by Deserialize; it carries no maxSpeed, maxFuel,
    /// takeoffSpeed, state machine state or cargo gate pose, so those keep their current values on
    /// restore.
    /// </summary>
    public class AirPlaneData
    {
        public Vector3 tPosition;
        public Quaternion tRotation;
        public Vector3 rotation;
        public float yaw;
        public float speed;
        public float fuel;
        public float enginePower;
    }

    /// <summary>
    /// Each read builds a new AirPlaneData, and its Vector3 and Quaternion fields are struct
    /// copies, so later movement of the plane leaves a taken snapshot unchanged.
    /// </summary>
    public AirPlaneData serialization
    {
        get
        {
            var data = new AirPlaneData();
            data.tPosition = transform.position;
            data.tRotation = transform.rotation;
            data.rotation = rotation;
            data.yaw = yaw;
            data.speed = speed;
            data.fuel = fuel;
            data.enginePower = enginePower;
            return data;
        }
    }

    public void Deserialize(AirPlaneData data)
    {
        transform.position = data.tPosition;
        transform.rotation = data.tRotation;
        rotation = data.rotation;
        yaw = data.yaw;
        speed = data.speed;
        fuel = data.fuel;
        enginePower = data.enginePower;
        rb.AddForce(Vector3.zero, ForceMode.VelocityChange);
        // transform.forward is a unit vector, so the rigidbody resumes at 1 unit per second along
        // the nose; the restored speed moves the plane through UpdateTransform, not through the
        // body.
        rb.velocity = transform.forward;
    }

    /// <summary>
    /// Init replaces any value of 0 or below with 1.
    /// </summary>
    public float maxSpeed { get; protected set; }
    public float speed { get; protected set; }
    public float maxFuel { get; protected set; }
    public float fuel { get; protected set; }
    /// <summary>
    /// UpdateSpeed splits this at 0, 0.25, 0.5 and 0.75, and fuel drains by this amount per second.
    /// </summary>
    public float enginePower { get; set; }
    /// <summary>
    /// Awake sets this to true; OnTakeOffUpdate does nothing while it is false.
    /// </summary>
    public bool cargoClosed { get; protected set; }

    /// <summary>
    /// None has no handlers, so the plane stays still until SetTakeOffReady.
    /// </summary>
    private enum State
    {
        None,
        TakeOff,
        Fly,
        Landing
    }

    public float spawnHeight;
    /// <summary>
    /// When false, the open and close routines and OpenCargoInstantly keep the gate's current
    /// position and change only its angle and scale.
    /// </summary>
    public bool cargoOpenOverridePosition = false;
    public float cargoClosedPositionY = 0.0f;
    public float cargoClosedPositionZ;
    public float cargoOpenedPositionY;
    public float cargoOpenedPositionZ;
    /// <summary>
    /// Euler X angle of the fully open gate; opening counts down from 359.9 to this value.
    /// </summary>
    public float cargoOpenAngleX = 326f;
    public float cargoOpenScaleZ = 1f;
    public GameObject cargoPoint;
    public Transform cameraPivot;
    public Transform waypointHolder;
    public GameObject cargoCollider;
    [SerializeField]
    private Transform cargoGate;
    public RotorRotator[] rotors;

    /// <summary>
    /// Per-axis turn amounts that UpdateTransform scales by speed and frame time each frame, not an
    /// absolute orientation.
    /// </summary>
    public Vector3 rotation = Vector3.zero;
    /// <summary>
    /// Set by Yaw; rotation.y eases toward it in every moving state, and in flight it also feeds
    /// the roll target.
    /// </summary>
    float yaw = 0f;
    float takeoffSpeed;
    float acceleration;

    /// <summary>
    /// Recomputed on every flight frame, so a value set in the inspector is overwritten as soon as
    /// flying starts.
    /// </summary>
    [SerializeField]
    private float returnForce = 0f;

    /// <summary>
    /// A Time.time value; until it passes, the generic crash branches in OnTriggerEnter are
    /// skipped. It stays 0 until the first flight starts.
    /// </summary>
    private float antiCrashTimer = 0f;

    private Rigidbody rb;
    private Animation anim;

    /// <summary>
    /// Multicast delegates; each is null-checked before invoking because they stay null while no
    /// one is subscribed.
    /// </summary>
    System.Action cbLanded;
    System.Action cbCrashed;
    System.Action cbDamaged;
    System.Action cbReachedRunwayEdge;
    System.Action cbMissRing;
    System.Action cbPassRing;
    StateMachine<State> state;

    public void RegisterLandedCallback(System.Action cb)
    {
        cbLanded += cb;
    }

    public void UnregisterLandedCallback(System.Action cb)
    {
        cbLanded -= cb;
    }

    public void RegisterCrashedCallback(System.Action cb)
    {
        cbCrashed += cb;
    }

    public void UnregisterCrashedCallback(System.Action cb)
    {
        cbCrashed -= cb;
    }

    public void RegisterDamagedCallback(System.Action cb)
    {
        cbDamaged += cb;
    }

    public void UnregisterDamagedCallback(System.Action cb)
    {
        cbDamaged -= cb;
    }

    public void RegisterReachedRunwayEdgeCallback(System.Action cb)
    {
        cbReachedRunwayEdge += cb;
    }

    public void UnregisterReachedRunwayEdgeCallback(System.Action cb)
    {
        cbReachedRunwayEdge -= cb;
    }

    public void RegisterMissedRingCallback(System.Action cb)
    {
        cbMissRing += cb;
    }

    public void UnregisterMissedRingCallback(System.Action cb)
    {
        cbMissRing -= cb;
    }

    public void RegisterPassedRingCallback(System.Action cb)
    {
        cbPassRing += cb;
    }

    public void UnregisterPassedRingCallback(System.Action cb)
    {
        cbPassRing -= cb;
    }

    /// <summary>
    /// Every handler pair is an enter action and a per-frame action; state.Update in Update drives
    /// the per-frame one.
    /// </summary>
    void InitStateMachine()
    {
        state = new StateMachine<State>();
        state.AddState(State.None);
        state.AddState(State.TakeOff, OnTakeOffStart, OnTakeOffUpdate);
        state.AddState(State.Fly, OnFlyStart, OnFlyUpdate);
        state.AddState(State.Landing, OnLandingStart, OnLandingUpdate);
        state.CurrentState = State.None;
    }

    void OnTakeOffStart()
    {
        // Refuels and zeroes speed; 50 matches OnEngineSliderChanged with a value of 0. Kinematic
        // mode keeps physics from moving the plane on the runway.
        fuel = maxFuel;
        speed = 0;
        foreach (var rotor in rotors)
        {
            rotor.rotationSpeed = 50;
        }
        MakeKinematic(true);
    }

    void OnTakeOffUpdate()
    {
        // The plane holds still until CloseCargoRoutine or Awake has set cargoClosed to true.
        if (!cargoClosed)
            return;
        // Wings and nose are held level on the runway; only the heading follows yaw.
        rotation.x = 0;
        rotation.z = 0;
        rotation.y = Mathf.Lerp(rotation.y, yaw, Time.deltaTime * 2f);
        // Speed is updated before moving here, while flight moves first and then updates speed.
        UpdateSpeed();
        UpdateTransform();
    }

    void OnFlyStart()
    {
        // Guarantees at least take-off speed: with takeoffSpeed 30, a speed of 22 becomes 30,
        // while 40 stays.
        if (speed < takeoffSpeed)
        {
            speed = takeoffSpeed;
        }
        MakeKinematic(false);
        // Three seconds of grace before generic colliders can crash the plane.
        antiCrashTimer = Time.time + 3f;
    }

    void OnFlyUpdate()
    {
        // Paused frames skip all steering, movement and the upward forces in UpdateSpeed.
        if (Time.timeScale > 0)
        {
            // Pitch eases at rate 2 per second toward half the Vertical axis, so full stick gives
            // a target of 0.5.
            rotation.x = Mathf.Lerp(rotation.x, 0.5f * CrossPlatformInputManager.GetAxis("Vertical"), 2f * Time.deltaTime);
            // Auto-levelling is off while the player steers, while yaw is set, or while roll is
            // within 5 degrees of level: |180 - z| > 175 holds only for z below 5 or above 355.
            if (System.Math.Abs(CrossPlatformInputManager.GetAxis("Horizontal")) > 0.05 || System.Math.Abs(yaw) > 0.1 || System.Math.Abs(180-transform.rotation.eulerAngles.z) > 175f)
            {
                returnForce = 0;
            }
            else
            {
                // With z = 30, the sign is +1 and returnForce is 0.1, which makes the roll target
                // -0.1 and turns z back toward 0. With z = 330, the sign is -1, so the target is
                // +0.1 and z turns up toward 360.
                returnForce = System.Math.Sign(180 - transform.rotation.eulerAngles.z) * 0.1f;
            }
            rotation.z = Mathf.Lerp(rotation.z, -0.5f * CrossPlatformInputManager.GetAxis("Horizontal") - yaw *1f - returnForce, Time.deltaTime * 2f);
            rotation.y = Mathf.Lerp(rotation.y, yaw, Time.deltaTime * 2f);
            UpdateTransform();
            UpdateSpeed();
        }
    }

    void OnLandingStart()
    {
        // Kinematic mode turns the mesh colliders back on for the landing roll.
        MakeKinematic(true);
    }

    void OnLandingUpdate()
    {
        rotation.x = 0;
        rotation.z = 0;
        rotation.y = Mathf.Lerp(rotation.y, yaw, Time.deltaTime * 2f);
        // The guard keeps the lerp factor below from dividing by zero.
        if (speed != 0)
        {
            // The factor is deltaTime * 25 / |speed|, so slow planes brake harder. At 60 fps,
            // speed 50 gives 0.0083 and speed 5 gives 0.083. Once |speed| is at most 25 *
            // deltaTime (about 0.42), the factor reaches 1 and speed snaps to 0.
            speed = Mathf.Lerp(speed, 0f, Time.deltaTime / Mathf.Abs(speed / 25));
        }
        UpdateTransform();
    }

    void Awake()
    {
        // The state machine exists from Awake on, so the SetXReady methods are valid after it
        // runs.
        InitStateMachine();
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animation>();
        cargoClosed = true;
    }

    void Update()
    {
        state.Update();
    }

    void UpdateSpeed()
    {
        // Above a quarter power, pitch trades speed: climbing with forward.y = 0.5 loses 6.25 per
        // second, and diving gains. Speed is then floored at a quarter of maxSpeed before the
        // bands below apply.
        if (enginePower > 0.25f)
        {
            speed = speed - transform.forward.y * Time.deltaTime * 25f / 2;
            if (speed < 0.25f * maxSpeed) {
                speed = 0.25f * maxSpeed;
            }
        }

        if (enginePower <= 0f && speed != 0)
        {
            // With the engine off, speed decays with the factor deltaTime * 10 / |speed|, the same
            // shape as the landing brake.
            speed = Mathf.Lerp(speed, 0f, Time.deltaTime / (Mathf.Abs(speed) / 10f));
        }
        else if (enginePower < 0.25f)
        {
            // Each band accelerates only while below its fraction of maxSpeed. With maxSpeed 100
            // and power 0.4, speed grows 6 per second until it reaches 50.
            if (speed < 0.25f * maxSpeed)
            {
                speed += Time.deltaTime * 10f / 2;
            }
        }
        else if (enginePower < 0.50f)
        {
            if (speed < 0.50f * maxSpeed)
            {
                speed += Time.deltaTime * 12f / 2;
            }
            // The extra lift applies only in flight and only while the body's upward velocity is
            // under the band limit of 2, 5 or 9.
            if (rb.velocity.y < 2f && state.CurrentState == State.Fly)
            {
                rb.AddForce(Vector3.up * 8 * Time.deltaTime, ForceMode.Acceleration);
            }
        }
        else if (enginePower < 0.75f)
        {
            if (speed < 0.75f * maxSpeed)
            {
                speed += Time.deltaTime * 18 * 0.5f;
            }
            if (rb.velocity.y < 5 && state.CurrentState == State.Fly)
            {
                rb.AddForce(Vector3.up * 10 * Time.deltaTime, ForceMode.Acceleration);
            }
        }
        else
        {
            if (speed < maxSpeed)
            {
                speed += Time.deltaTime * 25 * 0.5f;
            }
            if (rb.velocity.y < 9f && state.CurrentState == State.Fly)
            {
                rb.AddForce(Vector3.up * 12f * Time.deltaTime, ForceMode.Acceleration);
            }
        }

        // Above maxSpeed, drag is 1.25 per second; at or below it, any positive speed loses 0.5
        // per second.
        if (speed > maxSpeed)
        {
            speed -= Time.deltaTime * 5 * 0.5f / 2;
        }
        else if (speed > 0)
        {
            speed -= Time.deltaTime * 0.5f;
        }

        // No floor is applied here, so fuel can go below 0.
        fuel -= Time.deltaTime * enginePower;
    }

    void UpdateTransform()
    {
        transform.position += transform.forward * Time.deltaTime * speed;
        // The rotation rate scales with speed and frame time. At speed 60 and 60 frames per second,
        // the rotation vector is applied at half strength each frame.
        transform.Rotate(rotation / 2 * speed * Time.deltaTime);
    }

    public void MakeKinematic(bool kinematic)
    {
        // The mesh colliders are on exactly while the body is kinematic and off while physics
        // drives it; only MeshCollider children are affected.
        rb.isKinematic = kinematic;
        var colliders = GetComponentsInChildren<MeshCollider>();
        foreach (var col in colliders)
        {
            col.enabled = kinematic;
        }
    }

    IEnumerator OpenCargoRoutine()
    {
        // cargoClosed changes at the start, not at the end of the animation. The gate starts at
        // 359.9 and falls 10 degrees per second, so with the default 326 the 33.9 degree sweep
        // takes about 3.4 seconds.
        cargoClosed = false;
        cargoGate.localRotation = Quaternion.Euler(359.9f, 0f, 0f);
        var openedScale = new Vector3(1, 1, cargoOpenScaleZ);
        var closedPosition = cargoGate.localPosition;
        var openedPosition = cargoOpenOverridePosition ? new Vector3(closedPosition.x, cargoOpenedPositionY, cargoOpenedPositionZ) : closedPosition;
        while (cargoGate.localRotation.eulerAngles.x > cargoOpenAngleX)
        {
            var newAngle = cargoGate.localRotation.eulerAngles.x - 10 * Time.deltaTime;
            // Progress runs from 0 at 359.9 to 1 at cargoOpenAngleX and drives both the position
            // and scale lerps.
            var openingProgress = (359.9f - newAngle) / (359.9f - cargoOpenAngleX);
            cargoGate.localPosition = Vector3.Lerp(closedPosition, openedPosition, openingProgress);
            cargoGate.localRotation = Quaternion.Euler(newAngle, 0f, 0f);
            cargoGate.localScale = Vector3.Lerp(Vector3.one, openedScale, openingProgress);
            yield return new WaitForEndOfFrame();
        }
        // Snaps to the exact open pose, since the last step can overshoot the target angle.
        cargoGate.localPosition = openedPosition;
        cargoGate.localRotation = Quaternion.Euler(cargoOpenAngleX, 0f, 0f);
        cargoGate.localScale = openedScale;
    }

    IEnumerator CloseCargoRoutine()
    {
        // Take-off motion resumes at once, while the gate is still moving.
        cargoClosed = true;
        var openedScale = new Vector3(1, 1, cargoOpenScaleZ);
        // The current position is taken as the open one, so closing starts from wherever the gate
        // is.
        var openedPosition = cargoGate.localPosition;
        var closedPosition = cargoOpenOverridePosition ? new Vector3(openedPosition.x, cargoClosedPositionY, cargoClosedPositionZ) : openedPosition;
        // Adding 10 degrees per second carries the angle past 360, where eulerAngles wraps to a
        // small value and ends the loop.
        while (cargoGate.localRotation.eulerAngles.x > 10f)
        {
            var newAngle = cargoGate.localRotation.eulerAngles.x + 10 * Time.deltaTime;
            var closingProgress = (newAngle - cargoOpenAngleX) / (359.9f - cargoOpenAngleX);
            cargoGate.localPosition = Vector3.Lerp(openedPosition, closedPosition, closingProgress);
            cargoGate.localRotation = Quaternion.Euler(newAngle, 0f, 0f);
            cargoGate.localScale = Vector3.Lerp(openedScale, Vector3.one, closingProgress);
            yield return new WaitForEndOfFrame();
        }
        cargoGate.localPosition = closedPosition;
        // Snaps to the exact closed pose after the wrap.
        cargoGate.localRotation = Quaternion.Euler(0f, 0f, 0f);
        cargoGate.localScale = Vector3.one;
    }

    /// <summary>
    /// The branches are ordered and only the first match runs. Tagged triggers must come before the
    /// generic crash branch, or flying through a ring would count as a crash; on the ground the
    /// car and the rings never crash the plane. The Enemy check comes last, so it crashes the plane
    /// even in the first 3 seconds of flight.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        // A car reaching the closed hold opens the gate and switches off the cargo collider.
        if (col.CompareTag("CarCollider") && cargoClosed)
        {
            StartCoroutine(OpenCargoRoutine());
            cargoCollider.SetActive(false);
        }
        else if (col.CompareTag("RunwayEdge") && state.CurrentState == State.TakeOff)
        {
            if (cbReachedRunwayEdge != null)
                cbReachedRunwayEdge();
        }
        else if (col.CompareTag("RunwayEdge") && state.CurrentState == State.Landing)
        {
            if (cbCrashed != null)
                cbCrashed();
		}
		else if (col.CompareTag("Destination") && state.CurrentState == State.Fly)
		{
            if (cbLanded != null)
            {
                Debug.Log("LANDED");
                cbLanded();
            }
		}
        else if (col.CompareTag("Waypoint") && state.CurrentState == State.Fly)
        {
            if (cbMissRing != null)
                cbMissRing();
        }
        else if (col.CompareTag("WaypointBingo") && state.CurrentState == State.Fly)
        {
            if (cbPassRing != null)
                cbPassRing();
        }
        else if (state.CurrentState == State.Fly && antiCrashTimer < Time.time)
        {
            if (cbCrashed != null)
            {
                Debug.Log("Plane crash. Collider: " + col.name, col.gameObject);
                cbCrashed();
            }
        }
        else if (col.CompareTag("water"))
        {
            if (cbCrashed != null)
            {
                Debug.Log("Collider: Water", col.gameObject);
                cbCrashed();
            }
        }
        else if (antiCrashTimer < Time.time && !col.CompareTag("Destination") && !col.CompareTag("CarCollider") && !col.CompareTag("Waypoint") && !col.CompareTag("WaypointBingo"))
        {
            if (cbCrashed != null)
            {
                Debug.Log("Plane crashed. Collider: " + col.name, col.gameObject);
                cbCrashed();
            }
        }
        else if (col.CompareTag("Enemy"))
        {
            Debug.Log("Collider: Bounds", col.gameObject);
            if (cbCrashed != null)
            {
                cbCrashed();
            }
        }
    }

    public void OnEngineSliderChanged(float val)
    {
        foreach (var rotor in rotors)
        {
            // The rotor spin is 50 + 600 * val: 0 gives 50 and 1 gives 650.
            rotor.rotationSpeed = 50f + (800f - 200f) * val;
        }
    }

    public void Init(float maxSpeed, float maxFuel, float prestige, float takeoffSpeed, float acceleration)
    {
        this.maxSpeed = maxSpeed;
        this.maxFuel = maxFuel;
        this.takeoffSpeed = takeoffSpeed;
        this.acceleration = acceleration;
        if (this.maxSpeed <= 0)
        {
            this.maxSpeed = 1f;
        }
    }

    /// <summary>
    /// Lifts the plane spawnHeight above the spawn point and makes it kinematic, without changing
    /// the state.
    /// </summary>
    public void Place(Transform spawnPoint)
    {
        transform.position = spawnPoint.position + Vector3.up * this.spawnHeight;
        transform.rotation = spawnPoint.rotation;
        MakeKinematic(true);
        gameObject.SetActive(true);
    }

    public void SetTakeOffReady()
    {
        // The transition methods set the state directly; the enter handlers registered in
        // InitStateMachine belong to each target state.
        state.CurrentState = State.TakeOff;
    }

    public void SetFlyReady()
    {
        state.CurrentState = State.Fly;
    }

    public void SetLandReady()
    {
        state.CurrentState = State.Landing;
    }

    public void OpenCargo()
    {
        if (cargoClosed)
        {
            StartCoroutine(OpenCargoRoutine());
        }
    }

    /// <summary>
    /// Jumps to the same final pose as OpenCargoRoutine, with no animation.
    /// </summary>
    public void OpenCargoInstantly()
    {
        if (cargoClosed)
        {
            if (cargoOpenOverridePosition)
            {
                cargoGate.localPosition = new Vector3(cargoGate.localPosition.x, cargoOpenedPositionY, cargoOpenedPositionZ);
            }
            cargoGate.localRotation = Quaternion.Euler(cargoOpenAngleX, 0f, 0f);
            cargoGate.localScale = new Vector3(1, 1, cargoOpenScaleZ);
            cargoClosed = false;
        }
    }

    public void CloseCargo()
    {
        if (!cargoClosed)
        {
            StartCoroutine(CloseCargoRoutine());
        }
    }

    public void Yaw(float angle)
    {
        yaw = angle;
    }

}
