/*
 * Runs the aircraft shop. Awake loads the score and each plane's ownership and upgrade levels from
 * PlayerPrefs, Show redraws the selected plane, and the button handlers browse, buy and upgrade. A
 * successful purchase deducts the price from the static Scores, saves the plane with SavePlane and
 * redraws. A shortfall plays a sound, opens the no-money panel and reports to analytics. Saved
 * planes also carry derived speed and fuel values that LoadPlaneParameters reads back statically.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ShopController : MonoBehaviour
{
    [Header("Planes")] public MenuAirplanes airplanesView;

    /// <summary>
    /// One upgradable stat: val is the base value, and upgradeLevel counts bought upgrades up to
    /// maxLevel.
    /// </summary>
    [Serializable]
    class Parameter
    {
        public int val;
        public int upgradeLevel = 0;
        public int maxLevel = 8;

        /// <summary>
        /// Price grows by 15 per level, so level 0 costs 45 and level 2 costs 75.
        /// </summary>
        public int price { get { return 45 + upgradeLevel * 15; } }
        public bool CanUpgrade()
        {
            return upgradeLevel < maxLevel;
        }
        public void Upgrade()
        {
            if (CanUpgrade())
                upgradeLevel += 1;
        }
    }

    [Serializable]
    class AirPlane
    {
        [Space] public string name = "Unnamed AirPlane";
        public bool owned;
        public int price;
        public Parameter speed;
        public Parameter fuel;
    }
    private int currentPlaneIndex;
    [Header("UI")]
    public GameObject noMoneyPanel;
    [SerializeField] private Text scoreText;
    [SerializeField] private Image image;
    [SerializeField] private Text priceText;
    [SerializeField] private GameObject buyButton;
    [SerializeField] private GameObject playButton;
    [SerializeField] UpgradeBar speedBar;
    [SerializeField] UpgradeBar fuelBar;
    [SerializeField] UpgradeBar prestigeBar;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip noMoneyClip;
    [SerializeField] private AudioClip buyClip;

    [Header("Самолеты")]
    [SerializeField] private AirPlane[] airPlanes;

    [Serializable]
    class UpgradeBar
    {
        public SimpleBar bar;
        public Text price;
        public GameObject buyButton;
        public GameObject lockButton;
    }

    /// <summary>
    /// The setter clamps negatives to 0 and writes the result to PlayerPrefs immediately, so every
    /// deduction is persisted.
    /// </summary>
    public static int Scores
    {
        get { return _scores; }
        set
        {
            _scores = value;
            if (_scores < 0) _scores = 0;
            PlayerPrefs.SetInt("Scores", _scores);
        }
    }
    [Space] [SerializeField] private int maxParameterValue = 10;
    /// <summary>
    /// Amount added per upgrade level to the saved speed and fuel values.
    /// </summary>
    [SerializeField] private float upgradeMod = 0.2f;

    //---------------------------------------------------------------------------

    private static int _scores = 0;
    private static int defaultScores = 0;



    /// <summary>
    /// Ownership is always written. Upgrade levels and derived values are written only for owned
    /// planes, with derived value = val + upgradeMod * upgradeLevel: val 4, level 3 and mod 0.2
    /// give 4.6.
    /// </summary>
    private void SavePlane(AirPlane airPlane, int airPlaneIdx)
    {
        PlayerPrefs.SetInt("AirPlane_" + airPlaneIdx + "_owned", airPlane.owned ? 1 : 0);
        

        if (airPlane.owned) {
            // These keys have a space before the stat name. LoadPlane and LoadPlaneParameters use
            // the same spelling, so all of them must change together.
            PlayerPrefs.SetInt("AirPlane_" + airPlaneIdx + " _speed_upgrade_", airPlane.speed.upgradeLevel);
            PlayerPrefs.SetInt("AirPlane_" + airPlaneIdx + " _fuel_upgrade_", airPlane.fuel.upgradeLevel);

            PlayerPrefs.SetFloat("AirPlane_" + airPlaneIdx + " _speed_", airPlane.speed.val + upgradeMod * airPlane.speed.upgradeLevel);
            PlayerPrefs.SetFloat("AirPlane_" + airPlaneIdx + " _fuel_", airPlane.fuel.val + upgradeMod * airPlane.fuel.upgradeLevel);
        }
    }


    private void SaveCurrentPlaneIdx()
    {
        PlayerPrefs.SetInt("CurrentAirPlane", currentPlaneIndex);
    }

    public static int LoadCurrentPlaneIdx()
    {
        return PlayerPrefs.GetInt("CurrentAirPlane", 0);
    }


    public static void LoadScore()
    {
        _scores = PlayerPrefs.GetInt("Scores", defaultScores);
    }

    /// <summary>
    /// Restores ownership and, for owned planes only, upgrade levels. val and maxLevel keep the
    /// values set on the component.
    /// </summary>
    private void LoadPlane(AirPlane airPlane, int airPlaneIdx)
    {
        airPlane.owned = PlayerPrefs.GetInt("AirPlane_" + airPlaneIdx + "_owned", 0) == 1;

        if (airPlane.owned)
        {
            airPlane.speed.upgradeLevel = PlayerPrefs.GetInt("AirPlane_" + airPlaneIdx + " _speed_upgrade_", 0);
            airPlane.fuel.upgradeLevel = PlayerPrefs.GetInt("AirPlane_" + airPlaneIdx + " _fuel_upgrade_", 0);
        }
    }
    /// <summary>
    /// Reads the derived values SavePlane stores. A missing key yields 0, as for any plane never
    /// saved as owned.
    /// </summary>
    public static void LoadPlaneParameters(int airplaneIdx, out float speed, out float fuel, out float prestige)
    {
        speed = PlayerPrefs.GetFloat("AirPlane_" + airplaneIdx + " _speed_", 0);
        fuel = PlayerPrefs.GetFloat("AirPlane_" + airplaneIdx + " _fuel_", 0);
        prestige = PlayerPrefs.GetFloat("AirPlane_" + airplaneIdx + " _prestige_", 0);
    }

    private void Awake()
    {
        LoadScore();
        currentPlaneIndex = PlayerPrefs.GetInt("CurrentAirPlane", 0);
        // Reads every plane's saved state before Start calls Show. The first array entry is then
        // marked owned in memory.
        for (int i = 0; i < airPlanes.Length; i++)
        {
            LoadPlane(airPlanes[i], i);
        }

        //Первый самолет всегда в собственности
        airPlanes[0].owned = true;
    }

    /// <summary>
    /// Shows the saved plane at once, then again one frame later, after every object's Start has
    /// run.
    /// </summary>
    IEnumerator Start()
    {
        Show(currentPlaneIndex);
        yield return null;
        Show(currentPlaneIndex);
    }

    private void FixedUpdate()
    {
        // Refreshed each physics step, so score changes made elsewhere, such as by
        // ScoresForReward, appear without a call to Show.
        scoreText.text = _scores.ToString();
    }

    void Show(int index)
    {
        // The saved index is not checked on load, so an out-of-range value ends here with an error
        // and leaves the view unchanged.
        if (index < 0 || index >= airPlanes.Length)
        {
            Debug.LogError("Попытка обратиться к несуществующему самолету!");

            return;
        }

        AirPlane p = airPlanes[index];
        airplanesView.Activate(index);
        scoreText.text = Scores.ToString();
        priceText.text = p.price.ToString();

        priceText.gameObject.SetActive(!p.owned);
        buyButton.SetActive(!p.owned);
        playButton.SetActive(p.owned);

        // Both bars use 12 as full scale. The back bar shows the reachable val + maxLevel and the
        // front bar the current val + upgradeLevel: val 3, maxLevel 8 and level 2 give 11/12 and
        // 5/12. Both fill amounts are set to 1, leaving the visible length to Stretch and
        // Stretch2.
        speedBar.bar.Stretch2((p.speed.val + p.speed.maxLevel), 12);
        speedBar.bar.Stretch((p.speed.val + p.speed.upgradeLevel), 12);
        speedBar.bar.Value2 = 1;
        speedBar.bar.Value = 1f;
        // The upgrade button and price appear only for an owned plane below its max level.
        // Otherwise the lock button shows.
        speedBar.buyButton.SetActive(p.speed.CanUpgrade() && p.owned);
        speedBar.lockButton.SetActive(!(p.speed.CanUpgrade() && p.owned));
        speedBar.price.gameObject.SetActive(p.speed.CanUpgrade() && p.owned);
        speedBar.price.text =  p.speed.price.ToString();

        fuelBar.bar.Stretch2((p.fuel.val + p.fuel.maxLevel), 12);
        fuelBar.bar.Stretch((p.fuel.val + p.fuel.upgradeLevel), 12);
        fuelBar.bar.Value2 = 1;
        fuelBar.bar.Value = 1f;
        fuelBar.buyButton.SetActive(p.fuel.CanUpgrade() && p.owned);
        fuelBar.lockButton.SetActive(!(p.fuel.CanUpgrade() && p.owned));
        fuelBar.price.gameObject.SetActive(p.fuel.CanUpgrade() && p.owned);
        fuelBar.price.text = p.fuel.price.ToString();
    }

    public void ScoresForReward()
    {
        // Adds the value AdsManager.GetDelay returns for the reward1 key, truncated to an int.
        Scores += (int)AdsManager.GetDelay("reward1", false);
    }

    public void PreviousButtonClicked()
    {
        currentPlaneIndex--;
        // Browsing wraps around: stepping back from plane 0 with three planes lands on plane 2.
        // The choice is saved right away.
        if (currentPlaneIndex < 0)
            currentPlaneIndex = airPlanes.Length - 1;
        SaveCurrentPlaneIdx();
        Show(currentPlaneIndex);
    }
    public void ShowSimple()
    {
        Show(currentPlaneIndex);
    }

    public void NextButtonClicked()
    {
        currentPlaneIndex++;
        if (currentPlaneIndex >= airPlanes.Length)
            currentPlaneIndex = 0;
        SaveCurrentPlaneIdx();
        Show(currentPlaneIndex);
    }

    public void BuyPlaneButtonClicked()
    {
        // Because the test is >=, a purchase may leave exactly 0 points.
        if (Scores >= airPlanes[currentPlaneIndex].price)
        {
            Scores -= airPlanes[currentPlaneIndex].price;
            airPlanes[currentPlaneIndex].owned = true;
            SavePlane(airPlanes[currentPlaneIndex], currentPlaneIndex);
            Show(currentPlaneIndex);
            audioSource.clip = buyClip;
            audioSource.Play();
            AnalyticsWizard.Instance.BuyItem(1, currentPlaneIndex + 1);
        }
        else
        {
            audioSource.clip = noMoneyClip;
            audioSource.Play();
            noMoneyPanel.SetActive(true);
            AnalyticsWizard.Instance.NoMoney();
            AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.NoMoneyWindow);
        }
    }

    public void UpgradeSpeedButtonClicked()
    {
        if (Scores >= airPlanes[currentPlaneIndex].speed.price)
        {
            Scores -= airPlanes[currentPlaneIndex].speed.price;
            airPlanes[currentPlaneIndex].speed.Upgrade();
            SavePlane(airPlanes[currentPlaneIndex], currentPlaneIndex);
            Show(currentPlaneIndex);
            audioSource.clip = buyClip;
            audioSource.Play();

            ShowFullscreen.Instance.Show("upgrade");
            // Reports the new speed as a fraction of 12, the same scale the bars use.
            AnalyticsWizard.Instance.BuyUpgrade(1, 1, (airPlanes[currentPlaneIndex].speed.upgradeLevel + airPlanes[currentPlaneIndex].speed.val) / 12f);
        }
        else
        {
            audioSource.clip = noMoneyClip;
            audioSource.Play();
            noMoneyPanel.SetActive(true);
            AnalyticsWizard.Instance.NoMoney();
            AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.NoMoneyWindow);
        }
    }

    public void UpgradeFuelButtonClicked()
    {
        if (Scores >= airPlanes[currentPlaneIndex].fuel.price)
        {
            Scores -= airPlanes[currentPlaneIndex].fuel.price;
            airPlanes[currentPlaneIndex].fuel.Upgrade();
            SavePlane(airPlanes[currentPlaneIndex], currentPlaneIndex);
            Show(currentPlaneIndex);
            audioSource.clip = buyClip;
            audioSource.Play();

            ShowFullscreen.Instance.Show("upgrade");
            // Fuel is reported as stat 2, again as a fraction of the bars' 12-point scale.
            AnalyticsWizard.Instance.BuyUpgrade(1, 2, (airPlanes[currentPlaneIndex].fuel.upgradeLevel + airPlanes[currentPlaneIndex].fuel.val) / 12f);
        }
        else
        {
            audioSource.clip = noMoneyClip;
            audioSource.Play();
            noMoneyPanel.SetActive(true);
            AnalyticsWizard.Instance.NoMoney();
            AnalyticsWindow.ApplyWindow(AnalyticsPack.Menu.NoMoneyWindow);
        }
    }

    public void UpgradePrestigeButtonClicked()
    {
    }
}
