/*
 * Awake is empty, so this component does nothing when loaded.
 */
using UnityEngine;

public class GameCenterInit : MonoBehaviour
{
    private void Awake()
    {
    }
}
