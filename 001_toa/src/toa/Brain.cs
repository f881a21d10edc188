/*
 * Drives one actor's combat AI as a state machine. The constructor picks a role-specific strategy,
 * registers enter, update and exit handlers for the brain states, and enters Init, which hands
 * over to the strategy's default state. Update ticks the attack cooldown every frame, but it
 * advances the state machine only after Start or Override has set the started flag. Animation
 * callbacks feed results back in: a hit frame event queues a buffer entry and applies the
 * strategy's attack, and the attack clip's completion switches to the state the strategy chose.
 * Kill, Petrify and SetIncapacitated are called from outside and interrupt whatever state is
 * current.
 */
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;

namespace toa {

	[System.Serializable]
	public class Brain {

		#region Properties

		/// <summary>
		/// These are the names GetCurrentStateName returns for each brain state; Attack and
		/// AttackAnim share one string.
		/// </summary>
		public const string STATE_ATTACK = "AttackAnim";
		public const string STATE_ATTACK_ANIM = "AttackAnim";
		public const string STATE_DIE = "Die";
		public const string STATE_IDLE = "Idle";
		public const string STATE_INCAPACITATED = "Incapacitated";
		public const string STATE_INIT = "Init";
		public const string STATE_INTRO = "Intro";
		public const string STATE_LOOKOUT = "Lookout";
		public const string STATE_PETRIFY = "Petrify";
		public const string STATE_REACH = "Reach";
		public const string STATE_UNSPAWN = "Unspawn";
		public const string STATE_WAIT = "Wait";
		public const string STATE_WANDER = "Wander";

		#endregion

		#region Attributes

		/// <summary>
		/// One entry is added per hit frame event and removed once that hit is resolved. Entries
		/// still pending when Die is entered are each resolved with another strategy attack.
		/// </summary>
		[SerializeField]
		private List<float> mAttackBuffer = null;
		/// <summary>
		/// Holds the top state captured when the first incapacitation begins; on release it decides
		/// between resuming the attack animation and wandering.
		/// </summary>
		[SerializeField]
		private EBrainState mPreviousState = EBrainState.Wander;
		[SerializeField]
		private BrainCooldown mCooldown = null;
		[SerializeField]
		private Actor mCurrentTarget = null;
		/// <summary>
		/// Nesting depth of incapacitations. Only the first increment enters Incapacitated, and
		/// only the decrement that brings it to zero or below leaves it.
		/// </summary>
		[SerializeField]
		private int mIncapacitatedCount = 0;
		/// <summary>
		/// Set when Die is entered or when a Trainer is killed; makes Stop play the death clip and
		/// makes Idle do nothing.
		/// </summary>
		[SerializeField]
		private bool mIsDying = false;
		[SerializeField]
		private bool mIsStarted = false;
		/// <summary>
		/// State chosen by the strategy during the hit frame, applied by OnAttackCompleted when the
		/// attack clip ends.
		/// </summary>
		[SerializeField]
		private EBrainState mNextState = EBrainState.None;
		[SerializeField]
		private Actor mOwner = null;
		[SerializeField]
		private StateMachine mStateMachine = null;
		[SerializeField]
		private BaseStrategy mStrategy = null;
		/// <summary>
		/// Read by the fe_death_01 frame event to decide whether the strategy plays its death
		/// effect.
		/// </summary>
		[SerializeField]
		private bool mNeedPlayDeathFx = true;
		/// <summary>
		/// Target position recorded as an attack animation starts and handed to area damage; reset
		/// to zero on entering Attack.
		/// </summary>
		private Vector3 mLastSeenPosition = Vector3.zero;
		private string[] mAllowedTags = null;
		private EBrainState mDebugState = EBrainState.None;

		#endregion

		/// <summary>
		/// The strategy is set before the state machine because the Init enter handler calls into
		/// it. A role that matches no case leaves the strategy null.
		/// </summary>
		public Brain(Actor aOwner) {
			mOwner				= aOwner;
			mStrategy			= null;
			mIsStarted			= false;
			mAttackBuffer	= new List<float>();
			mCooldown			= new BrainCooldown();
			SetStrategy(mOwner.Info.role);
			InitializeStateMachine();
			BuildAllowedTags();
		}

