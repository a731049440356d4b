/*
 * Builds inert display copies of plane prefabs for a menu and shows one at a time with its camera.
 * Start instantiates each prefab under this object, disables its controller, removes its physics
 * components and colliders, sets the rotor speed and hides it. Activate then shows only the plane
 * at the given index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuAirplanes : MonoBehaviour
{
    public GameObject[] camerasForPlanes;
    public GameObject[] orderedPlanesPrefabs;
    private List<GameObject> planes;

    void Start()
    {
        planes = new List<GameObject>(orderedPlanesPrefabs.Length);
        
        foreach(GameObject plane in orderedPlanesPrefabs)
        {
            GameObject planeHolder = Instantiate(plane, transform, false);
            RotorRotator[] rotors = planeHolder.GetComponent<AirPlaneController>().rotors;
            planeHolder.transform.localPosition = Vector3.zero;

            planeHolder.GetComponent<AirPlaneController>().enabled = false;
            Destroy(planeHolder.GetComponent<Rigidbody>());
            planeHolder.GetComponentsInChildren<Collider>().ToList().ForEach(col => Destroy(col));

            planeHolder.SetActive(false);

            foreach(RotorRotator rotor in rotors)
            {
                rotor.rotationSpeed = 150;
            }

            planes.Add(planeHolder);
        }
    }

    public void Activate(int index)
    {
        for(int i = 0; i < planes.Count; i++)
        {
            planes[i].SetActive(index == i);
            // camerasForPlanes needs at least as many entries as there are planes, in the same
            // order.
            camerasForPlanes[i].SetActive(false);
        }
        camerasForPlanes[index].SetActive(true);
    }
}
