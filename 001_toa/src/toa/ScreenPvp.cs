/*
 * Drives the PvP lobby screen, which shows rank, victory points, weekly and all-time wins, the
 * beginner-battle bonus and a row of daily-reward slots. UpdatePvpStatDisplay rebuilds all of
 * these from DataManager's PvP stats, once at start and again on each OnPvpStatsUpdated event.
 * OnServerTimerUpdated redraws only the reward slots when server time changes. DisplayDailyReward
 * can queue one slot for a delayed fill through mDailyProgressToDisplayIndex. Update then plays
 * that fill together with the gem doobers and counts the reward timer down each frame. Once setup
 * is done, the init coroutine dispatches OnTransitionCompleted so the loading transition can
 * finish.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

using FrimaEngine;

using I2.Loc;

using TMPro;

using com.garrarel.snowstorm.toa.module.analytics;
using com.garrarel.snowstorm.toa.module.analytics.component;
using com.garrarel.snowstorm.toa.module.card;
using com.garrarel.snowstorm.toa.module.card.cache;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.configuration;
using com.garrarel.snowstorm.toa.module.card.@event;
using com.garrarel.snowstorm.toa.module.card.exception;

namespace toa
{
	public class ScreenPvp : ToaUIScreen
	{
		[SerializeField]
		private GameObject m_CheatButton;

		/// <summary>
		/// OnBackPressed makes every button in this list non-interactable once leaving has started.
		/// </summary>
		public ButtonIgloo[] m_ButtonList;

		[SerializeField]
		private TextMeshProUGUI m_TextBeginnerDescription;

		[SerializeField]
		private TextMeshProUGUI m_TextBeginnerReward;

		[SerializeField]
		private TextMeshProUGUI m_TextBeginnerBattleLeft;

		[SerializeField]
		private TextMeshProUGUI m_DailyReward;

		[SerializeField]
		private Doobers m_Doobers;

		[SerializeField]
		private Doobers m_NewComerDoobers;

		[SerializeField]
		private GameObject m_FirstBattleReward;

		[SerializeField]
		private TextMeshProUGUI m_OverallRecord;

		/// <summary>
		/// Indexed from 0 to GetPvpVictoryRequiredForDailyReward() - 1 by every slot loop in this
		/// class, so the array needs at least that many animators.
		/// </summary>
		[SerializeField]
		private Animator[] m_DailyRewardAnimators;

		[SerializeField]
		private	RankDisplay	m_Rank;

		[SerializeField]
		private TextMeshProUGUI m_TextDailyRewardTimer;

		[SerializeField]
		private	TextMeshProUGUI	m_TextVictoryPoints;

		[SerializeField]
		private	TextMeshProUGUI	m_TextVictoryPointsShadow;

		[SerializeField]
		private	TextMeshProUGUI	m_WeeklyRecord;
		
		/// <summary>
		/// Makes sure the daily local notification is refreshed only once per screen instance, on
		/// the first timer redraw.
		/// </summary>
		private bool mDailyNotifSent;

		/// <summary>
		/// Seconds left until the daily timer ends. It is set from the stats and then lowered by
		/// Time.deltaTime in Update.
		/// </summary>
		private float mDailyRewardTimerValue;

		/// <summary>
		/// Seconds counted up since this instance started updating. It is reset only when the last
		/// reward slot has been filled, to time the lock step.
		/// </summary>
		private float mElapsed;

		/// <summary>
		/// Diamond amount written into m_DailyReward when the countdown in Update drops below zero.
		/// </summary>
		private int mHardCurrencyDailyRewardValue;
		
		/// <summary>
		/// Index of a reward slot waiting for its delayed fill animation; -1 means none is pending.
		/// </summary>
		private int mDailyProgressToDisplayIndex = -1;

		/// <summary>
		/// Set after the last slot is filled. Update then waits 0.3 s before showing the timer and
		/// locking every slot.
		/// </summary>
		private bool mIsLockingToDisplay;

		[SerializeField]
		private GameObject m_DisabledCurrency;

		/// <summary>
		/// Localized timer template, fetched lazily by UpdateTimerDisplay; empty means it has not
		/// been loaded yet.
		/// </summary>
		private string mArenaTimerDefaultText = string.Empty;

		public void OnCheatConsolePressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
			MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_Cheat, true);
		}
		
		public void OnPlayPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
			MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_DeckSelection, true);
		}

		/// <summary>
		/// Redraws the reward slots when server time changes. It follows the same two branches as
		/// DisplayDailyReward but never queues a delayed fill.
		/// </summary>
		private void OnServerTimerUpdated()
		{
			global::com.garrarel.snowstorm.toa.module.pvp.component.data.DPvpStats statsComponent = MonoSingleton<DataManager>.Instance.GetPVPStats();
			global::com.garrarel.snowstorm.toa.module.pvp.configuration.EloRank rankInformation = MonoSingleton<ParameterManager>.Instance.GetPvpRank(statsComponent.rank);

			// ServerTime is in seconds and lastTimerStart in milliseconds, hence the × 1000. True
			// means the daily timer has run out and wins are counting again.
			if (GachaTimeUtils.ServerTime * 1000 > statsComponent.lastTimerStart)
			{
				for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
				{
					if (i < statsComponent.rewardWinCount)
					{
						m_DailyRewardAnimators[i].SetBool("Filled", true);
					}
					else
					{
						m_DailyRewardAnimators[i].SetBool("Hole", true);
					}
				}

				m_TextDailyRewardTimer.gameObject.SetActive(false);
				m_DisabledCurrency.gameObject.SetActive(false);
			}
			else
			{
				m_DisabledCurrency.gameObject.SetActive(true);

				// Remaining seconds, e.g. lastTimerStart 1,003,725,000 ms and ServerTime 1,000,000
				// s give 1,003,725 − 1,000,000 = 3725.
				this.mDailyRewardTimerValue = (float)(statsComponent.lastTimerStart / 1000L - GachaTimeUtils.ServerTime);
				this.mHardCurrencyDailyRewardValue = rankInformation.dailyDiamondReward;

				string hours;
				string minutes;
				string seconds;

				// With 3725 s: hours 1, minutes 125 / 60 = 2, seconds 5, so the text reads
				// "01:02:05".
				hours = Mathf.Floor(this.mDailyRewardTimerValue / 3600).ToString("00");
				minutes = Mathf.Floor((this.mDailyRewardTimerValue % 3600) / 60).ToString("00");
				seconds = Mathf.Floor(this.mDailyRewardTimerValue % 60).ToString("00");

				string finalText = string.Format("{0}:{1}:{2}", hours, minutes, seconds);

				m_TextDailyRewardTimer.text = string.Format(ScriptLocalization.Get("UI/SCREEN/SCREEN_PVP_DailyTimer"), finalText);

				for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
				{
					m_DailyRewardAnimators[i].SetBool("Locked", true);
				}
			}
		}

		protected override void OnBackPressed()
		{
			// Back is ignored while any popup, the deck selection or matchmaking is open, so those
			// screens keep the back input.
			if (!MonoSingleton<PopupManager>.Instance.HavePopupOpen() && !MonoSingleton<SceneManager>.Instance.IsScreenOpened(EScreen.POPUP_DeckSelection) && !MonoSingleton<SceneManager>.Instance.IsScreenOpened(EScreen.POPUP_Matchmaking))
			{
				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCloseGameMode);
	            base.BackPressed = true;

				// Disabling the buttons stops further presses while the close event is handled.
				for (int i = 0; i < this.m_ButtonList.Length; i++)
				{
					this.m_ButtonList[i].interactable = false;
				}
			}

		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Removes the stats and OnServerTimeUpdated listeners added in InitializeScreenPVP.
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnPvpStatsUpdated, new System.Action(this.UpdatePvpStatDisplay));
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnServerTimeUpdated, new System.Action(this.OnServerTimerUpdated));
		}

		protected override void Start()
		{
			base.Start();
			// Setup is spread over several frames, so it runs as a coroutine rather than inline.
			base.StartCoroutine(InitializeScreenPVP());
		}

		private	IEnumerator	InitializeScreenPVP()
		{
			this.m_CheatButton.SetActive(false);

			// Draws the stats at once so the first frame is filled in before any event can arrive.
			this.UpdatePvpStatDisplay();

			yield return null;

			// Listeners are added one frame after the first draw, and OnDestroy removes them.
			MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnPvpStatsUpdated, new System.Action(this.UpdatePvpStatDisplay));
			MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnServerTimeUpdated, new System.Action(this.OnServerTimerUpdated));

			// ScreenMainMenu.mIsPlaying is static, so the menu music is started only if no screen
			// has started it yet.
			if (!ScreenMainMenu.mIsPlaying)
			{
				ScreenMainMenu.mIsPlaying = true;
				MonoSingleton<AudioManager>.Instance.PlayMusic(ESounds.MUSIC_MainMenu.ToString(), 1f, 0f, 0f);
			}

			yield return null;

			// The rating popup is considered only after a win, either flagged by AppRating or
			// detected by arriving from the victory popup.
			if (MonoSingleton<AppRating>.Instance.PlayerHasWonLastMatch || MonoSingleton<SceneManager>.Instance.PreviousScreen == EScreen.POPUP_PvpVictory)
	        {
	            if (MonoSingleton<AppRating>.Instance.CheckAppRatingEligibility())
	            {
	                MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_Rate, true);
	            }
	        }

			// After a one-second pause, OnTransitionCompleted lets ScreenTransition leave its idle
			// state.
			yield return	new WaitForSeconds(1.0f);

			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionCompleted);

			yield break;
		}

		/// <summary>
		/// Plays the queued slot fill, the lock step and the gem doobers on timers based on
		/// mElapsed, then counts down the daily timer while its text is visible.
		/// </summary>
		protected override void Update()
		{
			base.Update();

			this.mElapsed += Time.deltaTime;

			if ((mDailyProgressToDisplayIndex  != -1))
			{
				// The queued fill plays 2 s after mElapsed started, just after the gem burst below
				// at 1.9 s.
				if (mElapsed >= 2)
				{
					m_DailyRewardAnimators[mDailyProgressToDisplayIndex].SetBool("isFilled", true);

					// Filling the last slot completes the set, so the lock step is started and
					// mElapsed restarts from zero for its 0.3 s delay.
					if (mDailyProgressToDisplayIndex == MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward() - 1)
					{
						mIsLockingToDisplay = true;
						mElapsed = 0.0f;
					}

					mDailyProgressToDisplayIndex = -1;
				}
			}

			else if (mIsLockingToDisplay && mElapsed >= 0.3f)
			{
				// This is reached only when no fill is pending. It shows the timer text and locks
				// every slot 0.3 s after the set was completed.
				mIsLockingToDisplay = false;
				m_TextDailyRewardTimer.gameObject.SetActive(true);

				for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
				{
					m_DailyRewardAnimators[i].SetBool("isLocked", true);
				}
			}

			// The flag is cleared right away, so the gem doobers for the daily diamond reward play
			// once per won match.
			if (MonoSingleton<DataManager>.Instance.PlayerHasWonDailyRewardLastMatch && mElapsed >= 1.9f)
			{
				MonoSingleton<DataManager>.Instance.PlayerHasWonDailyRewardLastMatch = false;

				 global::com.garrarel.snowstorm.toa.module.pvp.component.data.DPvpStats statsComponent = MonoSingleton<DataManager>.Instance.GetPVPStats();
			    global::com.garrarel.snowstorm.toa.module.pvp.configuration.EloRank rankInformation = MonoSingleton<ParameterManager>.Instance.GetPvpRank(statsComponent.rank);

				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ExplosionGem.ToString(), 1f, 0f, 0f);
				m_Doobers.PlaySoundOnDestination(ESfx.SFX_SingleGem);
				m_Doobers.Play(rankInformation.dailyDiamondReward, 0);
			}

			// The countdown runs only while the timer text is in the hierarchy, so a hidden timer
			// never reaches zero here.
			if (m_TextDailyRewardTimer.gameObject.activeInHierarchy)
			{
				this.mDailyRewardTimerValue -= Time.deltaTime;

				// At zero, the timer is hidden, the slots are reopened as holes and the reward
				// amount is rewritten from mHardCurrencyDailyRewardValue.
				if (this.mDailyRewardTimerValue < 0)
				{
					m_TextDailyRewardTimer.gameObject.SetActive(false);

					for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
					{
						m_DailyRewardAnimators[i].SetBool("Hole", true);
					}

					m_DailyReward.text = string.Format("x{0}", mHardCurrencyDailyRewardValue);
				}
				else
				{
					this.UpdateTimerDisplay();
				}
			}
		}

		/// <summary>
		/// Writes the compact countdown into the localized template: hours and minutes above an
		/// hour, otherwise minutes and seconds.
		/// </summary>
		private void	UpdateTimerDisplay()
		{
			if (this.mArenaTimerDefaultText == string.Empty)
			{
				this.mArenaTimerDefaultText = ScriptLocalization.Get("UI/SCREEN/SCREEN_Gacha_ArenaTimer");
			}

			if (!this.mDailyNotifSent)
			{
				this.mDailyNotifSent = true;
				// The notification gets the remaining seconds truncated to an int.
				MonoSingleton<LocalNotification>.Instance.RefreshDailyNotification((int)this.mDailyRewardTimerValue);
			}

			// Examples: 3725 s gives hours 1, remaining 125, minutes 2, so "1h 2m"; 3600 s gives
			// "1h"; 125 s gives "2m 5s"; 45 s gives "45s".
			float hours = Mathf.Floor(this.mDailyRewardTimerValue / (3600f));
			float	remaining_second = Mathf.Floor(this.mDailyRewardTimerValue % (3600f));
			float	minutes = Mathf.Floor(remaining_second / (60));
			float	seconds = Mathf.Floor(remaining_second % (60));
			
			if (hours > 0)
			{
				if (minutes > 0)
				{
					this.m_TextDailyRewardTimer.text = this.mArenaTimerDefaultText.Replace("{0}", string.Format("{0}h {1}m", hours.ToString("0"), minutes.ToString("0")));
				}
				else
				{
					this.m_TextDailyRewardTimer.text = this.mArenaTimerDefaultText.Replace("{0}", string.Format("{0}h", hours.ToString("0")));
				}
			}
			else
			{
				if (minutes > 0)
				{
					this.m_TextDailyRewardTimer.text = this.mArenaTimerDefaultText.Replace("{0}", string.Format("{0}m {1}s", minutes.ToString("0"), seconds.ToString("0")));
				}
				else
				{
					this.m_TextDailyRewardTimer.text = this.mArenaTimerDefaultText.Replace("{0}", string.Format("{0}s", seconds.ToString("0")));
				}
			}
		}

		/// <summary>
		/// Handler for OnPvpStatsUpdated; each call re-reads the stats and redraws every part of
		/// the screen.
		/// </summary>
		private void	UpdatePvpStatDisplay()
		{		
			global::com.garrarel.snowstorm.toa.module.pvp.component.data.DPvpStats statsComponent = MonoSingleton<DataManager>.Instance.GetPVPStats();
			
			DisplayStats(statsComponent);

			DisplayBeginnerRewards(statsComponent);

			m_Rank.DisplayRank(statsComponent.rank, statsComponent.selrofenRank);

			// DataManager turns the rating and rank into a progress value, which the rank display
			// shows.
			float progress = MonoSingleton<DataManager>.Instance.GetRankProgression(statsComponent.eloRating, statsComponent.rank);

			m_Rank.UpdateRankProgress(progress);

			m_TextVictoryPoints.text = statsComponent.eloRating.ToString("0");
			m_TextVictoryPointsShadow.text = statsComponent.eloRating.ToString("0");

			DisplayDailyReward(statsComponent);
		}

		/// <summary>
		/// Sets the reward slots and the timer from the stats. It can queue the newest win's slot
		/// in mDailyProgressToDisplayIndex so Update animates it.
		/// </summary>
		private void DisplayDailyReward(global::com.garrarel.snowstorm.toa.module.pvp.component.data.DPvpStats aPvpStatsComponent)
		{
			global::com.garrarel.snowstorm.toa.module.pvp.configuration.EloRank rankInformation = MonoSingleton<ParameterManager>.Instance.GetPvpRank(aPvpStatsComponent.rank);

			if (GachaTimeUtils.ServerTime * 1000 > aPvpStatsComponent.lastTimerStart)
			{
				for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
				{
					if (i < aPvpStatsComponent.rewardWinCount)
					{
						// When the last match was a win, the newest slot starts as a hole and
						// fills later. E.g. 3 required and rewardWinCount 2: slot 0 filled, slot 1
						// queued, slot 2 hole.
						if (MonoSingleton<DataManager>.Instance.PlayerHasWonDailyRewardLastMatch && i == aPvpStatsComponent.rewardWinCount - 1)
						{ 
							m_DailyRewardAnimators[i].SetBool("Hole", true);
							mDailyProgressToDisplayIndex = i;
						}
						else
						{
							m_DailyRewardAnimators[i].SetBool("Filled", true);
						}
					}

					else
					{
						m_DailyRewardAnimators[i].SetBool("Hole", true);
					}
				}

				m_TextDailyRewardTimer.gameObject.SetActive(false);
				m_DisabledCurrency.gameObject.SetActive(false);
			}
			else
			{
				m_DisabledCurrency.gameObject.SetActive(true);

				this.mDailyRewardTimerValue = (float)(aPvpStatsComponent.lastTimerStart / 1000L - GachaTimeUtils.ServerTime);
				this.mHardCurrencyDailyRewardValue = rankInformation.dailyDiamondReward;

				string hours;
				string minutes;
				string seconds;

				hours = Mathf.Floor(this.mDailyRewardTimerValue / 3600).ToString("00");
				minutes = Mathf.Floor((this.mDailyRewardTimerValue % 3600) / 60).ToString("00");
				seconds = Mathf.Floor(this.mDailyRewardTimerValue % 60).ToString("00");

				string finalText = string.Format("{0}:{1}:{2}", hours, minutes, seconds);

				m_TextDailyRewardTimer.text = string.Format(ScriptLocalization.Get("UI/SCREEN/SCREEN_PVP_DailyTimer"), finalText);

				// The timer is already running but the last match was a win, so that win completed
				// the set. All slots but the last are filled, and the last is queued for Update.
				if (MonoSingleton<DataManager>.Instance.PlayerHasWonDailyRewardLastMatch)
				{
					for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
					{
						if (i == MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward() - 1)
						{ 
							m_DailyRewardAnimators[i].SetBool("Hole", true);
							mDailyProgressToDisplayIndex = i;
						}
						else
						{
							m_DailyRewardAnimators[i].SetBool("Filled", true);
						}


					}
				}
				else
				{
					for (int i = 0; i < MonoSingleton<ParameterManager>.Instance.GetPvpVictoryRequiredForDailyReward(); i++)
					{
						m_DailyRewardAnimators[i].SetBool("Locked", true);
					}
				}
			}

			// The diamond amount is written in both branches, so it is refreshed on every stats
			// update.
			m_DailyReward.text = string.Format("x{0}", rankInformation.dailyDiamondReward);
		}

		private void	DisplayStats(global::com.garrarel.snowstorm.toa.module.pvp.component.data.DPvpStats aPvpStatsComponent)
		{
			string ratioWinLoss = ScriptLocalization.Get("UI/SCREEN/SCREEN_PVP_RatioVictory");
			m_WeeklyRecord.text = string.Format(ratioWinLoss, aPvpStatsComponent.weeklyWinCount.ToString());

			m_OverallRecord.text = string.Format(ratioWinLoss, aPvpStatsComponent.allTimeWinCount.ToString());
		}

		private void DisplayBeginnerRewards(global::com.garrarel.snowstorm.toa.module.pvp.component.data.DPvpStats aPvpStatsComponent)
		{
			// The beginner bonus is shown only while fewer than this many games have been played.
			int nbGames = MonoSingleton<ParameterManager>.Instance.GetPvpGamesForBeginnerReward();

			if (aPvpStatsComponent.numberOfGamesPlayed < nbGames)
			{
				int beginnerRewardAmount = MonoSingleton<ParameterManager>.Instance.GetPvpBeginnerRewardAmount();

				m_FirstBattleReward.SetActive(true);
				m_TextBeginnerDescription.text = string.Format(ScriptLocalization.Get("UI/SCREEN/SCREEN_PVP_BattleBonusDesc"), nbGames, beginnerRewardAmount);
				m_TextBeginnerReward.text = "x" + beginnerRewardAmount;
				// Battles left, e.g. 5 required and 2 played shows 3.
				m_TextBeginnerBattleLeft.text = string.Format(ScriptLocalization.Get("UI/SCREEN/SCREEN_PVP_BattleBonusLeft"), nbGames - aPvpStatsComponent.numberOfGamesPlayed);

				if (!MonoSingleton<DataManager>.Instance.PlayerNewComerBonusReceived) 
				{
					// The flag is set before the coroutine starts, so a stats update during its 2
					// s wait cannot start a second newcomer burst.
					MonoSingleton<DataManager>.Instance.PlayerNewComerBonusReceived = true;
					StartCoroutine(ShowNewComerDoobers());
				}
			} 
			else
			{
				m_FirstBattleReward.SetActive(false);
			}
		}

		/// <summary>
		/// Waits 2 s, then plays the newcomer gem burst sized by the beginner reward amount.
		/// </summary>
		private IEnumerator ShowNewComerDoobers()
		{
			yield return new WaitForSeconds(2f);

			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ExplosionGem.ToString(), 1f, 0f, 0f);
			m_NewComerDoobers.PlaySoundOnDestination(ESfx.SFX_SingleGem);
			m_NewComerDoobers.Play(MonoSingleton<ParameterManager>.Instance.GetPvpBeginnerRewardAmount(), 0);
		}
	}
}