		/// <summary>
		/// Builds the tag filter that SelectTarget passes to the nearest-enemy search. Trainer and
		/// Hideout are always included; Ranged, Melee and Sky are added only without IgnoreMinion,
		/// with Melee also dropped by IgnoreMelee and Sky dropped for owners tagged Melee. Example:
		/// a Melee owner with no ignore tags gets Trainer, Hideout, Ranged, Melee.
		/// </summary>
		private void BuildAllowedTags() {
			List<string> lTags = new List<string>();
			lTags.Add( Tags.Trainer );
			lTags.Add( Tags.Hideout );
			if(false == mOwner.Tag.HasTag(Tags.IgnoreMinion)) {
				lTags.Add( Tags.Ranged );
				if(false == mOwner.Tag.HasTag(Tags.IgnoreMelee)) {
					lTags.Add( Tags.Melee );
				}
				if(false == mOwner.Tag.HasTag(Tags.Melee)) {
					lTags.Add( Tags.Sky );
				}
			}

			mAllowedTags = lTags.ToArray();
		}

		public BrainCooldown Cooldown {
			get { return mCooldown; }
		}

		public bool IsStarted {
			get { return mIsStarted; }
		}

		public EBrainState State {
			get { return (EBrainState)mStateMachine.State; }
		}

		public Actor Target {
			get { return mCurrentTarget; }
			set { mCurrentTarget = value; }
		}

		public void PlayDeathFx( bool aIsPlay ) {
			mNeedPlayDeathFx = aIsPlay;
		}

		#region Methods

		/// <summary>
		/// aFlush is passed straight to the state machine; Kill and Idle pass true.
		/// </summary>
		private void ChangeState( EBrainState aState, bool aFlush = false ) {
			mStateMachine.ChangeState( aState, aFlush );
		}

		/// <summary>
		/// Restarts the brain on the new strategy from its default state, with the cooldown
		/// cleared. Does nothing while no strategy is assigned.
		/// </summary>
		public void ChangeStrategy( StrategyRanged aStrategy ) {
			if (mStrategy != null) {
				mStrategy = aStrategy;
				mCooldown.Stop();
				mStrategy.Init( mOwner );
				EBrainState lInitialState = mStrategy.GetDefaultState();
				ChangeState( lInitialState );
			}
		}

