/*
 * Abstract base for any unit on the battlefield. Awake caches sibling components, takes a unique
 * ID, creates the BuffSystem and subscribes to game-over and health events. Start calls Init
 * unless IsInitialized is set. Init adds tags, calls the subclass hooks InternalInit,
 * InternalCalculateHealthAndDamage and InternalPostInit in that order, registers with the
 * Battleground, and builds the modifiers, effects, Brain and health bar. It then asks UMCAnimation
 * to create the clip, and OnCreatedInit completes the setup, sets IsInitialized, and raises
 * OnSpawnActor and OnReady. Update drives the brain, buffs, triggers and shadow each frame unless
 * the game is paused; OnDestroy undoes the subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using com.garrarel.snowstorm.toa.module.card.component.data;

using allalor.common.patterns;

using FrimaEngine;

namespace toa
{
	/// <summary>
	/// Unity adds Locomotion, ActorHealth and OverlayController to the GameObject if they are
	/// absent, so the lookups in Awake can find them.
	/// </summary>
	[RequireComponent(typeof(Locomotion), typeof(ActorHealth), typeof(OverlayController))]
	public abstract class Actor : Photon.MonoBehaviour, IComparable<Actor>
	{
		public delegate void ActorDefaultDelegate();
		public event ActorDefaultDelegate OnReady;
		public event ActorDefaultDelegate OnUpdateTriggers;

		/// <summary>
		/// Minions drop the "TCreature_" prefix from their template name, so "TCreature_X" becomes
		/// "X"; every other actor reports "Trainer".
		/// </summary>
		public string ActorName
		{
			get
			{
				if (this is Minion)
				{
					return Info.Name.Replace("TCreature_", string.Empty);
				}
				else
				{
					return "Trainer";
				}
			}
		}

		public FloatModifier AttackDelay { get; protected set; }
		public float BaseInfluence { get; protected set; }
		public Brain Brain { get; protected set; }
		public OverlayController OverlayController { get; private set; }
		public BuffSystem Buffs { get; protected set; }
		public FloatModifier Damage { get; protected set; }
		public EFaction Faction { get; protected set; }
		public ActorHealth Health { get; private set; }
		/// <summary>
		/// Scales with remaining health: a base of 10 at 40% health gives 4. It is 0 when maximum
		/// health is 0, because HealthPercentage returns 0 in that case.
		/// </summary>
		public float Influence { get { return BaseInfluence * Health.HealthPercentage(); } }
		public ActorTemplate Info { get; set; }
		public string ActorTemplateId { get { return mActorTemplateId; } }
		public bool IsInitialized { get; protected set; }
		public bool IsMine { get { return PlayerSide == Player.CurrentSide; } }
		/// <summary>
		/// Reads mRenderer, which is assigned only in OnCreatedInit, so this property is usable
		/// only after animation creation has finished.
		/// </summary>
		public bool IsVisible { get { return mRenderer.isVisible; } }
		public Locomotion Locomotion { get; private set; }
		public EPlayer PlayerSide { get { return (EPlayer)mPlayerSide; } }
		public TagObject Tag { get; protected set; }
		public FloatModifier TimeScale { get { return mTimeScale; } }
		public UMCAnimation UMCAnimation { get; protected set; }
		public int UniqueID { get { return mUniqueID; } }
		public FloatModifier WalkSpeed { get; protected set; }

		public bool IsBrutalKill { get { return mIsBrutalKill; } }

		[SerializeField]
		private SpriteRenderer m_Shadow;

		[SerializeField]
		protected string m_SortingLayer;

		[SerializeField]
		protected int m_SortingOrder;

		protected string mActorTemplateId;
		private int mPlayerSide;
		protected int mUniqueID;
		protected HealthBar mHealthBarRef;
		/// <summary>
		/// Init replaces this with a new modifier, so changes made before Init are dropped.
		/// </summary>
		private FloatModifier mTimeScale = new FloatModifier(0f);
		/// <summary>
		/// Shared by all actors and incremented in GenerateID, so IDs start at 1 and are never
		/// repeated within a session.
		/// </summary>
		private static int mCurrentUID;
		private Renderer mRenderer;
		protected List<EffectTrigger> mTriggers;
		private bool mIsBrutalKill;

		public abstract int GetLevel();
		public abstract void SetLevel(int aLevel);
		public abstract void SetTemplateId(string aTemplateId);
		protected abstract void InternalCalculateHealthAndDamage();
		protected abstract void InternalInit();
		protected abstract void InternalPostInit();

		/// <summary>
		/// Generates the base stats.
		/// </summary>
		/// <param name="aLevel">Level.</param>
		/// <param name="aTemplate">A template.</param>
		/// <param name="aPrimaryStat">HP</param>
		/// <param name="aSecondaryStat">Damage (based on HP)</param>
		public static void GetBasedStats(int aLevel, ActorTemplate aTemplate, out float aPrimaryStat, out float aSecondaryStat)
		{
			// The primary stat is quadratic in level and rounded, and the secondary stat is
			// derived from that rounded value. For example, statA 1, statB 2, statC 3 at level 2
			// give 4 + 4 + 3 = 11; with statMultiplier 0.3 the secondary stat is 3.3, rounded to
			// 3.
			float aLevelF = aLevel;
			
			aPrimaryStat = aTemplate.statA * aLevelF * aLevelF + aTemplate.statB  * aLevelF + aTemplate.statC;
			aPrimaryStat = Mathf.Round(aPrimaryStat);

			aSecondaryStat = Mathf.Round((aPrimaryStat * aTemplate.statMultiplier));

		}
		public void Awake()
		{
			// Cleared so that Start runs Init; it becomes true only in OnCreatedInit.
			IsInitialized = false;


			GenerateID();

			Buffs = new BuffSystem(this);

			mHealthBarRef = gameObject.GetComponentSafe<HealthBar>();
			UMCAnimation = gameObject.GetComponentSafe<UMCAnimation>();
			Tag = gameObject.GetComponentSafe<TagObject>();
			Locomotion = gameObject.GetComponentSafe<Locomotion>();
			Health = gameObject.GetComponentSafe<ActorHealth>();
			OverlayController = gameObject.GetComponentSafe<OverlayController>();
			// Matched by RemoveListener in both OnDestroy and OnGameOver.
			MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
			Health.OnDamage += OnActorTakeDamage;
			Health.OnAfterDeath += OnAfterDeath;
		}

		public void ChangeAnimation(string aAnimation)
		{
			UMCAnimation.Play(aAnimation);
			// The current time-scale modifier reaches the animation only through this call, so
			// IncreaseTimeScale and DecreaseTimeScale take visible effect at the next
			// ChangeAnimation.
			UpdateAnimScale();
		}

		public int CompareTo(Actor aActor)
		{
			// A null argument makes this actor compare as greater.
			if (aActor == null)
			{
				return 1;
			}
			int tCompare = transform.position.x.CompareTo(aActor.transform.position.x);

			// Inverse compare for right side
			if (PlayerSide == EPlayer.Player_01)
			{
				// The sign depends only on this actor's side, not on aActor's. For Player_01, an
				// actor with a larger x compares as smaller, so an ascending sort puts the highest
				// x first.
				return -tCompare;
			}

			return tCompare;
		}

		public void DecreaseTimeScale(float aScale, bool aPercentage)
		{
			mTimeScale.Decrease(aScale, false);
		}

		public void Flip(bool aIsFlip)
		{
			Vector3 tScale = gameObject.transform.localScale;

			// The x scale is negated only when its sign disagrees with the request. Calling
			// Flip(true) twice therefore leaves the scale at -1, not back at 1, and a zero x scale
			// never changes.
			if ((aIsFlip && tScale.x > 0) ||
				 	   (aIsFlip == false && tScale.x < 0))
			{
				tScale.x = -tScale.x;
				gameObject.transform.localScale = tScale;
			}
		}

		public void IncreaseTimeScale(float aScale, bool aPercentage)
		{
			mTimeScale.Increase(aScale);
		}

		public void Init()
		{
			Tag.RemoveAllTags();
			Tag.AddTag(Tags.Actor);
			Tag.AddTag(Tags.PlayerSideTag(PlayerSide));

			// locked the trainer to selrofen, because the faction is for the minions.
			Faction = EFaction.Selrofen;
			// InternalInit runs after the faction is set to Selrofen, so a subclass can override it,
			// and before the role tags read Info.
			InternalInit();

			// Flying actors are tagged Sky, hideouts get no height tag, and every other role is
			// tagged Ground.
			if (Info.role == (int)EActorRole.FLYING)
			{
				Tag.AddTag(Tags.Sky);
			}
			else if (Info.role == (int)EActorRole.HIDEOUT)
			{
				//Nothing...For target priority they don't need a tag..
			}
			else
			{
				Tag.AddTag(Tags.Ground);
			}

			Tag.AddTag(((EFamily)Info.family).ToString());

			// The modifiers are rebuilt from the template on each Init, and the locomotion speed
			// is taken from the new WalkSpeed.
			mTimeScale = new FloatModifier(0f);
			WalkSpeed = new FloatModifier(Info.walkSpeed);
			Locomotion.SetMaxSpeed(WalkSpeed.GetValue());
			AttackDelay = new FloatModifier(Info.attackSpeed);

			// Registration happens before InternalCalculateHealthAndDamage and before the Brain is
			// created.
			MonoSingleton<Battleground>.Instance.AddActorToBattleground(this);

			InternalCalculateHealthAndDamage();

			// Defaults to this actor's own side, so without a current player the health bar treats
			// the actor as local.
			EPlayer tLocalUserSide = (EPlayer)mPlayerSide;

			InitializeAnim();
			InitEffects();

			Brain = new Brain(this);

			if (Player.CurrentPlayer != null)
			{
				tLocalUserSide = Player.CurrentPlayer.PlayerSide;
			}

			if (mHealthBarRef != null)
			{
				// Size 0 maps to Medium; any other size is shifted down by one, so size 1 becomes
				// health-bar size value 0.
				if (Info.size == 0)
				{
					mHealthBarRef.Init(GetLevel(), PlayerSide == tLocalUserSide, EHealthBarSize.Medium, Health.GetMaximum());
				}
				else
				{
					mHealthBarRef.Init(GetLevel(), PlayerSide == tLocalUserSide, (EHealthBarSize)(Info.size - 1), Health.GetMaximum());
				}
				
			}

			InternalPostInit();

			// The rest of the setup (renderer, shadow, health bar, IsInitialized, OnReady) runs
			// only when UMCAnimation invokes OnCreatedInit.
			UMCAnimation.Create(this.GetComponent<RuntimeMovieClip>(), OnCreatedInit);

			SyncTransform tSyncTransform = this.gameObject.GetComponent<SyncTransform>();
			if (tSyncTransform != null)
			{
				// Transform syncing stays on only in a PvP match that is not against the AI.
				if (!GameController.IsPvp || GameController.IsPlayingVersusIA)
					tSyncTransform.enabled = false;
			}
		}

		public bool IsInFrontOf(Actor aActor)
		{
			float tSelfPosX = transform.position.x;
			float tActorPosX = aActor.GetPosition(ECoordSpace.Global).x;

			// Flipped units and hideouts face toward negative x, so "in front" means a lower x.
			// Equal x is never in front.
			if (UMCAnimation.Flip || Info.role == (int)EActorRole.HIDEOUT)
			{
				if (tSelfPosX > tActorPosX)
				{
					return true;
				}
			}
			else
			{
				if (tSelfPosX < tActorPosX)
				{
					return true;
				}
			}

			return false;
		}

		public void OnDestroy()
		{
			MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
			// Health is checked before unsubscribing because the component may already be
			// destroyed during teardown.
			if (Health)
			{
				Health.OnDamage -= OnActorTakeDamage;
				Health.OnAfterDeath -= OnAfterDeath;
			}
			RemoveTriggers();
			// The Battleground is only accessed here if its singleton already exists.
			if (MonoSingleton<Battleground>.IsInstantiated)
			{
				MonoSingleton<Battleground>.Instance.RemoveActorFromBattleground(this);
			}
		}

		public void SetActorTemplateId(string aTemplateId)
		{
			mActorTemplateId = aTemplateId;
		}

		public void BrutalKill()
		{
			// The flag is set before Health.BrutalKill so that ActorHealth.OnDeath skips
			// OnBeforeDeath and the actor cannot be kept alive.
			mIsBrutalKill = true;
			Health.BrutalKill();
		}

		public void SetInFog(bool aInFog, bool aApplyVisual = true)
		{
			// Does nothing until OnCreatedInit has assigned mRenderer. Once it is assigned, the
			// fog tags are always swapped, and visuals change only when aApplyVisual is true.
			if (mRenderer)
			{
				if (aInFog)
				{
					Tag.AddTag(Tags.InFOW);
					Tag.RemoveTag(Tags.NotInFOW);
					if (aApplyVisual)
					{
						if (IsVisible)
						{
							ShowInFog(false);
						}
						if (mHealthBarRef != null && mHealthBarRef.IsShown)
						{
							mHealthBarRef.Show(false, true);
						}
						if (m_Shadow)
						{
							m_Shadow.enabled = false;
						}
					}
				}
				else
				{
					Tag.RemoveTag(Tags.InFOW);
					Tag.AddTag(Tags.NotInFOW);
					if (aApplyVisual)
					{
						if (!IsVisible)
						{
							ShowInFog(true);
						}
						// Actors tagged Dying never get their health bar back when leaving the
						// fog.
						if (mHealthBarRef != null && !mHealthBarRef.IsShown && !Tag.HasOneTag(Tags.Dying))
						{
							mHealthBarRef.Show(true, false);
						}
						if (m_Shadow)
						{
							m_Shadow.enabled = true;
						}
					}
				}
			}
		}

		protected virtual void ShowInFog(bool aIsShow)
		{
			mRenderer.enabled = aIsShow;
		}

		public void SetPlayerSide(EPlayer aPlayerSide)
		{
			mPlayerSide = (int)aPlayerSide;
		}

		public void Start()
		{
			if (!IsInitialized)
			{
				Init();
			}
		}

		public void Update()
		{
			// Each frame the order is Brain, then buffs, then effect triggers, then the shadow
			// position; nothing runs while the game is paused.
			if (!GameController.mGamePaused)
			{
				if (Brain != null)
				{
					Brain.Update();
				}
				Buffs.Update();
				if (OnUpdateTriggers != null)
				{
					OnUpdateTriggers();
				}
				if (UMCAnimation != null && UMCAnimation.IsAnchorExist("shadow"))
				{
					UMCAnimation.UpdateTransform("shadow", m_Shadow.transform);

					if (Info.role == (int)EActorRole.FLYING)
					{
						Vector3 newPos = m_Shadow.transform.localPosition;
						// A flying actor's shadow is lowered by FLYING_HEIGHT from the anchor so
						// it sits below the body.
						newPos.y = newPos.y - StrategyFlying.FLYING_HEIGHT;
						m_Shadow.transform.localPosition = newPos;
					}
					
				}
			}
		}

		public void UpdateAttackDelay()
		{
			// Stops the cooldown once the elapsed time reaches the current attack delay; with a
			// delay of 1.5, a cooldown at 1.5 seconds or more is stopped.
			if (Brain.Cooldown.ElapsedCooldownTime >= AttackDelay.GetValue())
			{
				Brain.Cooldown.Stop();
			}
		}

		public void UpdateWalk()
		{
			// Re-reads WalkSpeed so that a changed modifier reaches both the locomotion and the
			// animation playback.
			float tSpeed = WalkSpeed.GetValue();
			Locomotion.SetMaxSpeed(tSpeed);
			UMCAnimation.ResetAndScaleTime(tSpeed);
		}

		protected void GenerateID()
		{
			// The pre-increment means the first actor gets ID 1 and no actor gets 0.
			mUniqueID = ++mCurrentUID;
		}

		protected virtual void InitializeAnim()
		{
			// The second argument is true only for Player_02.
			UMCAnimation.Init(Info.animationName, PlayerSide == EPlayer.Player_02);
		}

		private void ApplyShadow()
		{
			if (m_Shadow)
			{
				// Sizes 1 to 3 set a fixed shadow scale; any other size keeps the prefab's scale.
				if (Info.size == 1)
				{
					m_Shadow.transform.localScale = new Vector3(0.2f, 0.6f, 1f);
				}
				else if (Info.size == 2)
				{
					m_Shadow.transform.localScale = new Vector3(0.5f, 1.0f, 1f);
				}
				else if (Info.size == 3)
				{
					m_Shadow.transform.localScale = new Vector3(1.0f, 1.0f, 1f);
				}


				if (UMCAnimation.IsAnchorExist("shadow"))
				{
					UMCAnimation.UpdateTransform("shadow", m_Shadow.transform);

					if (Info.role == (int)EActorRole.FLYING)
					{
						Vector3 newPos = m_Shadow.transform.localPosition;
						newPos.y = newPos.y - StrategyFlying.FLYING_HEIGHT;
						m_Shadow.transform.localPosition = newPos;
					}
				}
			}

		}

		private void InitEffects()
		{
			// Up to three template effect slots are read. Empty slots are skipped, and a null
			// result from the factory is not stored.
			mTriggers = new List<EffectTrigger>();
			if (!string.IsNullOrEmpty(Info.effect1))
			{
				Effect tMyEffect = Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<Effect>(Info.effect1);
				InstanciateEffect(tMyEffect);
			}
			if (!string.IsNullOrEmpty(Info.effect2))
			{
				Effect tMyEffect = Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<Effect>(Info.effect2);
				InstanciateEffect(tMyEffect);
			}
			if (!string.IsNullOrEmpty(Info.effect3))
			{
				Effect tMyEffect = Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<Effect>(Info.effect3);
				InstanciateEffect(tMyEffect);
			}
		}

		private void InstanciateEffect(Effect aEffectInfo)
		{
			EffectTrigger tEffect = EffectFactory.CreateEffect(this, aEffectInfo);
			if (tEffect != null)
			{
				mTriggers.Add(tEffect);
			}
		}

		public void SetPosition(Vector3 tPos, ECoordSpace aSpace = ECoordSpace.Global)
		{
			switch (aSpace)
			{
				case ECoordSpace.Local:
					transform.localPosition = tPos;
					break;

				case ECoordSpace.Global:
					transform.position = tPos;
					break;
			}
		}

		public Vector3 GetPosition(ECoordSpace aSpace = ECoordSpace.Global)
		{
			switch (aSpace)
			{
				case ECoordSpace.Local:
					return transform.localPosition;

				case ECoordSpace.Global:
					return transform.position;

				default:
					return Vector3.zero;
			}
		}

		public Vector3 GetShadowPosition()
		{
			// Falls back to the actor's own position when the animation has no shadow anchor.
			if (UMCAnimation.IsAnchorExist("shadow"))
				return m_Shadow.transform.position;
			else
				return transform.position;
		}

		protected virtual void OnActorTakeDamage(float aAmount)
		{
			// Petrified actors play a special hit animation; the damage overlay is added in every
			// case.
			if (Tag.HasOneTag(Tags.Petrified))
			{
				UMCAnimation.Play("petrify_hit");
			}
			OverlayController.AddDamageOverlay();
		}

		private void OnAfterDeath()
		{
			// Losing the hideout (the tower) counts as the player's death.
			if (Info.role == (int)EActorRole.HIDEOUT)
			{
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPlayerDeath);
			}
			Buffs.Clear();
			RemoveTriggers();
			Brain.Kill();
		}

		private void OnCreatedInit(MovieClipSkeleton aMovieClip)
		{
			UMCAnimation.AddUMCMaterialProperty();
			OverlayController.Init(UMCAnimation.CustomShader);

			// Shadows are applied to every role except the hideout.
			if (Info.role != (int)EActorRole.HIDEOUT) // if not a tower
				ApplyShadow();


			// mRenderer is assigned here, which enables SetInFog and IsVisible.
			mRenderer = GetComponent<Renderer>();
			mRenderer.sortingLayerName = m_SortingLayer;
			mRenderer.sortingOrder = m_SortingOrder;

			SetHealthbarPosition();

			mHealthBarRef.Flip(PlayerSide, MonoSingleton<Battleground>.Instance.ActiveCamera);

			// Set only after the renderer, shadow and health bar are ready, just before the spawn
			// event and OnReady fire.
			IsInitialized = true;

			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnSpawnActor, this);

			if (OnReady != null)
			{
				OnReady();
			}
		}

		private void OnGameOver(bool aIsWin)
		{
			// Removes itself first, so the handler runs at most once. Buffs and Brain are
			// null-checked because game over can arrive before they exist.
			MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
			RemoveTriggers();
			if (Buffs != null)
			{
				Buffs.Clear();
			}
			if (Brain != null)
			{
				Brain.Idle();
			}
		}

		private void RemoveTriggers()
		{
			// Each trigger is cleaned and then the list is cleared, so a later call from
			// OnAfterDeath, OnGameOver or OnDestroy finds nothing left to clean.
			if (mTriggers != null)
			{
				for (int i = 0; i < mTriggers.Count; i++)
				{
					if (mTriggers[i] != null)
					{
						mTriggers[i].Clean();
					}
				}
				mTriggers.Clear();
			}
		}

		private void SetHealthbarPosition()
		{
			if (UMCAnimation.IsAnchorExist("healthbar"))
			{
				// The anchor's world position is converted to an offset from the actor.
				Vector3 tPos = UMCAnimation.GetAnchorPosition("healthbar");
				mHealthBarRef.SetPosition(tPos - transform.position);
			}
			else
			{
				// Without a health-bar anchor the height is chosen by body size; a size not listed
				// here leaves the position unchanged.
				switch ((EBodySize)Info.size)
				{
					case EBodySize.SMALL:
						mHealthBarRef.SetPosition(new Vector3(0f, 2f, 0f));
						break;

					case EBodySize.MEDIUM:
						mHealthBarRef.SetPosition(new Vector3(0f, 2.5f, 0f));
						break;

					case EBodySize.BIG:
						mHealthBarRef.SetPosition(new Vector3(0f, 3f, 0f));
						break;
				}
			}
		}

		private void UpdateAnimScale()
		{
			float tAnimDelay = 1f;
			// The animation time scale equals the current value of mTimeScale.
			UMCAnimation.CurrentTimeScale = tAnimDelay * mTimeScale.GetValue();
		}

		public virtual void Dying()
		{
			// The Dying tag also stops SetInFog from showing the health bar again.
			Tag.AddTag(Tags.Dying);
			mHealthBarRef.Show(false, true);
		}

		public void RescaleHealthBar(float aHealth)
		{
			mHealthBarRef.MaxHealth = aHealth;
		}
	}
}
