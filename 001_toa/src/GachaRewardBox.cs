/*
 * Drives a gacha reward box through a state machine registered in Awake. LOAD builds the movie
 * clip, and its creation callback moves to SHOW. MoveToOpen and ReadyToOpen are called from
 * outside, while Open and Close drive the open, rarity-in, rarity-idle and rarity-out cycle. Most
 * moves between states come from Update polling whether the clip has stopped or which state the
 * external Animator is in. Clip frame events raise the card events, and mIsReady lets Open and
 * Close act only while the box waits for input.
 */
using System;
using allalor.common.utils;
using FrimaEngine;
using allalor.common.patterns;
using toa;
using UnityEngine;

[RequireComponent(typeof(UMCAnimation))]
public class GachaRewardBox : UnityBehaviour
{
	private UMCAnimation mAnimation;
	private Animator mAnimator;
	/// <summary>
	/// Lower-cased rarity name set by Open. It serves as the animation prefix (for example
	/// "epic_in") and as input to GetRarityFromName, so it must be one of the four known names.
	/// </summary>
	private string mCardRarity;
	/// <summary>
	/// Set by Close so the OPEN state goes to CLOSE instead of RARITY_IN. It is cleared again when
	/// SHOW is entered.
	/// </summary>
	private bool mIsClosing = false;
	private bool mIsReady = false;
	/// <summary>
	/// Becomes true once OPEN has been entered. It decides whether Open must first play the shown
	/// card's out clip.
	/// </summary>
	private bool mIsOpen = false;
	/// <summary>
	/// Kept so that a tint set before the clip exists can be applied in OnCreated.
	/// </summary>
	private Color mTint = Color.white;
	/// <summary>
	/// Only the first RARITY_IN plays the box opening clip and raises OnShowFx with true. Later
	/// ones play the rarity "in" clip instead.
	/// </summary>
	private bool mFirstOpening = true;
	/// <summary>
	/// Reapplied in OnCreated, so a feature set before loading finishes is applied to the created
	/// clip.
	/// </summary>
	private string mCurrentFeature = string.Empty;

	public event RewardBoxDelegate OnClose;
	public event RewardBoxDelegate OnHideCard;
	public event RewardBoxDelegate OnMoveToOpenCompleted;
	public event RewardBoxDelegate OnShowCard;
	public event RewardBoxFxDelegate OnShowFx;
	public event RewardBoxUpdateDelegate OnUpdateCard;

	public delegate void RewardBoxDelegate();
	public delegate void RewardBoxFxDelegate(ERarity aRarity, bool aFirstTime);
	public delegate void RewardBoxUpdateDelegate(Vector3 aPosition);

	public bool IsReady
	{
		get
		{
			return mIsReady;
		}
	}

	private StateMachine mStateMachine;

	enum EState
	{
		LOAD,
		SHOW,
		MOVE_TO_OPEN,
		IDLE,
		READY_TO_OPEN,
		OPEN,
		RARITY_IN,
		RARITY_IDLE,
		RARITY_OUT,
		CLOSE
	}

