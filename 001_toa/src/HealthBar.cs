/*
 * Draws a health bar above its owner from a prefab that Awake creates under this object, and
 * reaches the prefab's images through its HealthBarController. The health setters only mark the
 * bar dirty; the next Update rescales the active side's foreground to the health fraction. A
 * background effect image then follows that width, easing down with SmoothDamp after a loss and
 * jumping up at once after a gain. Show can hide the images at once or fade them over m_FadeDelay
 * seconds. Level, Init, ChangeSide and the display methods all use the controller, so they only
 * work after Awake has run.
 */
using FrimaEngine;
using UnityEngine;
using System.Collections.Generic;
using System;

public class HealthBar : UnityBehaviour
{
    /// <summary>
    /// Seconds for FadeOut to take alpha from 1 to 0; with 0.5, alpha is 0.5 after 0.25 s.
    /// </summary>
    [SerializeField] private float m_FadeDelay;
    [SerializeField] private GameObject m_HealthPrefab;
    /// <summary>
    /// Shown in TextLevel through the Level setter; Awake's Init call replaces it with 1.
    /// </summary>
    [SerializeField] private int m_Level;
    /// <summary>
    /// Lower (x) and upper (y) bounds for the SmoothDamp smooth time set in RefreshHealth; the zero
    /// default clamps that time to 0.
    /// </summary>
    [SerializeField] private Vector2 m_ClampSpeed = Vector2.zero;
    /// <summary>
    /// Height given to every bar image by Init.
    /// </summary>
    [SerializeField] private float m_Height = 24f;
    /// <summary>
    /// Bar width in pixels, indexed by (int)EHealthBarSize. Awake appends 120, 180 and 320 when
    /// there are fewer than three entries, so a list holding [100] becomes [100, 120, 180, 320]
    /// rather than being replaced.
    /// </summary>
    [SerializeField] private List<float> m_PixelPerSize = new List<float>();
    /// <summary>
    /// True selects the blue images and unmirrored level text; false selects the red images.
    /// </summary>
    [SerializeField] private bool m_Side = true;
    [SerializeField] private EHealthBarSize m_Size;
    /// <summary>
    /// Added to the bar's left-edge x to place the HP token and the level text.
    /// </summary>
    [SerializeField] private float m_TextOffset = -20f;

    /// <summary>
    /// Starts at 1, so the Init call in Awake starts the bar full at 1 health.
    /// </summary>
    private float mMaxHealth = 1f;

    /// <summary>
    /// Active side's foreground, set by ChangeSide; Update reads it every frame, so it must be
    /// assigned, which Awake does through Init.
    /// </summary>
    private ImageIgloo mCurrentForeground = null;
    private float mCurrentHealth = 0f;
    private ImageIgloo mCurrentHpToken = null;
    private float mElapsedTime = 0f;
    /// <summary>
    /// Prefab instance and its controller, both created in Awake.
    /// </summary>
    private GameObject mHealthBarGO = null;
    private HealthBarController mHealthController = null;
    /// <summary>
    /// Makes the next Update call RefreshHealth once.
    /// </summary>
    private bool mIsDirty = false;
    private bool mIsFadeOut = false;
    private bool mIsVisible = false;
    /// <summary>
    /// Smooth time for the trailing effect; mVelocity below is the state SmoothDamp carries from
    /// frame to frame.
    /// </summary>
    private float mSpeed = 0f;
    private float mVelocity = 0f;

