/*
 * Drives a loading screen on this GameObject. Real scene loads fill a child SimpleBar from the
 * async load progress, while FakeStartLoading and FakeEndLoading animate the same bar with no load
 * behind it. LoadLevel and LoadShop activate the object and start LoadRoutine, and LoadShop also
 * sets the StartByShopInMenu flag and loads build index 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
    /// <summary>
    /// Kept so FakeEndLoading can stop the running fake animation before it plays the end sequence.
    /// </summary>
    private Coroutine fakeStartRoutine;

    public void LoadLevel(int level)
    {
        gameObject.SetActive(true);
        StartCoroutine(LoadRoutine(level));
    }

    public void LoadShop()
    {
        gameObject.SetActive(true);
        PlayerPrefs.SetInt("StartByShopInMenu", 1);
        StartCoroutine(LoadRoutine(0));
    }

    public void FakeStartLoading()
    {
        fakeStartRoutine = StartCoroutine(FakeStart());
    }

    public void FakeEndLoading()
    {
        if (fakeStartRoutine != null)
            StopCoroutine(fakeStartRoutine);
        StartCoroutine(FakeEnd());
    }

    IEnumerator FakeStart()
    {
        yield return null;

        SimpleBar bar = GetComponentInChildren<SimpleBar>();
        if (bar != null)
        {
            // First phase: random jumps of 0.03 to 0.18 every 0.5 to 1 second until the bar is at
            // least half full.
            while (bar.Value < 0.5f)
            {
                bar.Value += Random.Range(0.03f, 0.18f);

                yield return new WaitForSeconds(Random.Range(0.5f, 1));
            }

            while (bar.Value < 0.9f)
            {
                // Each step adds the remaining gap to 0.9 divided by 1.7 to 3, so the bar
                // approaches 0.9 without passing it. From 0.6 with a divisor of 2 it moves to
                // 0.75, then by less each time.
                bar.Value += (0.9f - bar.Value) / Random.Range(1.7f, 3f);

                yield return new WaitForSeconds(Random.Range(0.7f, 1.2f));
            }
        }
    }
    IEnumerator FakeEnd()
    {

        SimpleBar bar = GetComponentInChildren<SimpleBar>();
        if (bar != null)
        {
            bar.Value = Random.Range(0.8f, 0.95f);

            yield return new WaitForSeconds(Random.Range(0.1f, 0.2f));

            bar.Value = 1;

            yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
        }

        gameObject.SetActive(false);
    }

    IEnumerator LoadRoutine(int level)
    {
        SimpleBar bar = GetComponentInChildren<SimpleBar>();
        bar.Value = 0;

        yield return null;
        yield return null;

        // Game time stays frozen while the scene loads and is set back to 1 once progress reaches
        // 0.9.
        Time.timeScale = 0;

        AsyncOperation load = SceneManager.LoadSceneAsync(level);

        

        // Unity's async load progress rises to 0.9 during loading, so dividing by 0.9 maps it onto
        // a full bar: progress 0.45 shows as 0.5.
        while (load.progress < 0.9f)
        {
            if (bar != null)
                bar.Value = load.progress / 0.9f;

            yield return new WaitForEndOfFrame();
        }

        bar.Value = 1;
        Time.timeScale = 1;
    }
}