	public void Awake()
	{
		mAnimation = UnityUtils.GetComponentSafe<UMCAnimation>(this.gameObject);

		mStateMachine = new StateMachine();

		mStateMachine.Register(EState.LOAD, EStateAction.OnEnter, StateLoadOnEnter);

		mStateMachine.Register(EState.SHOW, EStateAction.OnEnter, StateShowOnEnter);

		mStateMachine.Register(EState.MOVE_TO_OPEN, EStateAction.OnEnter, StateMoveToOpenOnEnter);
		mStateMachine.Register(EState.MOVE_TO_OPEN, EStateAction.Update, StateMoveToOpenUpdate);

		mStateMachine.Register(EState.IDLE, EStateAction.OnEnter, StateIdleOnEnter);

		mStateMachine.Register(EState.READY_TO_OPEN, EStateAction.OnEnter, StateReadyToOpenOnEnter);
		mStateMachine.Register(EState.READY_TO_OPEN, EStateAction.OnExit, StateReadyToOpenOnExit);

		mStateMachine.Register(EState.OPEN, EStateAction.OnEnter, StateOpenOnEnter);
		mStateMachine.Register(EState.OPEN, EStateAction.Update, StateOpenUpdate);

		mStateMachine.Register(EState.RARITY_IN, EStateAction.OnEnter, StateRarityInOnEnter);
		mStateMachine.Register(EState.RARITY_IN, EStateAction.Update, StateRarityInUpdate);

		mStateMachine.Register(EState.RARITY_IDLE, EStateAction.OnEnter, StateRarityIdleOnEnter);
		mStateMachine.Register(EState.RARITY_IDLE, EStateAction.Update, StateRarityIdleUpdate);

		mStateMachine.Register(EState.RARITY_OUT, EStateAction.OnEnter, StateRarityOutOnEnter);
		mStateMachine.Register(EState.RARITY_OUT, EStateAction.Update, StateRarityOutUpdate);

		mStateMachine.Register(EState.CLOSE, EStateAction.OnEnter, StateCloseOnEnter);
		mStateMachine.Register(EState.CLOSE, EStateAction.Update, StateCloseUpdate);

		// LOAD is entered only after every handler is registered, so its OnEnter handler runs and
		// starts clip creation.
		mStateMachine.ChangeState(EState.LOAD);
	}

	private void OnDestroy()
	{
		OnClose = null;
		OnHideCard = null;
		OnMoveToOpenCompleted = null;
		OnShowCard = null;
		OnShowFx = null;
		OnUpdateCard = null;
	}

#region ARENA
	GachaArenaIconHandler mArenaIconHandler;

	/// <summary>
	/// Records the scale here so that ResetScale can restore it. The arena icon, when present, is
	/// shown and its ready event is subscribed.
	/// </summary>
	private void Start()
	{
		mArenaIconHandler = gameObject.GetComponentInChildren<GachaArenaIconHandler>();

		if (mArenaIconHandler != null)
		{
			mArenaIconHandler.gameObject.SetActive(true);
			mArenaIconHandler.OnAnimationReady += OnArenaIconReady;
		}

		mInitialPackScale = this.transform.localScale;
	}

	public void ResetScale()
	{
		this.transform.localScale = mInitialPackScale;
	}

	/// <summary>
	/// Unsubscribes first so the rank is looked up once. The player's PvP rank is mapped through
	/// the parameter table to a rank type for the icon.
	/// </summary>
	private void OnArenaIconReady()
	{
		mArenaIconHandler.OnAnimationReady -= OnArenaIconReady;

		var PvpStats = MonoSingleton<DataManager>.Instance.GetPVPStats();
		var PvpRank = MonoSingleton<ParameterManager>.Instance.GetPvpRank(PvpStats.rank);

		mArenaIconHandler.SetPlayerRank((ERankType)PvpRank.rankType);

		mArenaIconHandler.PlayIdle();
	}
#endregion

	/// <summary>
	/// Acts only while waiting for input. It goes through RARITY_OUT; when that clip ends, OPEN is
	/// entered, and with mIsClosing set it moves on to CLOSE.
	/// </summary>
	public void Close()
	{
		if (mIsReady)
		{
			mIsClosing = true;
			mIsReady = false;

			mStateMachine.ChangeState(EState.RARITY_OUT);
		}
	}

	public void MoveToOpen(Animator aAnim)
	{
		mAnimator = aAnim;
		// The Animator is stored even when the box is not in SHOW. MOVE_TO_OPEN and CLOSE both
		// drive it.
		if (mStateMachine.GetTopCurrentState() == (int)EState.SHOW)
		{
			mStateMachine.ChangeState(EState.MOVE_TO_OPEN);
		}
	}

	/// <summary>
	/// If a card is already shown, its out clip plays first (RARITY_OUT, then OPEN); otherwise OPEN
	/// is entered directly. Clearing mIsReady blocks further calls until RARITY_IDLE or the
	/// "fe_card_in" event sets it again.
	/// </summary>
	public void Open(string aRarity)
	{
		if (mIsReady)
		{
			mCardRarity = aRarity.ToLower();

			if (mIsOpen)
			{
				mStateMachine.ChangeState(EState.RARITY_OUT);
			}
			else
			{
				mStateMachine.ChangeState(EState.OPEN);
			}

			mIsReady = false;
		}
	}

