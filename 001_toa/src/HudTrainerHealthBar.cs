/*
 * Drives a HUD health bar and portrait for one trainer. Init works out the maximum health from the
 * actor template's stats and the level, loads the normal and hurt portraits, and subscribes to the
 * global trainer-health event; OnDestroy unsubscribes. Events for the tracked side go through the
 * clamping CurrentHealth setter, and a loss shows the hurt portrait for m_HitDelay seconds. Update
 * sets the foreground fill to the health fraction and lets a white fill trail downward with
 * SmoothDamp, snapping up at once after a gain.
 */
using FrimaEngine;
using toa;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using UnityEngine;
using UI = UnityEngine.UI;

public class HudTrainerHealthBar : UnityBehaviour
{
    [SerializeField] private ImageIgloo m_Background;
    [SerializeField] private ImageIgloo m_Foreground;
    /// <summary>
    /// Seconds the hurt portrait stays before Update restores the normal one.
    /// </summary>
    [SerializeField] private float m_HitDelay;
    /// <summary>
    /// True follows Player.CurrentPlayer's side; false follows every other side.
    /// </summary>
    [SerializeField] private bool m_IsCurrentPlayer;
    [SerializeField] private TMPro.TextMeshProUGUI m_TextPlayerLevel;
    [SerializeField] private UI.Image m_TrainerPortrait;
    [SerializeField] private ImageIgloo m_WhiteBackgroundEffect;
    /// <summary>
    /// Lower (x) and upper (y) bounds for the trailing smooth time set in RefreshHealth.
    /// </summary>
    [SerializeField] private Vector2 m_ClampSpeed = Vector2.zero;

    private float mMaxHealth = 1f;

    private float mCurrentHealth = 0f;
    private float mElapsedTime = 0f;
    private bool mIsDirty = false;
    private bool mIsHitPortraitDisplayed = false;
    private float mSpeed = 0f;
    private Sprite mTrainerPortrait = null;
    private Sprite mTrainerPortraitHit = null;
    private float mVelocity = 0f;

    public float CurrentHealth
    {
        get
        {
            return mCurrentHealth;
        }
        set
        {
            if (!Mathf.Approximately(mCurrentHealth, value))
            {
                mCurrentHealth = value;
                if (mCurrentHealth < 0f)
                    mCurrentHealth = 0f;
                else if (mCurrentHealth > mMaxHealth)
                    mCurrentHealth = mMaxHealth;

                mIsDirty = true;
            }
        }
    }

    public float MaxHealth
    {
        get
        {
            return mMaxHealth;
        }
        set
        {
            if (!Mathf.Approximately(mMaxHealth, value))
            {
                mMaxHealth = value;
                mIsDirty = true;
            }
        }
    }

    public void Init(int aLevel, TTrainer aTrainerTemplate)
    {
        ActorTemplate actorTemplate = MonoSingleton<DataManager>.Instance.GetActorTemplate(aTrainerTemplate.actorTemplateId);

        // Setup images.
        mTrainerPortrait = GetImagePotrait(aTrainerTemplate.hudImg);
        mTrainerPortraitHit = GetImagePotrait(aTrainerTemplate.hurtImg);

        // Setup health.
        float fTrainerLevel = aLevel;
        // Quadratic in level, then rounded. For example, statA 2, statB 10, statC 50 and level 3
        // give 18 + 30 + 50 = 98.
        mMaxHealth = actorTemplate.statA * fTrainerLevel * fTrainerLevel + actorTemplate.statB * fTrainerLevel + actorTemplate.statC;
        mMaxHealth = Mathf.Round(mMaxHealth);
        mCurrentHealth = mMaxHealth;

        // Setup level.
        m_TextPlayerLevel.text = aLevel.ToString();
        m_TrainerPortrait.sprite = mTrainerPortrait;

        // Only the foreground is reset; if the white fill is lower, Update snaps it up to match.
        m_Foreground.fillAmount = 1f;
        mIsDirty = true;

        // Event setup.
        MonoSingleton<EventManager>.Instance.AddListener<EPlayer, float>(EGlobalEvent.OnTrainerHealthUpdated, OnHealthChanged);
    }

