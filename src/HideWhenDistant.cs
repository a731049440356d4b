/*
 * Caches each object's child renderers in Awake and turns them all off or on through Hide and
 * Show. Instances add themselves to a static list in Start, which also creates the list and hooks
 * scene changes on first use, and remove themselves in OnDestroy. When the active scene becomes
 * build index 1, every registered object is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

interface IDistant
{
    void Show();
    void Hide();
}

public class HideWhenDistant : MonoBehaviour, IDistant
{
    private Vector3 thisPosition;
    private List<Renderer> thisRenderers;

    private static List<IDistant> allObjects;
    private static bool isInited;

    /// <summary>
    /// Set up once and kept across scene loads; a destroyed object leaves the list.
    /// </summary>
    private static void InitStatic()
    {
        allObjects = new List<IDistant>(5000);
        SceneManager.activeSceneChanged += SceneChanged;
        isInited = true;
    }

    private void Awake()
    {
        thisPosition = transform.position;
        thisRenderers = GetComponentsInChildren<Renderer>().ToList();
    }
    
    private void Start()
    {
        if(!isInited)
        {
            InitStatic();
        }
        allObjects.Add(this);
    }

    private void OnDestroy()
    {
        // The null check covers an object destroyed before any instance ran Start and created the
        // list.
        allObjects?.Remove(this);
    }

    private static void SceneChanged(Scene a, Scene next)
    {
        if(next == SceneManager.GetSceneByBuildIndex(1))
        {
            Debug.Log("<color=red>GAME!</color>");
            allObjects.ForEach(o => o.Hide());
        }
    }

    public void Hide()
    {
        thisRenderers.ForEach(r => r.enabled = false);
    }

    public void Show()
    {
        thisRenderers.ForEach(r => r.enabled = true);
    }
}