		/// <summary>
		/// Reads the top state, not State; values without a case, such as None, give an empty
		/// string.
		/// </summary>
		public string GetCurrentStateName() {
			switch ( (EBrainState)mStateMachine.GetTopCurrentState() ) {
				case EBrainState.Attack:
					return STATE_ATTACK;
				case EBrainState.AttackAnim:
					return STATE_ATTACK_ANIM;
				case EBrainState.Die:
					return STATE_DIE;
				case EBrainState.Idle:
					return STATE_IDLE;
				case EBrainState.Incapacitated:
					return STATE_INCAPACITATED;
				case EBrainState.Init:
					return STATE_INIT;
				case EBrainState.Intro:
					return STATE_INTRO;
				case EBrainState.Lookout:
					return STATE_LOOKOUT;
				case EBrainState.Petrify:
					return STATE_PETRIFY;
				case EBrainState.Reach:
					return STATE_REACH;
				case EBrainState.UnSpawn:
					return STATE_UNSPAWN;
				case EBrainState.Wait:
					return STATE_WAIT;
				case EBrainState.Wander:
					return STATE_WANDER;
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The walk direction is the active camera's right axis, negated when the owner is not on
		/// the local player's side. With no current player, Player_01 counts as local, so a
		/// Player_02 actor then walks toward -right.
		/// </summary>
		public Vector3 GetDirection() {
			Vector3 lDirection = Battleground.Instance.ActiveCamera.transform.right;
			EPlayer lSelfPlayer = mOwner.PlayerSide;
			EPlayer lCurPlayer = EPlayer.Player_01;
			if( null != Player.CurrentPlayer ) {
				lCurPlayer = Player.CurrentPlayer.PlayerSide;
			}
			if( lSelfPlayer != lCurPlayer ) {
				lDirection = -lDirection;
			}
			return lDirection;
		}

		/// <summary>
		/// Enters Die with a flush. Only Hideout or Trainer owners then end the match, with WINNER
		/// when the fallen actor is on the other side from the local player. A Hideout is unspawned
		/// and reports final death at once. A Trainer only sets mIsDying, so Stop plays its death
		/// clip and OnAnimDeathCompleted reports later.
		/// </summary>
		public void Kill() {
			ChangeState(EBrainState.Die, true);
			if(mOwner is Hideout || mOwner is Trainer) {
				EMatchResult lMatchResult = EMatchResult.LOOSER;
				if( mOwner.PlayerSide != Player.CurrentPlayer.PlayerSide ) {
					lMatchResult = EMatchResult.WINNER;
				}
				if(mOwner is Hideout) {
					Battleground.Instance.UnSpawn( mOwner, mOwner.IsMine );
					EventManager.Instance.Dispatch( EGlobalEvent.OnFinalDeathCompleted, lMatchResult );
				}
				else {
					mIsDying = true;
				}
				EventManager.Instance.Dispatch( EGlobalEvent.OnGameOver, lMatchResult == EMatchResult.WINNER );
			}
		}

		/// <summary>
		/// Replaces the current target with whatever actor the battleground returns for the id,
		/// with no validity check.
		/// </summary>
		public void SetTarget( int aTargetId ) {
			Actor lTarget = Battleground.Instance.GetActorByID( aTargetId );
			mCurrentTarget = lTarget;
		}

		/// <summary>
		/// Swaps the Dying tag for Petrified and stops movement only on the instance that controls
		/// the owner. It then plays petrify_in, sets health to aHealthValue, rescales the bar and
		/// enters Petrify.
		/// </summary>
		public void Petrify( float aHealthValue ) {
			mOwner.Tag.AddTag( Tags.Petrified );
			mOwner.Tag.RemoveTag( Tags.Dying );

			if( true == GameController.HasControlOf( mOwner ) ) {
				mOwner.Locomotion.Stop();
			}

			mOwner.UMCAnimation.Play( "petrify_in", true );
			mOwner.OverlayController.AddOverlay( EOverlayType.Petrified );
			CommandFacade.Instance.ChangeHealth( mOwner, aHealthValue );
			mOwner.RescaleHealthBar( aHealthValue );

			ChangeState( EBrainState.Petrify );
		}

		/// <summary>
		/// Restarts from the strategy's default state, whatever state was current.
		/// </summary>
		public void Resume() {
			EBrainState lInitialState = mStrategy.GetDefaultState();
			ChangeState( lInitialState );
		}

		/// <summary>
		/// Reference-counted incapacitation. The attack buffer is cleared first, even when the call
		/// is then ignored because the owner is dead or petrified.
		/// </summary>
		public void SetIncapacitated( bool aIsIncapacitated ) {
			mAttackBuffer.Clear();
			if( (false == mOwner.Health.IsDead) && 
				(false == mOwner.Tag.HasOneTag(Tags.Petrified)) ) {
				if( true == aIsIncapacitated ) {
					// On the first incapacitation only, a running attack clip has
					// OnAttackCompleted detached, so its completion cannot switch the state away
					// from Incapacitated.
					if( mIncapacitatedCount <= 0 ) {
						mPreviousState = (EBrainState)mStateMachine.GetTopCurrentState();
						if( mPreviousState == EBrainState.AttackAnim ) {
							mOwner.UMCAnimation.RemoveCompletedEventHandler( OnAttackCompleted );
						}
						ChangeState( EBrainState.Incapacitated );
					}
					mIncapacitatedCount++;

				}
				else {
					// A release counts only when the HasTag check on Frozen and Stunned is false.
					// Example: two stuns followed by two counted releases leave Incapacitated on
					// the second release.
					if( false == mOwner.Tag.HasTag( Tags.Frozen, Tags.Stunned ) ) {
						mIncapacitatedCount--;
						if( mIncapacitatedCount <= 0 ) {
							bool lWasAttacking = mPreviousState == EBrainState.AttackAnim;
							// The attack resumes only if it was interrupted mid-swing and the
							// target is still valid, in range and off cooldown; otherwise the
							// brain wanders.
							if ( lWasAttacking && IsValidTarget(mCurrentTarget) && CanAttack(mCurrentTarget) && !mCooldown.IsInCooldown) {
								ChangeState(EBrainState.AttackAnim);
							}
							else {
								ChangeState(EBrainState.Wander);
							}
						}
					}
				}
			}
		}

		public void Start() {
			mIsStarted = true;
		}

		/// <summary>
		/// Halts state updates. A living owner that is not a Hideout returns to idle. A dying owner
		/// plays death and hands off to OnAnimDeathCompleted, with movement stopped and pending
		/// hits dropped.
		/// </summary>
		public void Stop() {
			if( false == mIsDying ) {
				if( false == mOwner is Hideout ) {
					mOwner.UMCAnimation.Play( "idle", true );
				}
			}
			else {
				mOwner.UMCAnimation.Play( "death", true );
				mOwner.UMCAnimation.AddCompletedEventHandler( OnAnimDeathCompleted );
				if( true == GameController.HasControlOf( mOwner ) ) {
					mOwner.Locomotion.Stop();
				}
				if( mAttackBuffer.Count > 0 ) {
					mAttackBuffer.Clear();
				}
			}
			mIsStarted = false;
		}

		#region Update

		public void Idle() {
			// Unity's bool conversion rejects a missing or destroyed owner. The flush makes Idle
			// replace the current state stack.
			if( mOwner && false == mIsDying ) {
				ChangeState( EBrainState.Idle, true );
				if( false == mOwner is Hideout ) {
					mOwner.UMCAnimation.Play( "idle", true );
				}
			}
		}

		public void Update() {
			// The cooldown keeps ticking even before Start, so a cooldown started earlier still
			// runs out.
			mCooldown.Update();
			if ( mIsStarted ) {
				mStateMachine.Update();
			}
		}

		#endregion

		#region State Methods

		/// <summary>
		/// Resolves the oldest queued hit. If the target has died and no other enemy is both valid
		/// and in range, the damage is skipped and the brain falls back to the default state.
		/// Either way the cooldown starts and the buffer entry is dropped.
		/// </summary>
		private void AttackFrameEvent() {
			if ( mAttackBuffer.Count > 0 ) {
				if( mCurrentTarget != null && mCurrentTarget.Health.IsDead == true && false == SelectTarget( true ) ) {
					mNextState = mStrategy.GetDefaultState();
					// The delay counts from the start of the swing: a delay of 1.5 s at 0.4 s into
					// the clip leaves 1.1 s.
					mCooldown.Start( mOwner.AttackDelay.GetValue(), mOwner.UMCAnimation.CurrentTimeSec );
					if( mAttackBuffer.Count > 0 ) {
						mAttackBuffer.RemoveAt( 0 );
					}
					return;
				}

				// The strategy applies the hit and returns the state to enter when the attack clip
				// completes.
				mNextState = mStrategy.AttackUpdate( mOwner, mCurrentTarget );
				DoAOEDamage();
				mCooldown.Start( mOwner.AttackDelay.GetValue(), mOwner.UMCAnimation.CurrentTimeSec );

				FxAnim lGroundImpactFx = null;
				var name = mOwner.Info.Name;

				// Only these creature names get a ground impact effect; every other name leaves it
				// null and skips the block below.
				switch (name) {
					case "TCreature_Undead_Tank_01":
					case "TCreature_Undead_Tank_02":
					case "TCreature_Nature_Tank_01":
					case "TCreature_Nature_Tank_02":
					case "TCreature_Selrofen_Tank_01":
					case "TCreature_Selrofen_Tank_03":
						lGroundImpactFx = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.GroundImpact03);
						break;
					case "TCreature_Nature_Infantry_03":
						lGroundImpactFx = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.GroundImpact02);
						break;
					case "TCreature_Undead_Infantry_04":
					case "TCreature_Nature_Infantry_04":
						lGroundImpactFx = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.GroundImpact01);
						break;
				}
				if (lGroundImpactFx) {
					// Player_02 effects are turned 180 degrees about Y to face the other way.
					if( mOwner.PlayerSide == EPlayer.Player_02 ) {
						lGroundImpactFx.transform.rotation = Quaternion.Euler( 0.0f, 180.0f, 0.0f );
					}
					else {
						lGroundImpactFx.transform.rotation = Quaternion.Euler( 0.0f, 0.0f, 0.0f );
					}

					lGroundImpactFx.transform.position = mOwner.transform.position;
					lGroundImpactFx.PlayStartAnim();
				}

				EffectTrigger.Trigger( Tags.HealOnDamage, mOwner, null );
				EffectTrigger.Trigger( Tags.InflictDoubleDamage, mOwner, null );
				if( mAttackBuffer.Count > 0 ) {
					mAttackBuffer.RemoveAt( 0 );
				}
			}
		}

