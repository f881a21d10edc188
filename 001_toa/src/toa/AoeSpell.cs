/*
 * Base for area spells that tick every half second over the spell duration and track actors of
 * mTargetSide inside their trigger. Subclasses set mTargetSide and call ActivateTick to start the
 * clock. They then react in OnTick, OnDone and the enter and leave hooks.
 */
using allalor.common.log;
using System.Collections.Generic;
using UnityEngine;

namespace toa {
  public abstract class AoeSpell : Spell {
    protected EPlayer mTargetSide;
    protected List<Actor> mActorInArea = new List<Actor>();

    /// <summary>
    /// Holds the seconds between ticks and is reset to 0.5 in Initialize.
    /// </summary>
    float mTicks = 0.5f;
    float mTotalDuration = 3.0f;
    float mCurrentTime;
    float mElapsedTime;
    bool mTicking = false;
    protected bool mCanTargetHideout = false;

    protected AoeSpell() { }

    protected float DamagePerTick { get; private set; }
    protected float TotalDamage { get; private set; }

    protected void ActivateTick() {
      mCurrentTime = 0.0f;
      mElapsedTime = 0.0f;
      mTicking = true;
    }

    protected override void Initialize() {
      mActorInArea.Clear();
      mTicks = 0.5f;
      mTotalDuration = mInfo.duration;

      if (mInfo.duration <= 0) {
        // A zero or negative duration becomes one second, which also keeps the per-tick division
        // off zero.
        mTotalDuration = 1;
      }

      TotalDamage = Mathf.Round(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));
      // Example: a total of 60 over 3 seconds gives 60 × 0.5 / 3 = 10 per tick, across six ticks.
      DamagePerTick = Mathf.Round(TotalDamage * mTicks / mTotalDuration);
    }

    protected abstract void OnDone();
    protected abstract void OnTick();
    protected virtual void OnEnterActor(Actor aActor) { }
    protected virtual void OnLeaveActor(Actor aActor) { }

    protected void Update() {
      if (!GameController.mGamePaused && mTicking) {
        mCurrentTime += Time.deltaTime;

        if (mCurrentTime >= mTicks) {
          // Adds the whole accumulated time, which can exceed the interval on a slow frame, so
          // fewer ticks may fit in the duration.
          mElapsedTime += mCurrentTime;
          mCurrentTime = 0.0f;
          OnTick();

          if (mElapsedTime >= mTotalDuration) {
            mTicking = false;
            OnDone();
          }
        }
      }
    }

    void OnTriggerEnter(Collider aOther) {
      // Actors that enter before ActivateTick are never recorded.
      if (mTicking) {
        Actor tActor = aOther.gameObject.GetComponent<Actor>();
        if (tActor != null && tActor.PlayerSide == mTargetSide) {
          //Avoid applying spells aoe effects to Hideout
          int tActorHideoutRole = (int)EActorRole.HIDEOUT;
          // Hideout-role actors are admitted only when mCanTargetHideout is set.
          if(tActor.Info.role != tActorHideoutRole || (tActor.Info.role == tActorHideoutRole && mCanTargetHideout)){
            mActorInArea.Add(tActor);
            OnEnterActor(tActor);
          }
        }
      }
    }

    void OnTriggerExit(Collider aOther) {
      Actor tActor = aOther.gameObject.GetComponent<Actor>();
      if (tActor != null && tActor.PlayerSide == mTargetSide && mActorInArea.Contains(tActor)) {
        mActorInArea.Remove(tActor);
        OnLeaveActor(tActor);
      }
    }
  }
}
