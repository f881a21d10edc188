/*
 * Plays a serialized ParticleSystem, hides its renderers while it sits inside the battleground
 * fog, and returns its GameObject to the FxManager particle pool once a non-looping run ends.
 * Start begins playback and subscribes to the global pause and resume events, and ForceDestroy
 * resets the system, raises OnParticleAnimCompleted, hands the object back to the pool and
 * unsubscribes. Awake must run before Show, because Show walks the renderer array that Awake
 * collects.
 */
using UnityEngine;
using FrimaEngine;
using toa;

public class FxParticle : UnityBehaviour
{
    public delegate void FxParticleEvent(FxParticle aFxParticle);

    #region Variables

    [SerializeField]
    private ParticleSystem m_ParticleSystem;

    private Renderer[] mRenderer;
    /// <summary>
    /// Seconds of playback, counted only for non-looping systems. Start and ForceDestroy reset it
    /// to zero, so a value above zero also means this effect has played since it was last reset.
    /// </summary>
    private float mElapsedTime;
    /// <summary>
    /// Mirrors the last Show call, so Update calls Show only when the effect crosses the fog edge.
    /// </summary>
    private bool mIsVisible = true;
    #endregion

    public event FxParticleEvent OnParticleAnimCompleted;

    // use this for initialization
    public void Awake()
    {
        mRenderer = m_ParticleSystem.gameObject.GetComponentsInChildren<Renderer>();

        for (int lI = 0; lI < mRenderer.Length; lI++)
        {
        }

        Show(true);
    }

    public void Start()
    {
        // FxManager.PlayParticleAt calls Start directly each time a pooled effect is placed, so
        // playback and the event subscriptions are set up again for each use.
        m_ParticleSystem.Play(true);
        mElapsedTime = 0f;

        MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnGamePaused, OnGamePaused);
        MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnGameResumed, OnGameResumed);
    }

    public void Update()
    {
        if (m_ParticleSystem.isPlaying)
        {
            // DESPAWN IF INSIDE FOG
            if (MonoSingleton<Battleground>.IsInstantiated &&
                MonoSingleton<Battleground>.Instance.IsInsideFog(m_ParticleSystem.transform.position))
            {
                if (mIsVisible) Show(false);
            }
            else if (!mIsVisible) Show(true);

            if (!m_ParticleSystem.loop)
            {
                // For example, a 1.5 s duration at 60 fps ends after about 90 frames.
                mElapsedTime += Time.deltaTime;
                if (mElapsedTime >= m_ParticleSystem.duration)
                    ForceDestroy();
            }
        }
        else if (!m_ParticleSystem.loop && mElapsedTime > 0 && !m_ParticleSystem.isPaused)
        {
            // The system stopped on its own or through StopParticles after it had run, and it is
            // not merely paused. A freshly reset effect, with zero elapsed time, is left alone.
            ForceDestroy();
        }
    }

    // stop particle
    public void StopParticles()
    {
        m_ParticleSystem.Stop();
    }

    // force destroy
    public void ForceDestroy()
    {
        m_ParticleSystem.Stop();
        // Rewinds and clears the system so the next use taken from the pool starts from an empty
        // state.
        m_ParticleSystem.time = 0f;
        mElapsedTime = 0f;
        m_ParticleSystem.Clear(true);

        if (OnParticleAnimCompleted != null)
            OnParticleAnimCompleted(this);

        GameController.MGRFx.SetInFxParticlePool(gameObject);

        if (MonoSingleton<EventManager>.IsInstantiated)
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnGamePaused, OnGamePaused);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnGameResumed, OnGameResumed);
        }
    }

    protected void OnDestroy()
    {
        base.OnDestroy(); 

        if (MonoSingleton<EventManager>.IsInstantiated)
        {
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnGamePaused, OnGamePaused);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnGameResumed, OnGameResumed);
        }
    }

    private void OnGamePaused()
    {
        m_ParticleSystem.Pause();
    }

    private void OnGameResumed()
    {
        m_ParticleSystem.Play(true);
    }

    // show particle
    public void Show(bool aShow)
    {
        if (aShow)
        {
            for (int lI = 0; lI < mRenderer.Length; lI++)
            {
                // Show(true) enables only renderers no camera currently sees, and Show(false)
                // disables only those some camera sees.
                if (!mRenderer[lI].isVisible)
                    mRenderer[lI].enabled = true;
            }
        }
        else
        {
            for (int lI = 0; lI < mRenderer.Length; lI++)
            {
                if (mRenderer[lI].isVisible)
                    mRenderer[lI].enabled = false;
            }
        }

        mIsVisible = aShow;
    }
}
