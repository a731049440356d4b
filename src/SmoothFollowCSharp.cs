/*
 * Third-person camera follow run in LateUpdate. Yaw and height are eased toward the target's, then
 * the camera is placed distance units behind the target along the eased yaw, at the eased height.
 * It then turns to look at the target, and ApplyShake is invoked after the pose is set.
 */
using UnityEngine;

public class SmoothFollowCSharp : MonoBehaviour
{
    public Transform target;
    public System.Action ApplyShake;
    public float distance = 10.0f;
    public float height = 5.0f;
    public float heightDamping = 2.0f;
    public float rotationDamping = 3.0f;
    void LateUpdate()
    {
        if (!target)
            return;

        var wantedRotationAngle = target.eulerAngles.y;
        var wantedHeight = target.position.y + height;

        var currentRotationAngle = transform.eulerAngles.y;
        var currentHeight = transform.position.y;

        // The lerp factor is damping times frame time, so rotationDamping 3 at 60 fps closes 5
        // percent of the yaw gap per frame. LerpAngle takes the short way around 360.
        currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, rotationDamping * Time.deltaTime);

        currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);

        var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // Horizontal position follows the target exactly; only yaw and height lag.
        transform.position = target.position;
        transform.position -= currentRotation * Vector3.forward * distance;

        transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);
        transform.LookAt(target);

        ApplyShake();
    }
}
