// Plain stand-in for Realistic Car Controller (a car physics asset, not rebuilt here): the car's
// speed and control flags and its follow camera's target. The host sets the speed and moves the car.
using UnityEngine;

public class RCCCarControllerV2 : MonoBehaviour
{
    public float speed;
    public bool canControl = true;
    public bool mobileController;
    public bool engineRunning;

    public void FreeAllInputs() { }
    public void KillOrStartEngine() => engineRunning = !engineRunning;
}

public class RCCCarCamera : MonoBehaviour
{
    public Transform playerCar;
}
