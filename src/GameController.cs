/*
 * Runs one cargo mission from start to finish. The player drives a car into a plane at the start
 * airport, takes off, flies through a chain of rings, lands at the finish airport, and parks the
 * car there. A Gamelogic StateMachine holds start, update and end handlers for five play states
 * plus None, and Update ticks it every frame. Transitions come from the update checks, from car
 * and plane callbacks, and from the OnWinLevel event. Shared fields such as currentCar, plane,
 * collisions and the checkpoint snapshot carry data between phases. Pausing sets Time.timeScale to
 * 0, and the parking checks and the camera shake both read that value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Gamelogic.Extensions;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// None is set at init and again after a win. The other states follow the mission order:
    /// DriveIn, Takeoff, Fly, Landing, DriveOut.
    /// </summary>
    enum GameState
    {
        None,
        DriveIn,
        Takeoff,
        Fly,
        Landing,
        DriveOut
    }

    /// <summary>
    /// Snapshot that RestoreCheckpoint reapplies: the phase, the plane's serialized data, the
    /// throttle slider value and both gear flags.
    /// </summary>
    class CheckpointData
    {
        public GameState state;
        public AirPlaneController.AirPlaneData plane;

        public float engineSliderValue;
        public bool retracted;
        public bool everRetracted;
    }

    /// <summary>
    /// Stays null until MemorizeCheckpoint first runs, at the end of the full takeoff start.
    /// RestoreCheckpoint dereferences it, so a restore needs a snapshot taken before it.
    /// </summary>
    CheckpointData checkpoint;

    [Header("LandingGear")]
    public Transform landingGearLimit;

    /// <summary>
    /// Its y height is the lower bound passed to GetTurbulence in ShakeUpdate. Awake hides this
    /// marker and landingGearLimit, but their transforms are still read as heights.
    /// </summary>
    public Transform noTurbulenceLevel;
    private LandingGearController gearController;
    /// <summary>
    /// Set only once the last ring has been handled. It gates the expose-gear button in
    /// OnFlyUpdate.
    /// </summary>
    private bool isGoingToLand;
    /// <summary>
    /// Becomes true on the first retraction and hides the retract button from then on. It is saved
    /// in and restored from the checkpoint.
    /// </summary>
    private bool everRetracted;

    public GameObject groupRetractGear;
    public GameObject groupExposeGear;

    [Header("GUI")]
    [SerializeField] private GameObject mainPanel;
    [SerializeField] private Text scoresText1;
    [SerializeField] private Text scoresText2;
    [SerializeField] private SimpleBar fuelBar;
    [SerializeField] private SimpleBar damageBar;
    [SerializeField] private GameObject infoPanel;
    [SerializeField] private GameObject missionInfo;
    [SerializeField] private GameObject airHelpPanel;
    [Space]
    [SerializeField] private GameObject carControlPanel;
    [Space]
    [SerializeField] private GameObject airControlPanel;
    /// <summary>
    /// Throttle control. Its value is copied to plane.enginePower every frame in Takeoff and Fly,
    /// and onValueChanged forwards to the plane only while a phase has added the listener.
    /// </summary>
    [SerializeField] private Slider engineSlider;
    [SerializeField] private GameObject joystick;
    [SerializeField] private DashSlider speedSlider;
    [SerializeField] private Text speedText;
    [SerializeField] private Image takeoffSpeedFill;
    [SerializeField] private DashSlider altSlider;
    [SerializeField] private Text altText;
    [SerializeField] private GameObject openCargoButton;
    [SerializeField] private GameObject closeCargoButton;
    [Space]
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject winPanel;
    public Text winText;
    [SerializeField] private GameObject losePanel;
    public GameObject breakCarPanel;
    public GameObject breakAirPlanePanel;
    [SerializeField] private LevelLoader loader;

    //Геймплей
    [Header("Objects")]
    [SerializeField] private GameObject[] airPlanePrefabs;
    /// <summary>
    /// Indexed by mission.startPointIndex and mission.finishPointIndex, which come from
    /// PlayerPrefs.
    /// </summary>
    [SerializeField] private Airport[] airports;
    [Space]
    [SerializeField] private Waypoint waypoint;
    [SerializeField] private Arrow arrow;
    //Чекпоинты между аэропортами
    [Header("Чекпоинты между аэропортами")]

    [SerializeField] GameObject[] way01;
    /// <summary>
    /// Ring chains chosen by FindGates from the start and finish pair. way01 runs from airport 0 to
    /// airport 1, way10 runs back, and so on for the other arrays.
    /// </summary>
    [SerializeField] GameObject[] way10;

    [SerializeField] GameObject[] way02;
    [SerializeField] GameObject[] way20;

    [SerializeField] GameObject[] way12;
    [SerializeField] GameObject[] way21;

    //Камеры
    [Header("Камеры")]
    [SerializeField] private RCCCarCamera carCamera;
    [SerializeField] private Camera airCamera;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip checkPointClip;
    [SerializeField] private AudioClip crashClip;
    [SerializeField] private AudioClip airplaneDamage;

    [Header("Cars")]
    public GameObject[] carPrefabs;

    /// <summary>
    /// Running total of every AddScore amount in this session, penalties included. The win panel
    /// shows it.
    /// </summary>
    private int reward;
    private int missionId;
    private int missionStart;
    private int missionFinish;
    /// <summary>
    /// Replaced in Start by an instance of the prefab chosen in the shop.
    /// </summary>
    [SerializeField] private AirPlaneController plane;
    private int airPlaneIndex;

    //Настройка
    [Header("Настройка")]
    [SerializeField] private float planeSpeedMin = 100f;
    [SerializeField] private float planeSpeedMod = 10f;
    [SerializeField] private float planeAcceleration = 10f;
    [SerializeField] private float planeFuelMin = 100f;
    [SerializeField] private float planeFuelMod = 10f;

    [Space]
    [SerializeField] private float takeoffSpeed = 200f;
    /// <summary>
    /// minAltitude and maxAltitude map plane height onto the altitude slider. For example, y = 1075
    /// gives (1075 − 150) / 1850 = 0.5.
    /// </summary>
    [SerializeField] private float minAltitude = 150f;
    [SerializeField] private float maxAltitude = 2000f;

    private bool tutorialEnabled = true;

    private GameObject currentCar;
    private Mission mission;

    /// <summary>
    /// Car pose in the plane's local space, recorded when DriveIn ends. It lets DriveOut put the
    /// car back at the same spot relative to the plane after the plane is moved to the finish
    /// spawn.
    /// </summary>
    private Vector3 carPositionInPlane;
    private Vector3 carRotationInPlane;

    /// <summary>
    /// True while the car is inside a destination trigger. Only then do the parking checks run.
    /// </summary>
    private bool missionGoal;

    /// <summary>
    /// Damage counter. The bar shows collisions / 6, and more than 5 opens the break panel.
    /// </summary>
    private int collisions;

    private GameObject[] currentGates;
    /// <summary>
    /// Index of the active ring in currentGates. Only that ring is switched on at a time.
    /// </summary>
    private int currentGateIdx;

    #region State machine

    private StateMachine<GameState> state;
    /// <summary>
    /// Must run before any state is set. Awake calls it, and Start then sets DriveIn.
    /// </summary>
    void InitStateMachine()
    {
        state = new StateMachine<GameState>();

        state.AddState(GameState.None);
        state.AddState(GameState.DriveIn, OnDriveInStart, OnDriveInUpdate, OnDriveInEnd);
        state.AddState(GameState.Takeoff, OnTakeOffStart, OnTakeOffUpdate, OnTakeOffEnd);
        state.AddState(GameState.Fly, OnFlyStart, OnFlyUpdate, OnFlyEnd);
        state.AddState(GameState.Landing, OnLandStart, OnLandUpdate, OnLandEnd);
        state.AddState(GameState.DriveOut, OnDriveOutStart, OnDriveOutUpdate, OnDriveOutEnd);

        state.CurrentState = GameState.None;
    }

    /// <summary>
    /// Set by RestoreCheckpoint just before it changes the state. The Takeoff or Fly start handler
    /// then runs its short branch and clears the flag.
    /// </summary>
    private bool isStateRestoration;

    void ShowTutorial()
    {
        if (!tutorialEnabled)
        {
            return;
        }
        
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so the hint stays on screen while the game is paused.
    /// </summary>
    IEnumerator InfoDriveIn()
    {
        infoPanel.SetActive(true);
        infoPanel.transform.Find("Text").GetComponent<Text>().text = "Take the car to the airplane";
        yield return new WaitForSeconds(7f);
        infoPanel.SetActive(false);
    }

    /// <summary>
    /// Handles are kept so that OnPlaneCrashed can stop these hint coroutines and hide their
    /// panels.
    /// </summary>
    private Coroutine currentInfoTakeOff;
    private Coroutine currentInfoFly;

    void OnDriveInStart()
    {
        ShowTutorial();

        // Copies the indices loaded from PlayerPrefs into the mission object.
        mission.startPointIndex = missionStart;
        mission.finishPointIndex = missionFinish;

        // The start airport shows its runway edge and the finish airport shows its landing zone.
        // Both car destinations stay off until DriveOut.
        airports[mission.startPointIndex].gameObject.SetActive(true);
        airports[mission.startPointIndex].carDestination.SetActive(false);
        airports[mission.startPointIndex].runwayEdge.SetActive(true);
        airports[mission.startPointIndex].landZone.SetActive(false);

        airports[mission.finishPointIndex].gameObject.SetActive(true);
        airports[mission.finishPointIndex].carDestination.SetActive(false);
        airports[mission.finishPointIndex].runwayEdge.SetActive(false);
        airports[mission.finishPointIndex].landZone.SetActive(true);

        // The returned object becomes currentCar. The four callbacks registered on its Car
        // component are removed in OnDriveInEnd.
        currentCar = airports[mission.startPointIndex].GetRandomPosition(carPrefabs);
        currentCar.GetComponent<Car>().RegisterEnterDestinationCallback(OnCarMovedInDestination);
        currentCar.GetComponent<Car>().RegisterExitDestinationCallback(OnCarMovedOutDestination);
        currentCar.GetComponent<Car>().RegisterCollisionCallback(OnCarCollision);
        currentCar.GetComponent<Car>().RegisterWaterCollisionCallback(OnCarWaterCollision);

        
        
        // The plane waits at the start spawn with its cargo point active so the car can reach it.
        plane.Place(airports[mission.startPointIndex].planeSpawn.transform);
        plane.cargoPoint.SetActive(true);
       
        currentCar.GetComponent<Car>().Activate(true, carCamera);

        airCamera.gameObject.SetActive(false);
        carCamera.gameObject.SetActive(true);

        mainPanel.SetActive(true);
        airControlPanel.SetActive(false);
        carControlPanel.SetActive(true);
        

        // The arrow guides the car toward the plane's waypoint holder.
        arrow.Activate(plane.waypointHolder, currentCar.transform, plane.spawnHeight);

        missionGoal = false;

        // Resets damage for the new mission.
        collisions = 0;
        damageBar.Value = 0;

        // Restores normal time in case a previous screen left the game paused.
        SetPause(false);
    }

    void OnDriveInUpdate()
    {

        if (missionGoal)
        {
            float angle = Vector3.Angle(Arrow.Instance.ParringSguare.transform.forward, currentCar.transform.forward);
            float distance = Vector3.Distance(Arrow.Instance.ParringSguare.transform.position, currentCar.transform.position);           
            // Parking succeeds below 0.4 speed within 2 units of the square, and not while paused,
            // for example behind the break-car panel. The computed angle is not part of the check.
            if (currentCar.GetComponent<RCCCarControllerV2>().speed < 0.4f && distance < 2 && Time.timeScale != 0f)
            {               
                infoPanel.SetActive(false);
                // Setting the state runs OnDriveInEnd and then OnTakeOffStart.
                AdsManager.Instance.Show("missiontrigger1");
                state.CurrentState = GameState.Takeoff;
            }
        }     
    }

    /// <summary>
    /// Removes the car callbacks, hides the car and records its pose relative to the plane.
    /// </summary>
    void OnDriveInEnd()
    {
        currentCar.GetComponent<Car>().UnregisterEnterDestinationCallback(OnCarMovedInDestination);
        currentCar.GetComponent<Car>().UnregisterExitDestinationCallback(OnCarMovedOutDestination);
        currentCar.GetComponent<Car>().UnregisterCollisionCallback(OnCarCollision);
        currentCar.GetComponent<Car>().UnregisterWaterCollisionCallback(OnCarWaterCollision);
        plane.cargoPoint.SetActive(false);

        currentCar.GetComponent<Car>().Activate(false, null);
        currentCar.SetActive(false);

        // The car is already inactive, but its transform still holds the parked pose.
        carPositionInPlane = plane.transform.InverseTransformPoint(currentCar.transform.position);
        carRotationInPlane = plane.transform.InverseTransformDirection(currentCar.transform.forward);

        waypoint.Deactivate();
        arrow.Deactivate();
    }

    IEnumerator InfoTakeoff()
    {
        // The hint shows only when missionId is 0.
        if(missionId == 0)
        {
            infoPanel.SetActive(true);
            infoPanel.transform.Find("Text").GetComponent<Text>().text = "Full throttle to gain speed";
            yield return new WaitForSeconds(7f);
            infoPanel.SetActive(false);
        }
    }

    void OnTakeOffStart()
    {
        // The restore branch skips the score, the camera setup and the memorizing. It also skips
        // the crash and damage callbacks, which stay registered because only OnLandEnd removes
        // them.
        if (isStateRestoration)
        {
            mainPanel.SetActive(true);
            airControlPanel.SetActive(true);
            carControlPanel.SetActive(false);

            joystick.SetActive(false);

            altSlider.gameObject.SetActive(false);

            plane.SetTakeOffReady();

            engineSlider.onValueChanged.AddListener(plane.OnEngineSliderChanged);

            plane.RegisterReachedRunwayEdgeCallback(OnPlaneReachedRunwayEnd);

            speedSlider.gameObject.SetActive(true);
            engineSlider.gameObject.SetActive(true);

            currentInfoTakeOff = StartCoroutine(InfoTakeoff());

            groupExposeGear.SetActive(false);
            groupRetractGear.SetActive(false);

            isStateRestoration = false;
            return;
        }

        // Ten points for loading the car.
        AddScore(10);

        airCamera.gameObject.SetActive(true);
        carCamera.gameObject.SetActive(false);

        mainPanel.SetActive(true);
        airControlPanel.SetActive(true);
        carControlPanel.SetActive(false);

        // This listener is removed in OnTakeOffEnd. The slider stays hidden until
        // OnCloseCargoButton shows it.
        engineSlider.onValueChanged.AddListener(plane.OnEngineSliderChanged);
        engineSlider.gameObject.SetActive(false);
        // Marks the part of the speed bar above takeoff speed. For example, a maxSpeed of 250 with
        // a takeoffSpeed of 200 gives (250 − 200) / 250 = 0.2.
        takeoffSpeedFill.fillAmount = (plane.maxSpeed - takeoffSpeed) / plane.maxSpeed;

        joystick.SetActive(false);

        altSlider.gameObject.SetActive(false);
        openCargoButton.SetActive(false);
        closeCargoButton.SetActive(true);

        plane.SetTakeOffReady();

        SmoothFollowCSharp _smoothFollowCSharp = airCamera.GetComponent<SmoothFollowCSharp>();
        _smoothFollowCSharp.target = plane.cameraPivot;
        // ShakeUpdate is hooked to the camera here but returns early outside Fly.
        _smoothFollowCSharp.ApplyShake += ShakeUpdate;

        plane.RegisterReachedRunwayEdgeCallback(OnPlaneReachedRunwayEnd);
        plane.RegisterCrashedCallback(OnPlaneCrashed);

        // Plane damage uses the car's handler, so it shares the collision counter, the damage bar
        // and the break panel.
        plane.RegisterDamagedCallback(OnCarCollision);

        infoPanel.SetActive(true);
        infoPanel.transform.Find("Text").GetComponent<Text>().text = "Close the cargo bay";

        // The first checkpoint is recorded here, with the state set to Takeoff.
        MemorizeCheckpoint();
    }

    void OnTakeOffUpdate()
    {
        speedSlider.sliderValue = plane.speed / plane.maxSpeed;
        speedText.text = ((int)plane.speed).ToString();

        fuelBar.Value = plane.fuel / plane.maxFuel;

        plane.enginePower = engineSlider.value;

        // One of two routes to Fly. The other is the runway-end callback.
        if (plane.speed >= takeoffSpeed)
        {
            state.CurrentState = GameState.Fly;
        }
    }

    void OnTakeOffEnd()
    {
        engineSlider.onValueChanged.RemoveListener(plane.OnEngineSliderChanged);

        plane.UnregisterReachedRunwayEdgeCallback(OnPlaneReachedRunwayEnd);
    }

    IEnumerator InfoFly()
    {
        if(missionId == 0)
        {
            airHelpPanel.SetActive(true);
            infoPanel.SetActive(true);
            infoPanel.transform.Find("Text").GetComponent<Text>().text = "Carefully raise altitude\nFly through rings to gain gold";
            yield return new WaitForSeconds(8f);
            infoPanel.SetActive(false);
            airHelpPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The restore branch re-adds the listeners, points the waypoint at the landing spot and
    /// re-registers the crash and damage callbacks. It keeps currentGates and currentGateIdx as
    /// they were.
    /// </summary>
    void OnFlyStart()
    {
        if (isStateRestoration)
        {

            engineSlider.gameObject.SetActive(true);
            engineSlider.onValueChanged.AddListener(plane.OnEngineSliderChanged);

            plane.RegisterLandedCallback(OnPlaneLanded);

            altSlider.gameObject.SetActive(true);
            joystick.SetActive(true);

            plane.SetFlyReady();
            waypoint.Activate(airports[mission.finishPointIndex].arrowPlaceLanding, plane.transform);
            airports[mission.finishPointIndex].landZone.SetActive(true);

            plane.RegisterCrashedCallback(OnPlaneCrashed);
            plane.RegisterDamagedCallback(OnCarCollision);

            isStateRestoration = false;
            return;
        }

        engineSlider.onValueChanged.AddListener(plane.OnEngineSliderChanged);

        plane.RegisterLandedCallback(OnPlaneLanded);

        altSlider.gameObject.SetActive(true);
        joystick.SetActive(true);

        plane.SetFlyReady();

        // Cleared first so that a failed lookup in FindGates shows up as null.
        currentGates = null;
        FindGates();

        // If the start and finish pair has no ring chain, an error is logged and no ring callbacks
        // are registered.
        if (currentGates == null)
        {
            Debug.LogError("Не найден путь из колец!");
        }
        else
        {
            currentGateIdx = 0;
            currentGates[0].SetActive(true);
            // Every ring event both advances the gates and records a checkpoint, so a restore
            // resumes from the last ring handled.
            plane.RegisterMissedRingCallback(OnMissedRing);
            plane.RegisterPassedRingCallback(OnPassedRing);
            plane.RegisterMissedRingCallback(MemorizeCheckpoint);
            plane.RegisterPassedRingCallback(MemorizeCheckpoint);
        }

        currentInfoFly = StartCoroutine(InfoFly());
    }

    void OnFlyUpdate()
    {
        speedSlider.sliderValue = plane.speed / plane.maxSpeed;
        speedText.text = ((int)plane.speed).ToString();

        // Relative altitude: 0 at minAltitude and 1 at maxAltitude.
        altSlider.sliderValue = (plane.transform.position.y - minAltitude) / (maxAltitude - minAltitude);
        altText.text = ((int)(plane.transform.position.y - minAltitude)).ToString();

        fuelBar.Value = plane.fuel / plane.maxFuel;

        // The expose button shows only after the last ring, with the gear up and the plane below
        // the landingGearLimit height.
        groupExposeGear.SetActive(isGoingToLand && gearController.retracted && plane.transform.position.y < landingGearLimit.position.y);
        // The retract button shows only until the first retraction, and only while the gear is
        // down.
        groupRetractGear.SetActive(!everRetracted && !gearController.retracted);

        // With no fuel left the engine is forced to zero, whatever the slider says.
        if (plane.fuel <= 0)
        {
            plane.enginePower = 0;
        }
        else
        {
            plane.enginePower = engineSlider.value;
        }
    }

    void OnFlyEnd()
    {
        engineSlider.onValueChanged.RemoveListener(plane.OnEngineSliderChanged);

        plane.UnregisterLandedCallback(OnPlaneLanded);

        altSlider.gameObject.SetActive(false);

        plane.UnregisterMissedRingCallback(OnMissedRing);
        plane.UnregisterPassedRingCallback(OnPassedRing);
    }

    void OnLandStart()
    {
        groupExposeGear.SetActive(false);
        groupRetractGear.SetActive(false);        

        // Touching down with the gear retracted counts as a crash. The state stays Landing and the
        // break panel opens.
        if (gearController.retracted)
        {
            OnPlaneCrashed();
            return;
        }

        // Sixty points for a landing with the gear down.
        AddScore(60);

        plane.SetLandReady();
        altSlider.gameObject.SetActive(false);
        engineSlider.gameObject.SetActive(false);

        waypoint.Deactivate();
    }

    void OnLandUpdate()
    {
        speedSlider.sliderValue = plane.speed / plane.maxSpeed;
        speedText.text = ((int)plane.speed).ToString();

        // Each frame, y closes the fraction deltaTime × 4 of the gap to spawn height + spawnHeight
        // + 0.1. At 60 fps that is about 6.7% per frame.
        float delta = 0.1f;
        plane.transform.position = new Vector3(
            plane.transform.position.x,
            Mathf.Lerp(
                plane.transform.position.y,
                airports[mission.finishPointIndex].planeSpawn.transform.position.y + plane.spawnHeight + delta,
                Time.deltaTime * 4),
            plane.transform.position.z
            );
        // Pitch and roll ease toward 0 at twice that rate, and yaw is kept.
        plane.transform.rotation = Quaternion.Euler(
            Mathf.LerpAngle(
                plane.transform.rotation.eulerAngles.x,
                0,
                Time.deltaTime * 8
                ),
            plane.transform.rotation.eulerAngles.y,
            Mathf.LerpAngle(
                plane.transform.rotation.eulerAngles.z,
                0,
                Time.deltaTime * 8
                )
            );

        // Once stopped, the car can drive out only with the cargo open. Otherwise a prompt and the
        // open button appear, and the check passes on a later frame once the cargo is opened.
        if (plane.speed <= 0)
        {
            if (!plane.cargoClosed)
            {
                infoPanel.SetActive(false);
                state.CurrentState = GameState.DriveOut;
            }
            else
            {
                infoPanel.SetActive(true);
                infoPanel.transform.Find("Text").GetComponent<Text>().text = "Open the cargo bay";
                openCargoButton.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Drops the crash and damage callbacks that were registered at takeoff, then shows an ad.
    /// </summary>
    void OnLandEnd()
    {
        airports[mission.finishPointIndex].landZone.SetActive(false);
        plane.UnregisterCrashedCallback(OnPlaneCrashed);
        plane.UnregisterDamagedCallback(OnCarCollision);

        AdsManager.Instance.Show("missiontrigger1");
    }

    IEnumerator InfoDriveOut()
    {
        infoPanel.SetActive(true);
        infoPanel.transform.Find("Text").GetComponent<Text>().text = "Take the car to the parking lot";
        yield return new WaitForSeconds(7f);
        infoPanel.SetActive(false);
    }

    void OnDriveOutStart()
    {
        mainPanel.SetActive(true);
        airControlPanel.SetActive(false);
        carControlPanel.SetActive(true);

        airports[mission.finishPointIndex].carDestination.SetActive(true);

        currentCar.GetComponent<Car>().RegisterEnterDestinationCallback(OnCarMovedInDestination);
        currentCar.GetComponent<Car>().RegisterExitDestinationCallback(OnCarMovedOutDestination);
        currentCar.GetComponent<Car>().RegisterCollisionCallback(OnCarCollision);
        currentCar.GetComponent<Car>().RegisterWaterCollisionCallback(OnCarWaterCollision);

        
        
        // The plane is moved to the finish spawn first, so the car's saved local pose maps into
        // the new position.
        plane.Place(airports[mission.finishPointIndex].planeSpawn.transform);
        currentCar.transform.position = plane.transform.TransformPoint(carPositionInPlane);
        currentCar.transform.forward = plane.transform.TransformVector(carRotationInPlane);

        currentCar.SetActive(true);
        currentCar.GetComponent<Car>().Activate(true, carCamera);

        airCamera.gameObject.SetActive(false);
        carCamera.gameObject.SetActive(true);

        // The camera starts out facing against the car's forward direction.
        carCamera.transform.rotation = Quaternion.LookRotation(-currentCar.transform.forward, Vector3.up);

        mainPanel.SetActive(true);
        airControlPanel.SetActive(false);
        carControlPanel.SetActive(true);

        missionGoal = false;

        // The arrow points to the parking place, with a height offset of 0.
        arrow.Activate(airports[mission.finishPointIndex].arrowPlaceCarParking, currentCar.transform, 0);
        StartCoroutine(InfoDriveOut());
    }

    void OnDriveOutUpdate()
    {
        if (missionGoal)
        {
            float angle = Vector3.Angle(Arrow.Instance.ParringSguare.transform.forward, currentCar.transform.forward);
            float distance = Vector3.Distance(Arrow.Instance.ParringSguare.transform.position, currentCar.transform.position);
            // Same parking rule as in DriveIn. Here success ends the mission.
            if (currentCar.GetComponent<RCCCarControllerV2>().speed < 0.4f && distance < 2 && Time.timeScale != 0f)
            {
                EndGameWin();
            }
        }
    }

    /// <summary>
    /// Also reached from WinStateRoutine. Setting None at the end runs OnDriveOutEnd.
    /// </summary>
    void EndGameWin()
    {
        // Ten points for parking. The reward total shown below includes them.
        AddScore(10);
        SetPause(true);
        infoPanel.SetActive(false);
        carControlPanel.SetActive(false);
        mainPanel.SetActive(false);
        winPanel.SetActive(true);
        winText.text = reward.ToString();

        SaveMissionPassed();

        AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.WinWindow);
        AnalyticsWizard.Instance.WinLevel(-1);
        AdsManager.Instance.Show("win");

        state.CurrentState = GameState.None;
    }

    void OnDriveOutEnd()
    {
        currentCar.GetComponent<Car>().UnregisterEnterDestinationCallback(OnCarMovedInDestination);
        currentCar.GetComponent<Car>().UnregisterExitDestinationCallback(OnCarMovedOutDestination);
        currentCar.GetComponent<Car>().UnregisterCollisionCallback(OnCarCollision);
        currentCar.GetComponent<Car>().UnregisterWaterCollisionCallback(OnCarWaterCollision);

        waypoint.Deactivate();
        arrow.Deactivate();
    }

    #endregion

    #region PlayerPrefs

    /// <summary>
    /// Defaults when a key is missing: tutorial on, mission 0, start airport 0, finish airport 1.
    /// </summary>
    void LoadPlayerPrefs()
    {
        tutorialEnabled = PlayerPrefs.GetInt("Tutorial", 1) == 1;

        ShopController.LoadScore();

        airPlaneIndex = ShopController.LoadCurrentPlaneIdx();
        missionId = PlayerPrefs.GetInt("Mission", 0);
        missionStart = PlayerPrefs.GetInt("Mission_Start", 0);
        missionFinish = PlayerPrefs.GetInt("Mission_Finish", 1);
    }

    void SavePlayerPrefs()
    {
        // Only the tutorial flag is written here. Scores are handled by ShopController.
        PlayerPrefs.SetInt("Tutorial", tutorialEnabled ? 1 : 0);
    }

    void SaveMissionPassed()
    {
        // Stores 0 as the mission index.
        PlayerPrefs.SetInt("Mission", 0);
    }
    #endregion

    #region Unity callbacks

    private void Awake()
    {
        // Runs before Start sets the first state.
        InitStateMachine();

        AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.Levels);

        // The OnWinLevel subscription is removed in OnDestroy.
        LevelEvents.OnWinLevel += WinState;
        landingGearLimit.gameObject.SetActive(false);
        noTurbulenceLevel.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        LevelEvents.OnWinLevel -= WinState;
    }

    void Start()
    {
        // All airports start hidden, and OnDriveInStart re-enables the two the mission uses.
        foreach (var a in airports)
        {
            a.gameObject.SetActive(false);
        }

        // The mission object is sized by the airport count.
        mission = new Mission(airports.Length);
        missionInfo.gameObject.SetActive(true);
        missionInfo.GetComponent<LevelController>().GenerateMissionContr();

        LoadPlayerPrefs();
        scoresText1.text = ShopController.Scores.ToString();
        scoresText2.text = ShopController.Scores.ToString();

        // The plane is created hidden from the shop's current plane index.
        plane = Instantiate<GameObject>(airPlanePrefabs[airPlaneIndex]).GetComponent<AirPlaneController>();
        plane.gameObject.SetActive(false);

        gearController = plane.GetComponent<LandingGearController>();

        float speed;
        float fuel;
        float prestige;
        ShopController.LoadPlaneParameters(airPlaneIndex, out speed, out fuel, out prestige);
        // For example, speed level 2 and fuel level 3 give a max speed of 100 + 20 = 120 and a
        // fuel of 100 + 30 = 130 with the default settings.
        plane.Init(planeSpeedMin + planeSpeedMod * speed, planeFuelMin + planeFuelMod * fuel, prestige, takeoffSpeed, planeAcceleration);
        
        // Entering DriveIn runs OnDriveInStart, which assigns currentCar, so the next line depends
        // on this order.
        state.CurrentState = GameState.DriveIn;

        // Car input stays off until CloseLevelWinwons is called.
        currentCar.GetComponent<RCCCarControllerV2>().canControl = false;
    }

    void Update()
    {
        state.Update();
    }

    void WinState()
    {
        StartCoroutine(WinStateRoutine());
    }

    /// <summary>
    /// Waits one frame, then advances exactly one phase. None has no case and does nothing.
    /// </summary>
    IEnumerator WinStateRoutine()
    {
        yield return null;

        switch (state.CurrentState)
        {
            case GameState.DriveIn:
                // The cargo collider is switched off before the jump to Takeoff.
                plane.cargoCollider.SetActive(false);
                state.CurrentState = GameState.Takeoff;
                break;
            case GameState.Takeoff:
                // Passes through Fly for one frame so that its start handler runs before Landing.
                state.CurrentState = GameState.Fly;
                yield return null;
                state.CurrentState = GameState.Landing;
                break;
            case GameState.Fly:
                state.CurrentState = GameState.Landing;
                break;
            case GameState.Landing:
                state.CurrentState = GameState.DriveOut;
                break;
            case GameState.DriveOut:
                EndGameWin();
                break;
        }
    }

    void ShakeUpdate()
    {
        if (state.CurrentState != GameState.Fly)
        {
            return;
        }

        // Turbulence strength from the plane's height between the two marker heights.
        float ratio = gearController.GetTurbulence(noTurbulenceLevel.position.y, 2 * landingGearLimit.position.y);

        // Below 0.001 the shake state is zeroed and no offset is applied.
        if (ratio < 0.001)
        {
            previousChaosLimit = Vector3.zero;
            targetChaosLimit = Vector3.zero;
            turbulenceChaos = Vector3.zero;
            return;
        }

        // A new target is picked once the current one is reached or the blend is complete. It
        // points in a random x/y direction with length deltaShakeRadius.
        if (targetChaosLimit == turbulenceChaos || shakeParam >= 1)
        {
            previousChaosLimit = targetChaosLimit;
            targetChaosLimit = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized * deltaShakeRadius;
            shakeParam = 0;
        }

        // For example, a ratio of 0.5 at 60 fps adds about 0.083 per frame, so the camera reaches
        // each target in about 12 frames.
        shakeParam += 10 * ratio * Time.deltaTime;
        // Scaled by timeScale, so the offset is zero while paused.
        turbulenceChaos = Time.timeScale * Vector3.Lerp(previousChaosLimit, targetChaosLimit, shakeParam);
        // The offset is added to the camera's current local rotation on every call.
        airCamera.transform.localRotation = Quaternion.Euler(airCamera.transform.localRotation.eulerAngles + turbulenceChaos);
    }
    #endregion
    #region Gameplay

    /// <summary>
    /// UI handler. Retracting also sets everRetracted, which exposing never clears.
    /// </summary>
    public void GearRetract()
    {
        gearController.retracted = true;
        everRetracted = true;
    }

    public void GearExpose()
    {
        gearController.retracted = false;
    }

    void SetFog(bool active, float start = 400f, float end = 600f)
    {
    }

    /// <summary>
    /// Turns on the car input that Start disabled, then shows the drive-in hint.
    /// </summary>
    public void CloseLevelWinwons()
    {
        AnalyticsWizard.Instance.StartLevel(1, -1);
        currentCar.GetComponent<RCCCarControllerV2>().canControl = true;
        StartCoroutine(InfoDriveIn());
    }

    /// <summary>
    /// Covers the six ordered pairs of airports 0, 1 and 2. Any other pair leaves currentGates
    /// unchanged.
    /// </summary>
    void FindGates()
    {
        if (mission.startPointIndex == 0 && mission.finishPointIndex == 1)
        {
            currentGates = way01;
        }
        else if (mission.startPointIndex == 1 && mission.finishPointIndex == 0)
        {
            currentGates = way10;
        }
        else if (mission.startPointIndex == 0 && mission.finishPointIndex == 2)
        {
            currentGates = way02;
        }
        else if (mission.startPointIndex == 2 && mission.finishPointIndex == 0)
        {
            currentGates = way20;
        }
        else if (mission.startPointIndex == 1 && mission.finishPointIndex == 2)
        {
            currentGates = way12;
        }
        else if (mission.startPointIndex == 2 && mission.finishPointIndex == 1)
        {
            currentGates = way21;
        }
    }

    /// <summary>
    /// Updates both the session reward and the shop total, so penalties lower both.
    /// </summary>
    void AddScore(int amount)
    {
        reward += amount;
        ShopController.Scores += amount;

        scoresText1.text = ShopController.Scores.ToString();
        scoresText2.text = ShopController.Scores.ToString();

        // Only gains play the checkpoint sound, and only if nothing is already playing.
        if (amount > 0)
        {
            if (!audioSource.isPlaying)
            {
                audioSource.clip = checkPointClip;
                audioSource.Play();
            }
        }
    }

    void OnCarMovedInDestination()
    {
        // Arms the parking check in OnDriveInUpdate and OnDriveOutUpdate.
        missionGoal = true;
        infoPanel.SetActive(true);
        infoPanel.transform.Find("Text").GetComponent<Text>().text = "Stop the car in square";
    }

    void OnCarMovedOutDestination()
    {
        missionGoal = false;
        infoPanel.SetActive(false);
    }

    public void ResetCollisions()
    {
        // A repair sets damage to half (3 / 6 = 0.5), so three more hits exceed 5 again.
        collisions = 3;
        damageBar.Value = collisions / 6f;

        SetPause(false);

        // The controls of the phase come back: the car's while driving, the plane's otherwise.
        bool driving = state.CurrentState == GameState.DriveIn || state.CurrentState == GameState.DriveOut;
        mainPanel.SetActive(true);
        carControlPanel.SetActive(driving);
        airControlPanel.SetActive(!driving);
        breakCarPanel.SetActive(false);
    }

    /// <summary>
    /// UI handler for the plane break panel. It rolls back to the last snapshot and resumes play.
    /// </summary>
    public void ResetAirplaneToCheckpoint()
    {
        RestoreCheckpoint();

        SetPause(false);

        mainPanel.SetActive(true);
        airControlPanel.SetActive(true);
        breakAirPlanePanel.SetActive(false);
    }

    void OnCarCollision()
    {
        AddScore(-10);

        // For example, the sixth hit makes collisions 6, which is more than 5.
        collisions++;
        damageBar.Value = collisions / 6f;
        if (collisions > 5)
        {
            SavePlayerPrefs();

            SetPause(true);

            mainPanel.SetActive(false);
            airControlPanel.SetActive(false);
            carControlPanel.SetActive(false);
            breakCarPanel.SetActive(true);

            AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.LoseWindow);

            // The lose ad is shown only for breakdowns during the car phases.
            if (state.CurrentState == GameState.DriveIn || state.CurrentState == GameState.DriveOut)
            {
                AdsManager.Instance.Show("lose");
            }
        }

        // The crash sound plays in Takeoff and Landing only, whether or not the limit was reached.
        if (state.CurrentState == GameState.Takeoff || state.CurrentState == GameState.Landing)
        {
            audioSource.clip = crashClip;
            audioSource.Play();
        }
    }
    /// <summary>
    /// Water ends the mission at once with a full damage bar and the lose panel.
    /// </summary>
    void OnCarWaterCollision()
    {
        AddScore(-10);

        damageBar.Value = 1;

        SavePlayerPrefs();

        SetPause(true);

        mainPanel.SetActive(false);
        airControlPanel.SetActive(false);
        carControlPanel.SetActive(false);
        losePanel.SetActive(true);
        AnalyticsWizard.Instance.LoseLevel(-1);
        AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.LoseWindow);

        AdsManager.Instance.Show("lose");
    }

    /// <summary>
    /// Plane callback. It switches to Fly.
    /// </summary>
    void OnPlaneReachedRunwayEnd()
    {
        state.CurrentState = GameState.Fly;
    }

    /// <summary>
    /// Plane callback. It starts Landing.
    /// </summary>
    void OnPlaneLanded()
    {
        state.CurrentState = GameState.Landing;
    }

    void OnPlaneCrashed()
    {
        SavePlayerPrefs();

        SetPause(true);

        breakAirPlanePanel.SetActive(true);

        // Disabling the component stops the plane's own updates. RestoreCheckpoint turns it back
        // on.
        plane.enabled = false;

        // Stops any running hint coroutines so their panels do not stay over the break panel.
        if (currentInfoTakeOff != null)
        {
            StopCoroutine(currentInfoTakeOff);
            infoPanel.SetActive(false);
        }

        if (currentInfoFly != null)
        {
            StopCoroutine(currentInfoFly);
            infoPanel.SetActive(false);
            airHelpPanel.SetActive(false);
        }


        audioSource.clip = crashClip;
        audioSource.Play();

        AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.LoseWindow);
        AdsManager.Instance.Show("lose");

    }

    /// <summary>
    /// Public, and also called from the ring callbacks. Each call replaces the previous snapshot.
    /// </summary>
    public void MemorizeCheckpoint()
    {
        checkpoint = new CheckpointData()
        {
            state = state.CurrentState,
            plane = plane.serialization,
            engineSliderValue = engineSlider.value,
            retracted = gearController.retracted,
            everRetracted = everRetracted
        };
    }

    public void RestoreCheckpoint()
    {
        plane.enabled = true;

        // The state machine is re-entered only when the phase differs, with the flag set so that
        // the start handler takes its short branch.
        if (state.CurrentState != checkpoint.state)
        {
            isStateRestoration = true;

            plane.MakeKinematic(false);

            state.CurrentState = checkpoint.state;
        }

        // The slider, the gear flags and the plane data are applied after any state change. The
        // plane data goes last, after the start handler's SetTakeOffReady or SetFlyReady.
        engineSlider.value = checkpoint.engineSliderValue;
        gearController.retracted = checkpoint.retracted;
        everRetracted = checkpoint.everRetracted;

        plane.Deserialize(checkpoint.plane);
    }

    /// <summary>
    /// A missed ring is hidden and the next one is shown. For example, with 4 rings, handling index
    /// 3 makes the index 4, which is not less than 4, so the landing waypoint appears.
    /// </summary>
    void OnMissedRing()
    {
        currentGates[currentGateIdx].SetActive(false);
        waypoint.Deactivate();

        if (++currentGateIdx < currentGates.Length)
        {
            currentGates[currentGateIdx].SetActive(true);
        }
        else
        {
            isGoingToLand = true;

            waypoint.Activate(airports[mission.finishPointIndex].arrowPlaceLanding, plane.transform);
        }
    }

    /// <summary>
    /// A passed ring advances the same way and adds ten points.
    /// </summary>
    void OnPassedRing()
    {
        OnMissedRing();
        AddScore(10);
    }

    /// <summary>
    /// 0 freezes scaled time and 1 restores it. Other code treats a timeScale of 0 as paused.
    /// </summary>
    public void SetPause(bool pause = true)
    {
        Time.timeScale = pause ? 0f : 1f;
    }

    public void PauseAdsButton()
    {
        AdsManager.Instance.Show("pause");
    }

    public void OnShopButton()
    {
        loader.LoadShop();
    }

    public void OnRestartButton()
    {
        // Reloads the level through the loader with index 1.
        loader.LoadLevel(1);
    }

    public void RefuseRepair()
    {
        // Declining a repair closes both break panels and shows the lose panel.
        breakCarPanel.SetActive(false);
        breakAirPlanePanel.SetActive(false);
        losePanel.SetActive(true);
        AnalyticsWizard.Instance.LoseLevel(-1);
    }

    /// <summary>
    /// Closing the cargo reveals the speed and throttle sliders and starts the takeoff hint.
    /// </summary>
    public void OnCloseCargoButton()
    {
        plane.CloseCargo();
        closeCargoButton.SetActive(false);
        speedSlider.gameObject.SetActive(true);
        engineSlider.gameObject.SetActive(true);

        infoPanel.SetActive(false);
        currentInfoTakeOff = StartCoroutine(InfoTakeoff());
    }

    public void OnOpenCargoButton()
    {
        plane.OpenCargoInstantly();
        openCargoButton.SetActive(false);
    }

    public void OnYawButton(float yaw)
    {
        plane.Yaw(yaw);
    }

    #endregion

    public void OnNextLevelbutton()
    {
        // Loads level index 1, the same call the restart button makes.
        loader.LoadLevel(1);
    }

    #region Turbulence

    /// <summary>
    /// Maximum size, in Euler degrees, of each random shake target.
    /// </summary>
    private const float deltaShakeRadius = 0.3f;

    private Vector3 previousChaosLimit = Vector3.zero;
    private Vector3 targetChaosLimit = Vector3.zero;
    private Vector3 turbulenceChaos = Vector3.zero;
    /// <summary>
    /// Progress from 0 to 1 of the blend from previousChaosLimit to targetChaosLimit.
    /// </summary>
    private float shakeParam;

    #endregion
}
