/*
 * Wraps an RCC car controller that stays uncontrollable until Activate. It raises callbacks for
 * entering and leaving a destination, for hard collisions and for water. Light props it drives
 * into get physics and are removed after five seconds.
 */
using UnityEngine;

[RequireComponent(typeof(RCCCarControllerV2))]
public class Car : MonoBehaviour
{
    public float Velocity
    {
        get { return rcc.speed; }
    }

    System.Action cbEnterDestination;
    System.Action cbExitDestination;
    System.Action cbCollision;
    System.Action cbWaterCollision;
    RCCCarControllerV2 rcc;

    [SerializeField]
    private float maxAllowerImpulce = 2000f;

    public void RegisterEnterDestinationCallback(System.Action cb)
    {
        cbEnterDestination += cb;
    }

    public void UnregisterEnterDestinationCallback(System.Action cb)
    {
        cbEnterDestination -= cb;
    }

    public void RegisterExitDestinationCallback(System.Action cb)
    {
        cbExitDestination += cb;
    }

    public void UnregisterExitDestinationCallback(System.Action cb)
    {
        cbExitDestination -= cb;
    }

    public void RegisterCollisionCallback(System.Action cb)
    {
        cbCollision += cb;
    }

    public void UnregisterCollisionCallback(System.Action cb)
    {
        cbCollision -= cb;
    }

    public void RegisterWaterCollisionCallback(System.Action cb)
    {
        cbWaterCollision += cb;
    }

    public void UnregisterWaterCollisionCallback(System.Action cb)
    {
        cbWaterCollision -= cb;
    }


    /// <summary>
    /// The checks are separate ifs, not else-ifs, so one contact can trigger more than one branch.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("Destination"))
        {
            if (cbEnterDestination != null)
                cbEnterDestination();
        }
        if (col.CompareTag("LightProps"))
        {
            // A light rigidbody is added only if the prop has none, so the car can knock it away;
            // the prop is destroyed five seconds later either way.
            if (!col.gameObject.GetComponent<Rigidbody>())
                col.gameObject.AddComponent<Rigidbody>().mass = 0.05f;
            Destroy(col.gameObject, 5f);
        }
        if (col.CompareTag("water"))
        {
            if (cbWaterCollision != null)
                cbWaterCollision();
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.CompareTag("Destination"))
        {
            if (cbExitDestination != null)
                cbExitDestination();
        }
    }

    void OnCollisionEnter(Collision col)
    {
        // Light props never count as a collision, however hard the hit.
        if (!col.gameObject.CompareTag("LightProps"))
        {
	        if (col.impulse.sqrMagnitude > maxAllowerImpulce * maxAllowerImpulce)
	        {
				Debug.Log("Car collision! Impulce: " + (int)col.impulse.magnitude);
		        if (cbCollision != null)
		        {
			        cbCollision();
		        }
			}
		}
    }

    /// <summary>
    /// Both gaining and losing focus clear the car's inputs.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        rcc.FreeAllInputs();
    }

void Awake()
{
    rcc = GetComponent<RCCCarControllerV2>();
    // The car ignores input until Activate(true).
    rcc.canControl = false;
}

public void Activate(bool activate, RCCCarCamera cam)
{
    if (activate)
    {
        // The camera is placed 5 units behind the car, facing the same way.
        cam.transform.position = transform.position - transform.forward * 5;
        cam.transform.rotation = transform.rotation;
        cam.playerCar = transform;
    }

    // KillOrStartEngine runs for both activation and deactivation, and the inputs are cleared each
    // time.
    rcc.KillOrStartEngine();
    rcc.canControl = activate;
    rcc.FreeAllInputs();
    rcc.mobileController = true;
}
}