    public float CurrentHealth
    {
        get
        {
            return mCurrentHealth;
        }
        set
        {
            // Values that are approximately equal to the current one are ignored. Others are
            // clamped to 0..mMaxHealth, so with a max of 100, 150 becomes 100 and -5 becomes 0.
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

    public bool DefaultSide
    {
        get
        {
            return m_Side;
        }
    }

    public EHealthBarSize HealthBarSize
    {
        get
        {
            return m_Size;
        }
    }

    public bool IsShown
    {
        get
        {
            return mIsVisible;
        }
    }

    public int Level
    {
        get
        {
            return m_Level;
        }
        set
        {
            m_Level = value;
            // Writes to the label at once, so this setter needs the controller that Awake creates.
            mHealthController.TextLevel.text = m_Level.ToString();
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

    public void Awake()
    {
        // SetParent keeps the world transform, so SetPosition then sets the local offset to 3
        // units above the owner.
        mHealthBarGO = UnityEngine.Object.Instantiate(m_HealthPrefab, Vector3.zero, Quaternion.identity);
        mHealthBarGO.transform.SetParent(gameObject.transform);

        mHealthController = mHealthBarGO.GetComponent<HealthBarController>();
        SetPosition(new Vector3(0f, 3f, 0f));
        mHealthBarGO.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

        if (m_PixelPerSize.Count < 3)
        {
            m_PixelPerSize.Add(120f);
            m_PixelPerSize.Add(180f);
            m_PixelPerSize.Add(320f);
        }

        // Sets level 1, the serialized side and size, and mMaxHealth. Through ChangeSide it
        // assigns the foreground and token that Update needs on its first frame.
        Init(1, m_Side, m_Size, mMaxHealth);
    }

    /// <summary>
    /// Stores the width only. Image sizes pick it up on the next Init, and positions on the next
    /// Init or ChangeSide; the dirty flag only re-runs the health scaling.
    /// </summary>
    public void ChangePixelSize(EHealthBarSize aSize, float aPixelSize)
    {
        m_PixelPerSize[(int)aSize] = aPixelSize;
        mIsDirty = true;
    }

    /// <summary>
    /// Activates one colour's foreground and token, deactivates the other pair, and keeps
    /// references to the active pair for Update, ActivateVisual and RefreshHealth.
    /// </summary>
    public void ChangeSide(bool aDefaultSide)
    {
        m_Side = aDefaultSide;

        if (m_Side)
        {
            mHealthController.ForegroundRed.gameObject.SetActive(false);
            mHealthController.ForegroundBlue.gameObject.SetActive(true);
            mHealthController.HpTokenRed.gameObject.SetActive(false);
            mHealthController.HpTokenBlue.gameObject.SetActive(true);

            mCurrentForeground = mHealthController.ForegroundBlue;
            mCurrentHpToken = mHealthController.HpTokenBlue;

            mHealthController.TextLevel.transform.localScale = Vector3.one;
        }
        else
        {
            mHealthController.ForegroundRed.gameObject.SetActive(true);
            mHealthController.ForegroundBlue.gameObject.SetActive(false);
            mHealthController.HpTokenRed.gameObject.SetActive(true);
            mHealthController.HpTokenBlue.gameObject.SetActive(false);

            mCurrentForeground = mHealthController.ForegroundRed;
            mCurrentHpToken = mHealthController.HpTokenRed;

            // An x scale of -1 mirrors the level text on the red side.
            mHealthController.TextLevel.transform.localScale = new Vector3(-1f, 1f, 1f);
        }

        // Re-places the images, keeping the new foreground's y and z.
        RecalculateCenter();

        // The newly active foreground may still hold an older scale, so the dirty flag makes
        // Update rescale it.
        mIsDirty = true;
    }

    /// <summary>
    /// Turns the bar and its text 180 degrees about Y in two cases: the camera faces +z and the
    /// side is Player_02, or the camera faces -z or along z = 0 and the side is Player_01. Without
    /// a camera, both rotations are reset to zero.
    /// </summary>
    public void Flip(EPlayer aPlayerSide, Camera aCamera = null)
    {
        bool isFlip = false;

        if (aCamera != null)
        {
            if (aCamera.transform.forward.z > 0f)     // Check, whether camera is above trainer.
            {
                if (aPlayerSide == EPlayer.Player_02)
                    isFlip = true;
            }
            else                                        // Camera is below trainer.
            {
                if (aPlayerSide == EPlayer.Player_01)
                    isFlip = true;
            }
        }

        if (isFlip)
        {
            mHealthBarGO.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            mHealthController.TextLevel.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
        else
        {
            mHealthBarGO.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            mHealthController.TextLevel.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
        }
    }

    /// <summary>
    /// Deactivates the whole controller object and leaves mIsVisible and any running fade
    /// unchanged, so IsShown still reports the earlier state.
    /// </summary>
    public void Hide()
    {
        mHealthController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets level, side, size and maximum, sizes the four bar images, and fills health to the
    /// maximum directly, without going through the clamping setter.
    /// </summary>
    public void Init(int aLevel, bool aDefaultSide, EHealthBarSize aSize, float aMaxHealth)
    {
        m_Side = aDefaultSide;
        m_Size = aSize;
        mMaxHealth = aMaxHealth;

        Level = aLevel;

        // With the default widths and a size whose index is 1, every bar image gets a size of 180
        // by 24.
        Vector2 imageSize = new Vector2(m_PixelPerSize[(int)m_Size], m_Height);
        mHealthController.Background.rectTransform.sizeDelta = imageSize;
        mHealthController.BackgroundEffect.rectTransform.sizeDelta = imageSize;
        mHealthController.ForegroundRed.rectTransform.sizeDelta = imageSize;
        mHealthController.ForegroundBlue.rectTransform.sizeDelta = imageSize;

        ChangeSide(m_Side);

        mCurrentHealth = mMaxHealth;
        mIsDirty = true;
    }

    public void SetPosition(Vector3 aPos)
    {
        mHealthBarGO.transform.localPosition = aPos;
    }

    /// <summary>
    /// Showing gives every image and the text the Background colour with alpha 1, which cancels any
    /// fade in progress.
    /// </summary>
    public void Show(bool aIsShow, bool aIsImmediate = false)
    {
        if (aIsShow)
        {
            mIsFadeOut = false;

            Color defaultColor = mHealthController.Background.color;
            defaultColor.a = 1f;
            mHealthController.Background.color = defaultColor;
            mHealthController.BackgroundEffect.color = defaultColor;
            mHealthController.HpTokenBlue.color = defaultColor;
            mHealthController.HpTokenRed.color = defaultColor;
            mHealthController.ForegroundBlue.color = defaultColor;
            mHealthController.ForegroundRed.color = defaultColor;
            mHealthController.TextLevel.color = defaultColor;

            ActivateVisual(aIsShow);
        }
        else
        {
            // An immediate hide deactivates the images now. Otherwise a fade starts only if the
            // bar is visible, so a second Show(false) during a fade does not restart it.
            if (aIsImmediate)
            {
                ActivateVisual(aIsShow);
            }
            else
            {
                if (mIsVisible)
                {
                    mElapsedTime = 0f;
                    mIsFadeOut = true;
                }
            }
        }

        // mIsVisible becomes false as soon as a fade starts, so IsShown is false while the bar is
        // still fading.
        mIsVisible = aIsShow;
    }

    /// <summary>
    /// Runs after Awake's Init, so the images it activates are the ones for the chosen side.
    /// </summary>
    public void Start()
    {
        Show(true, true);
    }

    public void Update()
    {
        if (mIsDirty)
        {
            RefreshHealth();

            mIsDirty = false;
        }

        // The foreground's x scale is the target, and the background effect's x scale trails it.
        // For example, health falling from 100 to 60 out of 100 sets the target to 0.6 at once
        // while the effect eases down from 1.
        float targetWidth = mCurrentForeground.rectTransform.localScale.x;
        float currentWidth = mHealthController.BackgroundEffect.rectTransform.localScale.x;

        if (!Mathf.Approximately(targetWidth, currentWidth))
        {
            if (targetWidth < currentWidth)
            {
                float newWidth = Mathf.SmoothDamp(currentWidth, targetWidth, ref mVelocity, mSpeed);
                mHealthController.BackgroundEffect.rectTransform.localScale = new Vector3(newWidth, 1f, 1f);
            }
            else if (targetWidth > currentWidth)
            {
                mHealthController.BackgroundEffect.rectTransform.localScale = new Vector3(targetWidth, 1f, 1f);
            }
        }

        if (mIsFadeOut)
        {
            FadeOut();
        }
    }

    /// <summary>
    /// Toggles only the active side's token and foreground; the other side's pair stays as
    /// ChangeSide left it.
    /// </summary>
    private void ActivateVisual(bool aIsEnable)
    {
        mIsVisible = aIsEnable;

        mHealthController.Background.gameObject.SetActive(aIsEnable);
        mHealthController.BackgroundEffect.gameObject.SetActive(aIsEnable);
        mCurrentHpToken.gameObject.SetActive(aIsEnable);
        mCurrentForeground.gameObject.SetActive(aIsEnable);
        mHealthController.TextLevel.gameObject.SetActive(aIsEnable);
    }

    /// <summary>
    /// Alpha falls linearly with elapsed time. A delay of 0 hides the bar on the first frame,
    /// because 0 &gt;= 0, and so avoids dividing by zero.
    /// </summary>
    private void FadeOut()
    {
        mElapsedTime += Time.deltaTime;
        if (mElapsedTime >= m_FadeDelay)
        {
            mIsFadeOut = false;
            ActivateVisual(false);
        }
        else
        {
            float alpha = 1 - (mElapsedTime / m_FadeDelay);

            Color defaultColor = mHealthController.Background.color;
            defaultColor.a = alpha;
            mHealthController.Background.color = defaultColor;
            mHealthController.BackgroundEffect.color = defaultColor;
            mHealthController.HpTokenBlue.color = defaultColor;
            mHealthController.HpTokenRed.color = defaultColor;
            mHealthController.ForegroundBlue.color = defaultColor;
            mHealthController.ForegroundRed.color = defaultColor;
            mHealthController.TextLevel.color = defaultColor;
        }
    }

    /// <summary>
    /// Goes through the setter, so the value is clamped and marks the bar dirty.
    /// </summary>
    private void OnHealthChanged(float aValue)
    {
        CurrentHealth = aValue;
    }

    /// <summary>
    /// Sets the bar images' x to minus half the width, and the token and text x to that plus
    /// m_TextOffset. With a width of 180 and the default offset, the bar sits at -90 and the token
    /// and text at -110.
    /// </summary>
    private void RecalculateCenter()
    {
        if (mCurrentForeground)
        {
            Vector3 basePosition = mCurrentForeground.rectTransform.localPosition;
            basePosition.x = -m_PixelPerSize[(int)m_Size] * 0.5f;
            mHealthController.Background.rectTransform.localPosition = basePosition;
            mHealthController.BackgroundEffect.rectTransform.localPosition = basePosition;
            mHealthController.ForegroundRed.rectTransform.localPosition = basePosition;
            mHealthController.ForegroundBlue.rectTransform.localPosition = basePosition;

            basePosition.x += m_TextOffset;
            mHealthController.HpTokenRed.rectTransform.localPosition = basePosition;
            mHealthController.HpTokenBlue.rectTransform.localPosition = basePosition;
            mHealthController.TextLevel.rectTransform.localPosition = basePosition;
        }
    }

    /// <summary>
    /// Sets the foreground's x scale to current/max health; a maximum of 0 shows a full bar. Then
    /// it picks the trailing effect's smooth time.
    /// </summary>
    private void RefreshHealth()
    {
        float normalizedValue = 1f;
        if (mMaxHealth != 0f)
        {
            normalizedValue = mCurrentHealth / mMaxHealth;
        }

        mCurrentForeground.rectTransform.localScale = new Vector3(normalizedValue, 1f, 1f);

        float targetWidth = mCurrentForeground.rectTransform.localScale.x;
        float currentWidth = mHealthController.BackgroundEffect.rectTransform.localScale.x;

        // Slow down background change if target is lower.
        if (targetWidth < currentWidth)
        {
            // The smooth time equals the gap clamped to m_ClampSpeed. A drop from 1 to 0.6 gives
            // 0.4 before clamping, so within those bounds a larger loss trails for longer.
            mSpeed = Mathf.Clamp(currentWidth - targetWidth, m_ClampSpeed.x, m_ClampSpeed.y);
        }
    }
}