    /// <summary>
    /// Hides the base method, calls it first, then clears the sprite references and removes the
    /// event listener that Init added.
    /// </summary>
    protected new void OnDestroy()
    {
        base.OnDestroy();

        m_TrainerPortrait.sprite = null;
        mTrainerPortrait = null;
        mTrainerPortraitHit = null;

        // Event cleanup.
        MonoSingleton<EventManager>.Instance.RemoveListener<EPlayer, float>(EGlobalEvent.OnTrainerHealthUpdated, OnHealthChanged);
    }

    public void Update()
    {
        if (mIsDirty)
        {
            RefreshHealth();

            mIsDirty = false;
        }

        float targetWidth = m_Foreground.fillAmount;
        float currentWidth = m_WhiteBackgroundEffect.fillAmount;

        if (!Mathf.Approximately(targetWidth, currentWidth))
        {
            if (targetWidth < currentWidth)
            {
                float newWidth = Mathf.SmoothDamp(currentWidth, targetWidth, ref mVelocity, mSpeed);
                m_WhiteBackgroundEffect.fillAmount = newWidth;
            }
            else if (targetWidth > currentWidth)
            {
                m_WhiteBackgroundEffect.fillAmount = targetWidth;
            }
        }

        // Update hit display time.
        if (mIsHitPortraitDisplayed)
        {
            mElapsedTime += Time.deltaTime;
            // The hurt portrait stays until the elapsed time strictly exceeds m_HitDelay.
            if (mElapsedTime > m_HitDelay)
            {
                mIsHitPortraitDisplayed = false;
                m_TrainerPortrait.sprite = mTrainerPortrait;
            }
        }
    }

    /// <summary>
    /// Loads "UI/Textures/" plus the name from Resources, adding "_SD" when BestResolutionIndex is
    /// 1 or more. Resources.Load returns null when no sprite has that path.
    /// </summary>
    private Sprite GetImagePotrait(string aImageName)
    {
        string portraitRoot = "UI/Textures/";

        string fileName = portraitRoot + aImageName;
        if (ResolutionManager.BestResolutionIndex >= 1)
        {
            fileName += "_SD";
        }

        return Resources.Load<Sprite>(fileName);
    }

    private void OnHealthChanged(EPlayer aPlayerSide, float aValue)
    {
        // Events are dropped while no current player exists, because the side filter below needs
        // one.
        if (Player.CurrentPlayer == null)
        {
            return;
        }
        if ((m_IsCurrentPlayer && aPlayerSide == Player.CurrentPlayer.PlayerSide) ||
            (!m_IsCurrentPlayer && aPlayerSide != Player.CurrentPlayer.PlayerSide))
        {
            // A loss is judged against the value before the setter runs. It restarts the hit timer
            // even when no hurt sprite exists, and the normal portrait is then set again once the
            // timer ends.
            if (aValue < CurrentHealth)
            {
                if (mTrainerPortraitHit != null)
                {
                    m_TrainerPortrait.sprite = mTrainerPortraitHit;
                }
                mIsHitPortraitDisplayed = true;
                mElapsedTime = 0f;
            }

            CurrentHealth = aValue;
        }
    }

    /// <summary>
    /// Same as HealthBar's refresh, except it works on fillAmount: the foreground gets current/max,
    /// or 1 when the maximum is 0. A drop sets the white fill's smooth time to the gap clamped to
    /// m_ClampSpeed.
    /// </summary>
    private void RefreshHealth()
    {
        float normalizedValue = 1f;
        if (mMaxHealth != 0f)
        {
            normalizedValue = mCurrentHealth / mMaxHealth;
        }

        m_Foreground.fillAmount = normalizedValue;

        float targetWidth = normalizedValue;
        float currentWidth = m_WhiteBackgroundEffect.fillAmount;

        if (targetWidth < currentWidth)
        {
            mSpeed = Mathf.Clamp(currentWidth - targetWidth, m_ClampSpeed.x, m_ClampSpeed.y);
        }
    }
}
