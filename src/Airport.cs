/*
 * Holds scene references for one airport's triggers and waypoint arrow spots, and spawns a random
 * car prefab at a random parking place.
 */
using UnityEngine;

public class Airport : MonoBehaviour
{
    [Header("Триггеры")]
	public GameObject planeSpawn;
    public GameObject runwayEdge;
    public GameObject landZone;
    [Header("Место для стрелки-вэйпоинта")]
    public Transform arrowPlaceLanding;
	public Transform arrowPlaceCarParking;

    [Header("Автостоянки")]
	[SerializeField]
	private Transform[] carPlaces;
	public GameObject carDestination;

	public GameObject GetRandomPosition(GameObject[] carPrefabs)
	{
		// Both arrays must be non-empty; with zero length, index 0 is out of range.
		int r = Random.Range(0, carPlaces.Length);
		return Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)], carPlaces[r].transform.position, carPlaces[r].transform.rotation);
	}
}