	public void Show()
	{
		mStateMachine.ChangeState(EState.SHOW);
	}

	public void ReadyToOpen()
	{
		mStateMachine.ChangeState(EState.READY_TO_OPEN);
	}

	public void SetAnchorPoint(RectTransform aTransform)
	{
		transform.SetParent(aTransform);
		transform.localPosition = Vector3.zero;
	}

	public void Update()
	{
		if (mStateMachine != null)
		{
			mStateMachine.Update();
		}
	}

	/// <summary>
	/// Matches lower-case names only; any other name throws.
	/// </summary>
	private ERarity GetRarityFromName(string aName)
	{
		switch (aName)
		{
			case "common": return ERarity.COMMON;
			case "rare": return ERarity.RARE;
			case "epic": return ERarity.EPIC;
			case "legendary": return ERarity.LEGENDARY;
		}

		throw new Exception("GachaRewardBox - Unknown rarity!");
	}

	#region Features
	Vector3 mInitialPackScale;

	public void SetFeature(string aFeatureName)
	{
		mCurrentFeature = aFeatureName;
		mAnimation.SetFeatures(new string[] { aFeatureName });
	}

	public void SetColor(Color aColor)
	{
		mTint = aColor;
		if (mAnimation && mAnimation.CustomShader)
		{
			mAnimation.CustomShader.SetTint(aColor);
		}
	}
	#endregion

	/// <summary>
	/// "fe_card_fx" passes the current mFirstOpening, and any exception from the rarity lookup or
	/// the listener is caught and ignored. "fe_card_in" marks the box ready only when a listener is
	/// attached.
	/// </summary>
	void OnAnimFrameEvent(MovieClipSkeleton aSender, string aEventName)
	{
		switch (aEventName)
		{
			case "fe_card_fx":
				if (OnShowFx != null)
				{
					try
					{
						OnShowFx(GetRarityFromName(mCardRarity), mFirstOpening);
					}
					catch(Exception aException) {}
				}
				break;
			case "fe_card_in":
				if (OnShowCard != null)
				{
					mIsReady = true;
					OnShowCard();
				}
				break;
			case "fe_card_out":
				if (OnHideCard != null)
				{
					OnHideCard();
				}
				break;
		}
	}

	/// <summary>
	/// Once the clip exists, this hooks frame events, applies the stored tint and feature, then
	/// enters SHOW.
	/// </summary>
	void OnCreated(MovieClipSkeleton aSender)
	{
		mAnimation.AddFrameEventHandler(OnAnimFrameEvent);

		if (mAnimation.CustomShader)
		{
			mAnimation.CustomShader.SetTint(mTint);
		}

		if (mCurrentFeature != string.Empty)
		{
			SetFeature(mCurrentFeature);
		}

		mStateMachine.ChangeState(EState.SHOW);
	}

	// States
	void StateCloseOnEnter()
	{
		mAnimator.SetBool("isOpen", false);
	}

	void StateCloseUpdate()
	{
		// Polls Animator layer 0 until it reaches "Waiting". OnClose and the currency update fire
		// only when OnClose has a listener; the clip is stopped and the box idles either way.
		if (mAnimator.GetCurrentAnimatorStateInfo(0).IsName("Waiting"))
		{
			if (OnClose != null)
			{
				OnClose();
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
			}

			this.mAnimation.Stop();

			mStateMachine.ChangeState(EState.IDLE);
		}
	}

	void StateIdleOnEnter()
	{
		if (mArenaIconHandler != null)
		{
			mArenaIconHandler.PlayIdle();
		}
	}

	void StateLoadOnEnter()
	{
		mAnimation.Create(this.GetComponent<RuntimeMovieClip>(), OnCreated);
	}

	void StateMoveToOpenOnEnter()
	{
		mAnimator.SetBool("isOpen", true);
	}

