/*
 * Shows the matchmaking popup. On Start it plays the searching sound, subscribes to the
 * opponent-found event and fills in the local player's rank and name. InitInfos takes a deck
 * EntityId and loads the trainer picture for that deck. When OnOpponentFound fires, it stops the
 * sound, locks the cancel button, fills in the opponent side and switches the animators to the
 * versus state. Cancelling, by button or by the app pausing, asks the matchmaking module to leave.
 * After a short wait it dispatches the cancelled event, but only if the leave succeeded and no
 * opponent arrived meanwhile; mIsOpponentFound is the shared state that gates both cancel paths.
 */
using System;
using System.Collections;
using allalor.common.patterns;
using allalor.common.time;
using FrimaEngine;
using I2.Loc;
using com.garrarel.snowstorm.core.module;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.snowstorm.toa.module.deck.component;
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.matchmaking;

using com.garrarel.snowstorm.toa.module.pvp.configuration;

using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupMatchmaking : ToaUIScreen
    {
        /// <summary>
        /// Holds the UI widgets for one side of the versus display; it is used twice, once for the
        /// local player and once for the opponent.
        /// </summary>
        [Serializable]
        public struct PlayerData
        {
            public ImageIgloo m_ImageRank;
            public Image      m_ImagePlayerTrainer;

            public TMPro.TextMeshProUGUI m_TextPlayerRank;
            public TMPro.TextMeshProUGUI m_TextPlayerName;
        }

        // Player Data
        [SerializeField]
        private PlayerData m_PlayerData;

        // Opponent Data
        [SerializeField]
        private PlayerData m_OpponentData;

        /// <summary>
        /// Three animators that all get the OpponentFound bool set together when a match is found.
        /// </summary>
        [Serializable]
        public struct Animators
        {
            public Animator m_AnimatorTitle;
            public Animator m_AnimatorOpponent;
            public Animator m_AnimatorVersus;
        }

        // Animators
        [SerializeField]
        private Animators m_Animators;

        // Button Cancel
        [SerializeField]
        private ButtonIgloo m_ButtonCancel;

        // Master Animator
        [SerializeField]
        private Animator  m_MasterAnimator;

        /// <summary>
        /// Set to true once an opponent is found and never cleared here; it blocks OnCancelPressed
        /// and stops the delayed cancel from dispatching OnMatchmakingCancelled.
        /// </summary>
        private bool mIsOpponentFound;

        //--- MonoBehaviour methods override -------------------------------------
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Pairs with the AddListener in Start so a destroyed popup no longer receives
            // OnOpponentFound; the sprites on both trainer images are then cleared.
            MonoSingleton<EventManager>.Instance.RemoveListener<string,string>(EGlobalEvent.OnOpponentFound, OnOpponentFound);
            m_PlayerData.m_ImagePlayerTrainer.sprite = null;
            m_OpponentData.m_ImagePlayerTrainer.sprite = null;
        }

        protected override void Start()
        {
            base.Start();

            MonoSingleton<AudioManager>.Instance.PlaySound (ESfx.SFX_SearchingOpponent.ToString (), 1.0f, 0.0f, 0.0f);

            MonoSingleton<EventManager>.Instance.AddListener<string, string>(EGlobalEvent.OnOpponentFound, OnOpponentFound);

            m_ButtonCancel.interactable = true;

            // retrieving information
            int bestRank = MonoSingleton<ParameterManager>.Instance.GetBestPvpRank();
            var pvpStats = MonoSingleton<DataManager>.Instance.GetPVPStats();

            // The rank text is bestRank minus the current rank when that is positive, otherwise
            // "S"; e.g. bestRank 20 with rank 15 shows 5, while a rank of 20 or higher shows S.
            int rankDif = bestRank - pvpStats.rank;
            if(rankDif > 0)
            {
                m_PlayerData.m_TextPlayerRank.text = rankDif.ToString();
            }
            else
            {
				m_PlayerData.m_TextPlayerRank.text = "S";
            }

            // The rank icon comes from the EloRank looked up for the raw pvp rank.
            EloRank rank = MonoSingleton<ParameterManager>.Instance.GetPvpRank(pvpStats.rank);
            m_PlayerData.m_ImageRank.ChangeSprite(rank.iconName);
            m_PlayerData.m_TextPlayerName.text = ToaConfiguration.LocalUserName;

            m_MasterAnimator.SetBool("isVisible", true);
        }

        //--- Public methods ----
        public override void InitInfos(object aInfos)
        {
            // aInfos must be a boxed EntityId of a deck, or the cast throws. The deck's CDeck
            // gives the trainer entity, whose MatchImg names a sprite loaded from the UI/Textures
            // folder under Resources.
            EntityId deckEntityId = (EntityId)aInfos;
            IEntity deckEntity = Singleton<EntityCache>.Instance.Get(deckEntityId);
            var component = deckEntity.gameObject().GetComponent<CDeck>();
            IEntity trainerEntity = Singleton<EntityCache>.Instance.Get(component.TrainerId);
            var trainerComponent = trainerEntity.gameObject().GetComponent<CTrainer>();
            m_PlayerData.m_ImagePlayerTrainer.sprite = Resources.Load<Sprite> ("UI/Textures/" + trainerComponent.MatchImg);
        }

        /// <summary>
        /// Unity calls this when the app is paused or resumed; only the pause case cancels, and it
        /// goes through the same guarded path as the cancel button.
        /// </summary>
        private void OnApplicationPause(bool aPaused)
        {
            if(aPaused)
			{
                OnCancelPressed();
            }
        }

        public void OnCancelPressed()
        {
            // Once an opponent is found, cancelling is ignored. Otherwise the button is disabled
            // and hidden so a second press cannot send another leave request.
            if(!mIsOpponentFound)
            {
                m_ButtonCancel.interactable = false;
                m_ButtonCancel.gameObject.SetActive(false);

                var matchMakingModule = Singleton<ModuleManager>.Instance.GetModule<MatchmakingModule>();
            
                matchMakingModule.LeaveMatchmaking(OnMatchMakingCancelled);
            }
        }

        /// <summary>
        /// Handler for OnOpponentFound, receiving the opponent's trainer image name and display
        /// name; the opponent's rank is read from GameController rather than from the event
        /// arguments.
        /// </summary>
        private void OnOpponentFound(string aTrainerImage, string aOpponentName)
        {
            MonoSingleton<AudioManager>.Instance.StopSound (ESfx.SFX_SearchingOpponent.ToString ());
            m_ButtonCancel.interactable = false;
            mIsOpponentFound = true;

            int bestRank = MonoSingleton<ParameterManager>.Instance.GetBestPvpRank();

            var opponentElo = MonoSingleton<ParameterManager>.Instance.GetPvpRank(GameController.GetOpponentData().mPvpRank);

            m_OpponentData.m_ImageRank.ChangeSprite(opponentElo.iconName);
            m_OpponentData.m_ImagePlayerTrainer.sprite = Resources.Load<Sprite> ("UI/Textures/" + aTrainerImage);

            // Same rank text rule as Start, but it subtracts the rank stored in the looked-up
            // EloRank instead of the raw pvp rank.
            int rankDif = bestRank - opponentElo.rank;
            if(rankDif > 0)
            {
                m_OpponentData.m_TextPlayerRank.text = rankDif.ToString();
            }
            else
            {
				m_OpponentData.m_TextPlayerRank.text = "S";
            }

            // A null or empty name falls back to a localized generic name.
            if (aOpponentName != null && string.Compare (aOpponentName, string.Empty) != 0)
            {
                m_OpponentData.m_TextPlayerName.text = aOpponentName;
            }
            else
            {
                m_OpponentData.m_TextPlayerName.text = I2.Loc.ScriptLocalization.Get("UI/GENERIC/GuessPlayerName");
            }

            m_Animators.m_AnimatorOpponent.SetBool("OpponentFound", true);
            m_Animators.m_AnimatorTitle.SetBool("OpponentFound", true);
            m_Animators.m_AnimatorVersus.SetBool("OpponentFound", true);
            m_Animators.m_AnimatorVersus.SetFloat("SpeedModifier", 0);
        }

        /// <summary>
        /// Callback passed to LeaveMatchmaking; aResult is forwarded to the delayed check below.
        /// </summary>
        private void OnMatchMakingCancelled(bool aResult)
        {
            StartCoroutine(WaitForCancelConfirmation(aResult));
        }

        private IEnumerator WaitForCancelConfirmation(bool aResult)
        {
            // Both timestamps are divided by 1000 with integer division, so the loop runs, one
            // frame per pass, until the difference exceeds timerLimit and reaches 3 whole units.
            // Because of truncation, the real wait lies between just over 2 and 3 of those units.
            long initialTime = TimeUtils.CurrentTimeStamp/1000;
            long currentTime = initialTime;

            int timerLimit = 2; // seconds

            while (currentTime - initialTime <= timerLimit)
            {
                currentTime = TimeUtils.CurrentTimeStamp/1000;
                yield return null;
            }

            // An opponent found during the wait takes precedence over the cancellation, so the
            // cancelled event is not dispatched; a failed leave never dispatches it either.
            if(aResult && !mIsOpponentFound)
            {
                MonoSingleton<AudioManager>.Instance.StopSound (ESfx.SFX_SearchingOpponent.ToString ());
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnMatchmakingCancelled);
            }
        }

    }
}
