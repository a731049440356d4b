/*
 * On Awake, instantiates each listed object and static-batches the copy's hierarchy with
 * StaticBatchingUtility.Combine.
 */
using UnityEngine;

public class WorldInit : MonoBehaviour
{
    [SerializeField] GameObject [] staticObjectsToInit;

    void Awake()
    {
        foreach (var item in staticObjectsToInit)
        {
            StaticBatchingUtility.Combine(Instantiate(item));
        }
    }
}