		/// <summary>
		/// Only horizontal distance counts: with the owner at x=2, a target at x=5.5 and an
		/// attackRange of 4, the gap of 3.5 is in range.
		/// </summary>
		private bool CanAttack( Actor aTarget ) {
			if( aTarget != null ) {
				Vector3 lTargetPos = aTarget.GetPosition( ECoordSpace.Global );
				float lTargetX = lTargetPos.x;
				float lOwnerX = mOwner.transform.position.x;
				float lDiffX = Mathf.Abs( lOwnerX - lTargetX );
				if( lDiffX <= mOwner.Info.attackRange ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// AttackAnim has no update handler; it is left through OnAttackCompleted, an interruption
		/// or Die.
		/// </summary>
		private void InitializeStateMachine() {
			mStateMachine = new StateMachine();

			mStateMachine.Register( EBrainState.Init, EStateAction.OnEnter, StateInitOnEnter );

			mStateMachine.Register( EBrainState.Intro, EStateAction.OnEnter, StateIntroEnter );
			mStateMachine.Register( EBrainState.Intro, EStateAction.Update, StateIntroUpdate );

			mStateMachine.Register( EBrainState.Attack, EStateAction.OnEnter, StateAttackOnEnter );
			mStateMachine.Register( EBrainState.Attack, EStateAction.Update, StateAttackUpdate );

			mStateMachine.Register( EBrainState.AttackAnim, EStateAction.OnEnter, StateAttackAnimEnter );

			mStateMachine.Register( EBrainState.Reach, EStateAction.OnEnter, StateReachOnEnter );
			mStateMachine.Register( EBrainState.Reach, EStateAction.Update, StateReachUpdate );

			mStateMachine.Register( EBrainState.Wander, EStateAction.OnEnter, StateWanderOnEnter );
			mStateMachine.Register( EBrainState.Wander, EStateAction.Update, StateWanderUpdate );

			mStateMachine.Register( EBrainState.Wait, EStateAction.OnEnter, StateWaitOnEnter );
			mStateMachine.Register( EBrainState.Wait, EStateAction.Update, StateWaitUpdate );

			mStateMachine.Register( EBrainState.Lookout, EStateAction.OnEnter, StateLookoutOnEnter );
			mStateMachine.Register( EBrainState.Lookout, EStateAction.Update, StateLookoutUpdate );

			mStateMachine.Register( EBrainState.Die, EStateAction.OnEnter, StateDieOnEnter );

			mStateMachine.Register( EBrainState.UnSpawn, EStateAction.OnEnter, StateUnspawnOnEnter );

			mStateMachine.Register( EBrainState.Idle, EStateAction.OnEnter, StateIdleOnEnter );

			mStateMachine.Register( EBrainState.Petrify, EStateAction.OnEnter, StatePetrifyEnter );

			mStateMachine.Register( EBrainState.Incapacitated, EStateAction.OnEnter, StateIncapacitatedEnter );
			mStateMachine.Register( EBrainState.Incapacitated, EStateAction.OnExit, StateIncapacitatedExit );

			ChangeState( EBrainState.Init );
		}

		/// <summary>
		/// The target must be alive, active and enabled, must not be a Minion the owner ignores or
		/// a MELEE-role actor the owner ignores, and must finally pass the strategy's own check.
		/// </summary>
		private bool IsValidTarget( Actor aTarget ) {
			if( aTarget != null && aTarget.isActiveAndEnabled && aTarget.Health.IsDead == false ) {
				if( false == aTarget.Tag.HasTag( Tags.Minion ) ||
					false == mOwner.Tag.HasTag( Tags.IgnoreMinion ) ) {
					if( aTarget.Info.role != (int)EActorRole.MELEE ||
						false == mOwner.Tag.HasTag( Tags.IgnoreMelee ) ) {
						return mStrategy.IsValidTarget( aTarget );
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Trainers report final death with the match result and stay on the field; every other
		/// actor moves to UnSpawn.
		/// </summary>
		private void OnAnimDeathCompleted( MovieClipSkeleton aSender ) {
			bool lIsTrainer = mOwner is Trainer;
			if (lIsTrainer) {
				EMatchResult lMatchResult = EMatchResult.LOOSER;
				if (mOwner.PlayerSide != Player.CurrentPlayer.PlayerSide) {
					lMatchResult = EMatchResult.WINNER;
				}

				EventManager.Instance.Dispatch (EGlobalEvent.OnFinalDeathCompleted, lMatchResult);
			}

			mOwner.UMCAnimation.RemoveCompletedEventHandler( OnAnimDeathCompleted );
			mOwner.UMCAnimation.Stop();

			if (!lIsTrainer)
				ChangeState (EBrainState.UnSpawn);
		}

		private void OnAnimFrameEvent( MovieClipSkeleton aSender, string aEventName ) {
			switch( aEventName ) {
				// Frame event names fired from the animation clips.
				case "fe_death_01": {
					if( true == mNeedPlayDeathFx ) {
						mStrategy.PlayFrameEventDeath( mOwner );
					}
					break;
				}
				case "fe_hit_01": {
					// Each hit frame queues an entry and resolves it at once; the buffer only
					// holds entries until they are resolved.
					mAttackBuffer.Add( 0.0f );
					AttackFrameEvent();
					break;
				}
				case "fe_explode_01": {
					// The health check keeps a second explosion frame from killing the owner
					// twice.
					if( false == mOwner.Health.IsDead ) {
						Kill();
						mOwner.Health.Kill();
					}
					break;
				}
			}
		}

		/// <summary>
		/// Detaches itself, so each registration handles one completion. It skips the state change
		/// when the owner is dead, petrified or incapacitated, since those paths set the state
		/// themselves.
		/// </summary>
		private void OnAttackCompleted( MovieClipSkeleton aSender ) {
			mOwner.UMCAnimation.RemoveCompletedEventHandler( OnAttackCompleted );
			if( false == mOwner.Health.IsDead &&
				false == mOwner.Tag.HasOneTag( Tags.Petrified ) &&
				false == mOwner.Tag.HasTag( Tags.Incapacitated ) ) {
				ChangeState( mNextState );
			}
		}

		private void DoAOEDamage() {
			// Runs only for a positive areaRange, centred on the position saved when the swing
			// began.
			if( mOwner.Info.areaRange > 0 ) {
				mStrategy.AOEDamage( mOwner, mLastSeenPosition, mCurrentTarget );
			}
		}

		private void SetStrategy( int aRole ) {
			EActorRole lRole = (EActorRole)aRole;
			switch( lRole ) {
				case EActorRole.MELEE:
					mStrategy = new StrategyMelee();
					break;
				case EActorRole.RANGED:
					mStrategy = new StrategyRanged();
					break;
				case EActorRole.FLYING:
					mStrategy = new StrategyFlying();
					break;
				case EActorRole.TRAINER_RANGED:
					mStrategy = new StrategyTrainerRanged();
					break;
				case EActorRole.TRAINER_MELEE:
					mStrategy = new StrategyTrainerMelee();
					break;
				case EActorRole.HIDEOUT:
					mStrategy = new StrategyHideout();
					break;
			}
		}

		/// <summary>
		/// The completion handler is attached before Play, so the end of the hit clip is always
		/// caught.
		/// </summary>
		private void StateAttackAnimEnter() {
			mOwner.UMCAnimation.AddCompletedEventHandler( OnAttackCompleted );
			mOwner.UMCAnimation.Play( "hit", false );
		}

		private void StateAttackOnEnter() {
			mLastSeenPosition = Vector3.zero;
			mOwner.UMCAnimation.Play( "idle", true );

			if( true == GameController.HasControlOf( mOwner ) ) {
				mOwner.Locomotion.Stop();
			}
		}

		/// <summary>
		/// With a valid target in range, the brain waits out the cooldown, then starts the swing.
		/// Otherwise it retargets: a new target out of range sends it to Reach, one in range keeps
		/// Attack for the next frame, and none returns to the default state.
		/// </summary>
		private void StateAttackUpdate() {
			if( true == IsValidTarget( mCurrentTarget ) && true == CanAttack( mCurrentTarget ) ) {
				if( mCooldown.IsInCooldown == false ) {
					mLastSeenPosition = mCurrentTarget.transform.position;
					ChangeState( EBrainState.AttackAnim );
				}
			}
			else {
				if( true == SelectTarget() ) {
					if( !CanAttack( mCurrentTarget ) ) {
						ChangeState( EBrainState.Reach );
					}
				}
				else {
					EBrainState lNextState = mStrategy.GetDefaultState();
					ChangeState( lNextState );
				}
			}
		}

		private void StateDieOnEnter() {
			// Hits still pending are resolved with the strategy's attack before dying, unless the
			// owner is Kamikaze; the buffer is then cleared.
			mIsDying = true;
			if( true == GameController.HasControlOf( mOwner ) ) {
				mOwner.Locomotion.Stop();
			}

			if( mAttackBuffer.Count > 0 ) {
				if( false == mOwner.Tag.HasOneTag( Tags.Kamikaze ) ) {
					for( int i = 0; i < mAttackBuffer.Count; i++ ) {
						mStrategy.AttackUpdate( mOwner, mCurrentTarget );
					}
				}
				mAttackBuffer.Clear();
			}
			mOwner.Dying();
			mOwner.UMCAnimation.AddCompletedEventHandler( OnAnimDeathCompleted );
		}

		private void StateIdleOnEnter() {}

		private void StateIncapacitatedEnter() {
			// The Incapacitated tag is what OnAttackCompleted checks, and the clip is frozen in
			// place rather than switched.
			mOwner.Tag.AddTag( Tags.Incapacitated );
			if( true == GameController.HasControlOf( mOwner ) ) {
				mOwner.Locomotion.Stop();
			}
			mOwner.UMCAnimation.Stop();
		}

		private void StateIncapacitatedExit() {
			// The clip resumes only for a living owner, so a death during the stun keeps its own
			// animation.
			mOwner.Tag.RemoveTag( Tags.Incapacitated );
			if( false == mOwner.Health.IsDead ) {
				mOwner.UMCAnimation.Resume();
			}
		}

		/// <summary>
		/// The frame event handler attached here is removed when UnSpawn is entered.
		/// </summary>
		private void StateInitOnEnter() {
			mCooldown.Stop();
			mStrategy.Init( mOwner );
			mOwner.UMCAnimation.AddFrameEventHandler( OnAnimFrameEvent );
			EBrainState lNextState = mStrategy.GetDefaultState();
			ChangeState( lNextState );
		}

		/// <summary>
		/// Walks the owner to its side's spawn position; only the local player's actors play the
		/// spawn sound.
		/// </summary>
		private void StateIntroEnter() {
			Vector3 lPosition = Battleground.Instance.GetSpawnPosition( mOwner.PlayerSide );
			mOwner.Locomotion.MoveTo( lPosition );
			mOwner.UMCAnimation.Play( "walk", true );
			mOwner.UpdateWalk();
			if( true == mOwner.IsMine ) {
				FrimaEngine.AudioManager.Instance.PlaySound( mOwner.Info.sfxSpawn );
			}
		}

		/// <summary>
		/// On arrival it announces the side whose intro finished, then switches to the default
		/// state.
		/// </summary>
		private void StateIntroUpdate() {
			if( mOwner.Locomotion.PositionReached ) {
				EventManager.Instance.Dispatch( EGlobalEvent.OnTrainerIntroCompleted, mOwner.PlayerSide );
				EBrainState lNextState = mStrategy.GetDefaultState();
				ChangeState( lNextState );
			}
		}

		private void StateLookoutOnEnter() {
			mOwner.UMCAnimation.Play( "idle", true );
		}

		/// <summary>
		/// Searches within attackRange for any actor tagged Actor, and uses neither mAllowedTags
		/// nor IsValidTarget.
		/// </summary>
		private void StateLookoutUpdate() {
			mCurrentTarget = Battleground.Instance.GetNearestActorEnemyInRange( 
				mOwner,
				mOwner.Info.attackRange,
				ETagFilter.ALL,
				Tags.Actor
			);
			if( mCurrentTarget != null ) {
				ChangeState( EBrainState.Attack );
			}
		}

		private void StatePetrifyEnter() {
			mOwner.UMCAnimation.Play( "petrify", true );
		}

		/// <summary>
		/// The strategy may redirect at once. When it keeps Reach, the owner walks only if the
		/// target is still out of range.
		/// </summary>
		private void StateReachOnEnter() {
			EBrainState lNextState = mStrategy.ReachEnter( mOwner );
			if( lNextState != EBrainState.Reach ) {
				ChangeState( lNextState );
			}
			else {
				if( !CanAttack( mCurrentTarget ) ) {
					if( true == GameController.HasControlOf( mOwner ) ) {
						Vector3 lDirection = GetDirection();
						mOwner.Locomotion.MoveToward( lDirection );
					}
					mOwner.UMCAnimation.Play( "walk", false );
					mOwner.UpdateWalk();
				}
			}
		}

		/// <summary>
		/// Retargets every frame, switches to Attack once the target is in range, and wanders when
		/// no target remains.
		/// </summary>
		private void StateReachUpdate() {
			if( true == SelectTarget() ) {
				if( true == CanAttack( mCurrentTarget ) ) {
					ChangeState( EBrainState.Attack );
				}
			}
			else {
				ChangeState( EBrainState.Wander );
			}
		}

		private void StateUnspawnOnEnter() {
			mOwner.UMCAnimation.RemoveFrameEventHandler( OnAnimFrameEvent );
			Battleground.Instance.UnSpawn( mOwner, mOwner.IsMine );
		}

		private void StateWaitOnEnter() {
			if( true == GameController.HasControlOf( mOwner ) ) {
				mOwner.Locomotion.Stop();
			}
			mOwner.UMCAnimation.Play( "idle", true );
		}

		/// <summary>
		/// Wait and Wander switch back and forth on the strategy's NeedToWait.
		/// </summary>
		private void StateWaitUpdate() {
			if( false == mStrategy.NeedToWait( mOwner ) ) {
				ChangeState( EBrainState.Wander );
			}
		}

		private void StateWanderOnEnter() {
			if( true == GameController.HasControlOf( mOwner ) ) {
				Vector3 lDirection = GetDirection();
				mOwner.Locomotion.MoveToward( lDirection );
			}
			mOwner.UMCAnimation.Play( "walk", false);
			mOwner.UpdateWalk();
		}

		/// <summary>
		/// Waiting takes priority over targeting; a found target stops movement and goes to Reach.
		/// </summary>
		private void StateWanderUpdate() {
			if( true == mStrategy.NeedToWait( mOwner ) ) {
				ChangeState( EBrainState.Wait );
			}
			else {
				if( true == SelectTarget() ) {
					if( true == GameController.HasControlOf( mOwner ) ) {
						mOwner.Locomotion.Stop();
					}
					ChangeState( EBrainState.Reach );
				}
			}
		}

		/// <summary>
		/// Always overwrites mCurrentTarget, setting it to null on failure. With aCheckCanAttack, a
		/// valid target out of range counts as none.
		/// </summary>
		private bool SelectTarget( bool aCheckCanAttack = false ) {
			Actor lTarget = Battleground.Instance.GetActorNearestEnemy( mOwner, ETagFilter.ANY, mAllowedTags );
			if( IsValidTarget( lTarget ) ) {
				if( ( true == aCheckCanAttack ) && ( false == CanAttack( lTarget ) ) ) {
					mCurrentTarget = null;
					return false;
				}

				mCurrentTarget = lTarget;
				return true;
			}

			mCurrentTarget = null;
			return false;
		}

		#endregion

		#region Override

		/// <summary>
		/// Enters a given state directly, repeating Init's setup (cooldown stop, strategy init,
		/// frame handler) without passing through Init.
		/// </summary>
		public void Override( EBrainState aState ) {
			mIsStarted = true;
			mCooldown.Stop();
			mStrategy.Init( mOwner );
			mOwner.UMCAnimation.AddFrameEventHandler( OnAnimFrameEvent );
			
			DoChangeState( aState );
		}

		public void DoChangeState( EBrainState aState ) {
			// AttackAnim requests become Attack, whose update starts the swing only after the
			// range and cooldown checks.
			if( aState == EBrainState.AttackAnim ) {
				aState = EBrainState.Attack;
			}
			ChangeState( aState );
		}

		#endregion

		#endregion
	} // ~Brain

} // ~namespace toa
