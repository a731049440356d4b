/*
 * Moves landing gear parts between authored retracted values and the pose they start in. The
 * controller collects all LandingGear children. Each frame, while the retracted flag differs from
 * the current state, it steps a shared exposure toward 0 or 1 and passes it to every gear's
 * OnGear, where 0 gives the retracted pose and 1 gives the start pose.
 */
using UnityEngine;

public class LandingGear : MonoBehaviour
{
    private Vector3 startRotation;
    private Vector3 startPosition;
    private Vector3 startScale;

    public Vector3 retractedRotation;

    public bool needRetractedPosition;
    public Vector3 retractedPosition;

    public bool needRetractedScale;
    public Vector3 retractedScale;

    private void Start()
    {
        startRotation = transform.localRotation.eulerAngles;

        if(needRetractedPosition)
        {
            startPosition = transform.localPosition;
        }
        if(needRetractedScale)
        {
            startScale = transform.localScale;
        }
    }

    public void OnGear(float exposure)
    {
        transform.localRotation = Quaternion.Euler(Vector3.Lerp(retractedRotation, startRotation, exposure));
        if(needRetractedPosition)
        {
            transform.localPosition = Vector3.Lerp(retractedPosition, startPosition, exposure);
        }
        if(needRetractedScale)
        {
            transform.localScale = Vector3.Lerp(retractedScale, startScale, exposure);
        }
    }
}

public class LandingGearController : MonoBehaviour
{
    /// <summary>
    /// Exposure changes by 2 per second, so a full fold or unfold takes 0.5 s.
    /// </summary>
    private const float EXPOSURE_PER_SECOND = 2;

    private float gearExposure;
    private LandingGear[] allGears;

    public bool retracted;

    private System.Action<float> GearUpdate;

    private void Start()
    {
        // Starting at 1 means the gears begin fully extended, and OnGear is not called until
        // retracted is set.
        gearExposure = 1;
        allGears = GetComponentsInChildren<LandingGear>();

        foreach(LandingGear gear in allGears)
        {
            GearUpdate += gear.OnGear;
        }
    }

    private void Update()
    {
        if (retracted && gearExposure > 0)
        {
            // For example, at 60 fps each frame removes about 0.033, so exposure goes from 1 to 0
            // in about 30 frames.
            gearExposure = Mathf.Clamp01(gearExposure - Time.deltaTime * EXPOSURE_PER_SECOND);
            if (GearUpdate != null) GearUpdate(gearExposure);
        }
        else if (!retracted && gearExposure < 1)
        {
            gearExposure = Mathf.Clamp01(gearExposure + Time.deltaTime * EXPOSURE_PER_SECOND);
            if (GearUpdate != null) GearUpdate(gearExposure);
        }
    }

    public float GetTurbulence(float bottomHeightLimit, float topHeightLimit)
    {
        float currentHeight = Mathf.Max(transform.position.y, bottomHeightLimit);
        // This is zero at or below bottomHeightLimit and grows linearly with height, scaled by
        // exposure. For example, bottom 10, top 50, height 35 and exposure 1 give 25 / 50 = 0.5.
        return gearExposure * ((currentHeight - bottomHeightLimit) / topHeightLimit);
    }
}
