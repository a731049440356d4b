/*
 * Spins this object about its local z axis at rotationSpeed degrees per second, starting from its
 * initial z angle. At zero speed the rotation is left untouched, and the angle drops by 360 once
 * it passes 360.
 */
using UnityEngine;

public class RotorRotator : MonoBehaviour
{
    float angle;

    public float rotationSpeed { get; set; }

    void Start()
    {
        angle = transform.localRotation.eulerAngles.z;
        
    }

    void Update()
    {
        if (rotationSpeed != 0)
        {
            angle += rotationSpeed * Time.deltaTime;
            if (angle > 360) angle -= 360f;

            transform.localRotation = Quaternion.Euler(0, 0, angle);
        }
    }

    
}
