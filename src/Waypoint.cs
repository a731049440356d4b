using UnityEngine;

/// <summary>
/// The marker that shows the pilot the landing place: it stands at the target and turns toward the
/// observer while active.
/// </summary>
public class Waypoint : MonoBehaviour
{
    private Transform target;
    private Transform observer;

    public void Activate(Transform target, Transform observer)
    {
        this.target = target;
        this.observer = observer;
        gameObject.SetActive(true);
        LateUpdate();
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        transform.position = target.position;
        transform.LookAt(observer);
    }
}
