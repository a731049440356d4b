/*
 * Shows an object with a HideWhenDistant component when its collider enters this trigger, and
 * hides it again when the collider leaves.
 */
using UnityEngine;

public class DistantObjectsObserver : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        HideWhenDistant observed = other.GetComponent<HideWhenDistant>();
        if(observed)
        {
            observed.Show();
        }
    }
    private void OnTriggerExit(Collider other)
    {
        HideWhenDistant observed = other.GetComponent<HideWhenDistant>();
        if (observed)
        {
            observed.Hide();
        }
    }
}
