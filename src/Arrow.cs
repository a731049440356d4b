using UnityEngine;

/// <summary>
/// Leads the car to where it must stop: the parking square lies at the target, height below it,
/// and the arrow stays with the follower, pointing at the square.
/// </summary>
public class Arrow : MonoBehaviour
{
    public static Arrow Instance { get; private set; }

    public GameObject ParringSguare;
    private Transform follower;

    void Awake()
    {
        Instance = this;
    }

    public void Activate(Transform target, Transform follower, float height)
    {
        this.follower = follower;
        ParringSguare.transform.position = target.position - Vector3.up * height;
        ParringSguare.transform.rotation = target.rotation;
        ParringSguare.SetActive(true);
        gameObject.SetActive(true);
        LateUpdate();
    }

    public void Deactivate()
    {
        ParringSguare.SetActive(false);
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        transform.position = follower.position;
        transform.LookAt(ParringSguare.transform);
    }
}
