/*
 * Generates a random flight between three airports, stores its start and finish indices in
 * PlayerPrefs, and builds a rich-text summary of the route and reward. GenerateMissionContr writes
 * that summary into missionInfo and then calls MissionLoad. MissionLoad only copies missionInfo to
 * the info text, and Start calls it once so the panel shows whatever summary is already held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;



public class LevelController : MonoBehaviour
{
    [SerializeField] private GameObject buttonPrefab;
    [SerializeField] private Transform container;
    [SerializeField] private Text info;
    [SerializeField] private GameObject playButton;
    [SerializeField] private int missionsNum = 5;
    private int currentIdx;
    private int lastDone;
    private string missionInfo;



    private void Awake()
    {
    }

    void Start()
    {
        MissionLoad();
    }

    public void GenerateMissionContr()
    {
        // Three airports match the three entries in Mission.airportNames, so both generated
        // indices stay inside that array.
        Mission mission = new Mission(3);
        PlayerPrefs.SetInt("Missions", 1);
        mission.GenerateMission();
        PlayerPrefs.SetInt("Mission_Start", mission.startPointIndex);
        PlayerPrefs.SetInt("Mission_Finish", mission.finishPointIndex);
        lastDone = -1;
        //Формирование строки с информацией о миссии
        int startP = PlayerPrefs.GetInt("Mission_Start", 0);
        // The values read back are the ones just written, so startP and finP equal the mission's
        // start and finish indices.
        int finP = PlayerPrefs.GetInt("Mission_Finish", 0);
        missionInfo = "Point of departure:\n<color=yellow>" + mission.airportNames[startP] + "</color>\n"
            + "Point of destination:\n<color=yellow>" + mission.airportNames[finP] + "</color>";
        int reward = 150; //Базовый показатель награды
        // The route between airports 0 and 1, in either direction, pays 160. Every other pair
        // keeps the base of 150.
        if ((startP == 0 && finP == 1) || (startP == 1 && finP == 0)) reward = 160;
        missionInfo += "\nMaximum reward: <color=yellow>" + reward + " gold </color>";

        MissionLoad();
        
    }

    public void MissionLoad()
    {
        info.text = missionInfo;
        Debug.Log("Текущая миссия: " + (currentIdx + 1));
    }

}
