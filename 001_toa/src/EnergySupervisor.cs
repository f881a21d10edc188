/*
 * Shows the player's energy as current/maximum plus a countdown to the next refill, and adds one
 * point each time that countdown runs out. Awake, and each energy or server time event, call
 * SetupEnergyDisplay, which reloads the count from DataManager and rebuilds the countdown from the
 * last refill time. Update then runs UpdateEnergyDisplay every frame to tick it down by the frame
 * time. Both share mCurrentEnergy and mEnergyTimer, and UpdateTimerDisplay renders the seconds
 * through a localized template.
 */
using FrimaEngine;
using TMPro;
using UnityEngine;

public class EnergySupervisor : UnityBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_EnergyAmountText;

    [SerializeField]
    private TextMeshProUGUI m_EnergyTimerText;

    int mCurrentEnergy;
    /// <summary>
    /// Seconds left until the next refill; it can dip below zero for one frame before
    /// UpdateEnergyDisplay adds a refill period back.
    /// </summary>
    float mEnergyTimer;

    /// <summary>
    /// Cached localized countdown template; empty means it has not been fetched yet.
    /// </summary>
    string mArenaTimerDefaultText = string.Empty;

    #region MONOBEHAVIOUR_METHODS

    public void Awake()
    {
        SetupEnergyDisplay();
    }

    public void OnDestroy()
    {
        base.OnDestroy();

        MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnEnergyUpdated, SetupEnergyDisplay);
        MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnServerTimeUpdated, SetupEnergyDisplay);
    }

    public void Start()
    {
        // Registered here and removed in OnDestroy with the same handler, so a destroyed instance
        // gets no further events.
        MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnEnergyUpdated, SetupEnergyDisplay);
        MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnServerTimeUpdated, SetupEnergyDisplay);
    }

    public void Update()
    {
        UpdateEnergyDisplay();
    }

    #endregion MONOBEHAVIOUR_METHODS

    #region PRIVATE_METHODS

    private void SetAmountText(string aText)
    {
        if (m_EnergyAmountText)
        {
            m_EnergyAmountText.text = aText;
        }
    }

    private void SetupEnergyDisplay()
    {
        mCurrentEnergy = MonoSingleton<DataManager>.Instance.GetEnergyAmount();

        int currentMaximumEnergy = MonoSingleton<ParameterManager>.Instance.GetMaximumEnergy();

        SetAmountText(string.Format("{0}/{1}", mCurrentEnergy, currentMaximumEnergy));

        long timerLastRefill = MonoSingleton<DataManager>.Instance.GetLastEnergyRefill() / 1000;
        long timerNextRefill = timerLastRefill + MonoSingleton<ParameterManager>.Instance.GetEnergyRefillSecondsTimer();
        // Example: a last refill value of 1000000 becomes 1000, plus a 300 second period gives
        // 1300; with ServerTime at 1200 the timer starts at 101.
        mEnergyTimer = 0 + 1 + timerNextRefill - toa.GachaTimeUtils.ServerTime; // begin at one (after minus deltatime)

        if (mCurrentEnergy < currentMaximumEnergy)
        {
            UpdateTimerDisplay();
        }
        else
        {
            m_EnergyTimerText.text = string.Empty;
        }
    }

    private void UpdateEnergyDisplay()
    {
        mEnergyTimer -= Time.deltaTime;

        int currentMaximumEnergy = MonoSingleton<ParameterManager>.Instance.GetMaximumEnergy();

        // regen over time
        if (mEnergyTimer < 0)
        {
            // Only one period is added per frame, so after a long pause the count catches up one
            // point per frame; the timer is wound back even at maximum so it keeps cycling.
            mEnergyTimer += MonoSingleton<ParameterManager>.Instance.GetEnergyRefillSecondsTimer();

            if (mCurrentEnergy < currentMaximumEnergy)
            {
                MonoSingleton<DataManager>.Instance.IncreaseEnergy();
                mCurrentEnergy++;
                SetAmountText(string.Format("{0}/{1}", mCurrentEnergy, currentMaximumEnergy));
            }
        }

        if (mCurrentEnergy < currentMaximumEnergy)
        {
            UpdateTimerDisplay();
        }else
        {
            m_EnergyTimerText.text = string.Empty;
        }
    }

    private void UpdateTimerDisplay()
    {
        if (mArenaTimerDefaultText == string.Empty)
        {
            mArenaTimerDefaultText = I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_Gacha_ArenaTimer");
        }

        // Example: 3725.4 seconds gives hours 1, then the remainder 125 gives seconds 5 and
        // minutes 2, shown as 1h 2m; seconds appear only when hours is zero.
        float hours = Mathf.Floor(mEnergyTimer / 3600);
        float minutes = Mathf.Floor(mEnergyTimer % 3600);
        float seconds = Mathf.Floor(minutes % 60);
        minutes = Mathf.Floor(minutes / 60);

        if (hours > 0)
        {
            if (minutes > 0)
            {
                m_EnergyTimerText.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}h {1}m", hours.ToString("0"), minutes.ToString("0")));
            }
            else
            {
                m_EnergyTimerText.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}h", hours.ToString("0")));
            }
        }
        else if (minutes > 0)
        {
            m_EnergyTimerText.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}m {1}s", minutes.ToString("0"), seconds.ToString("0")));
        }
        else
        {
            m_EnergyTimerText.text = mArenaTimerDefaultText.Replace("{0}", string.Format("{0}s", seconds.ToString("0")));
        }
    }

    #endregion PRIVATE_METHODS
}
