using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class showButtonTime : MonoBehaviour
{

    public GameObject buttons;
    public float timeWait;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Buttons are hidden on every enable and shown again after timeWait seconds.
    /// </summary>
    void OnEnable()
    {
        buttons.SetActive(false);
        StartCoroutine(ShowButton());
    }
    // Update is called once per frame
    void Update()
    {
        
    }

    private IEnumerator ShowButton()
    {
        // Real-time waiting keeps counting while Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(timeWait);
        buttons.SetActive(true);
    }
}