	void StateMoveToOpenUpdate()
	{
		// Polls Animator layer 0 until it reaches "Idle", then reports completion and idles.
		if (mAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
		{
			if (OnMoveToOpenCompleted != null)
			{
				OnMoveToOpenCompleted();
			}

			mStateMachine.ChangeState(EState.IDLE);
		}
	}

	void StateOpenOnEnter()
	{
		// On a first open, this plays the opening sound and the box opening-out clip. When the box
		// is already open and closing, it plays the closing sound. With mIsClosing set, it also
		// shows box_idle and jumps straight to CLOSE. When the box is already open and not
		// closing, nothing plays here, so StateOpenUpdate finds the clip stopped and moves to
		// RARITY_IN.
		if (!mIsOpen || mIsClosing)
		{
			if (!mIsOpen)
			{
				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Opening.ToString(), 1, 0, 0);

				mAnimation.Play("box_openning_out", true);

				if (mArenaIconHandler != null)
				{
					mArenaIconHandler.PlayOpenningOut();
				}
			}
			else
			{
				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_Closing.ToString(), 1, 0, 0);
			}

			if (mIsClosing)
			{
				mAnimation.Play("box_idle", true);

				if (mArenaIconHandler != null)
				{
					mArenaIconHandler.PlayIdle();
				}

				mStateMachine.ChangeState(EState.CLOSE);
			}
		}

		mIsOpen = true;
	}

	void StateOpenUpdate()
	{
		// Waits for the current clip to finish before choosing the next state.
		if (!this.mAnimation.IsPlaying)
		{
			if (!mIsClosing)
			{
				mStateMachine.ChangeState(EState.RARITY_IN);
			}
			else
			{
				mStateMachine.ChangeState(EState.CLOSE);
			}
		}
	}

	void StateRarityIdleOnEnter()
	{
		// Setting mIsReady here lets the next Open or Close call be accepted.
		mAnimation.Play(mCardRarity + "_idle", true);
		mIsReady = true;
	}

	void StateRarityIdleUpdate()
	{
		// Reports the "card_glow" anchor every frame so the shown card can follow the animation.
		if (OnUpdateCard != null)
		{
			OnUpdateCard(mAnimation.GetAnchorPosition("card_glow", true));
		}
	}

	void StateRarityInOnEnter()
	{
		if (mFirstOpening)
		{
			mAnimation.Play("box_openning_in", true);

			if (OnShowFx != null)
			{
				OnShowFx(GetRarityFromName(mCardRarity), mFirstOpening);
			}

			mFirstOpening = false;
		}
		else
		{
			mAnimation.Play(mCardRarity + "_in", true);
		}
	}

	void StateRarityInUpdate()
	{
		// The anchor is still reported in the frame the state changes, after the ChangeState call.
		if (!this.mAnimation.IsPlaying)
		{
			mStateMachine.ChangeState(EState.RARITY_IDLE);
		}

		if (OnUpdateCard != null)
		{
			OnUpdateCard(mAnimation.GetAnchorPosition("card_glow", true));
		}
	}

	// RARITY
	void StateRarityOutOnEnter()
	{
		mAnimation.Play(mCardRarity + "_out", true);
	}

	void StateRarityOutUpdate()
	{
		if (!this.mAnimation.IsPlaying)
		{
			mStateMachine.ChangeState(EState.OPEN);
		}
	}

	void StateReadyToOpenOnEnter()
	{
		// The wait sound started here is stopped in StateReadyToOpenOnExit, whichever state
		// follows.
		MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Gacha_WaitForOpen.ToString(), 1, 0, 0);

		if (mArenaIconHandler != null)
		{
			mArenaIconHandler.PlayOpeningIdle();
		}

		mAnimation.PlayFromStart("box_openning_light_in");
		mIsReady = true;
	}

	void StateReadyToOpenOnExit()
	{
		MonoSingleton<AudioManager>.Instance.StopSound(ESfx.SFX_Gacha_WaitForOpen.ToString());
	}

	void StateShowOnEnter()
	{
		// Resets the flags so the next cycle starts from a closed box that ignores Open and Close.
		mAnimation.Play("box_idle", true);
		mIsReady = false;
		mIsClosing = false;
		mIsOpen = false;
	}
}
