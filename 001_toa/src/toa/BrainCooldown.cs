/*
 * Counts down the attack cooldown used by Brain. Start sets the remaining time, and each Update
 * subtracts the frame time while the cooldown is running and not paused. Once the time reaches
 * zero, the cooldown stops itself.
 */
using UnityEngine;

namespace toa {

  public class BrainCooldown {

    /// <summary>
    /// Holds seconds remaining, counting down.
    /// </summary>
    private float mElapsedCooldownTime;
    private bool mIsCooldownPaused;
    private bool mIsInCooldown;

    public BrainCooldown() {
      mElapsedCooldownTime = 0.0f;
      mIsInCooldown = false;
      mIsCooldownPaused = false;
    }

    public float ElapsedCooldownTime {
      get { return mElapsedCooldownTime; }
    }

    public bool IsInCooldown {
      get { return mIsInCooldown; }
    }

    public bool IsPaused {
      get { return mIsCooldownPaused; }
    }

    public void Pause() {
      mIsCooldownPaused = true;
    }
    public void Resume() {
      mIsCooldownPaused = false;
    }
    /// <summary>
    /// The remaining time is the delay minus the animation time already spent; a result at or below
    /// zero ends on the next Update. Starting also clears any pause.
    /// </summary>
    public void Start( float aDelay, float aCurrentAnimTime = 0.0f ) {
      mIsInCooldown = true;
      mElapsedCooldownTime = aDelay - aCurrentAnimTime;
      mIsCooldownPaused = false;
    }
    public void Stop() {
      mElapsedCooldownTime = 0.0f;
      mIsInCooldown = false;
    }
    public void Update() {
      if( mIsInCooldown == true && mIsCooldownPaused == false ) {
        mElapsedCooldownTime -= Time.deltaTime;
        if( mElapsedCooldownTime <= 0 ) {
          Stop();
        }
      }
    }

  } // ~BrainCooldown

} // ~namespace toa
