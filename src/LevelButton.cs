/*
 * Shows one mission entry: on Start it labels itself with missionIdx + 1, so index 0 reads 1, and
 * shows or hides the blocked overlay. A click asks the assigned LevelController to display mission
 * info.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    [SerializeField] private Text text;
    [SerializeField] private GameObject blockedImage;
    [HideInInspector] public LevelController lc;
    [HideInInspector] public int missionIdx;
    [HideInInspector] public bool blocked;

    private void Start()
    {
        int missionNum = missionIdx + 1;
        text.text = missionNum.ToString();
        blockedImage.SetActive(blocked);
    }

    public void OnButtonClicked()
    {
        lc.MissionLoad();
    }

}
