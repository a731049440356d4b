/*
 * Keeps this object under the main camera on the horizontal plane while keeping its own height,
 * once at start and then every frame.
 */
using UnityEngine;

public class AnchoredWater : MonoBehaviour
{
    public bool keepFollowingMainCamera = true;

    void Start()
    {
        Update();
    }

    void Update()
    {
        if(keepFollowingMainCamera)
        {
            Vector3 cameraPos = Camera.main.transform.position;
            transform.position = new Vector3(cameraPos.x, transform.position.y, cameraPos.z);
        }
    }
}
