/*
 * Runs a computer opponent that draws cards, upgrades its essence and plays creature cards through
 * a state machine with IDLE, DRAW, UPGRADE, COMBO and COUNTER states. Awake builds the lists and
 * the state machine and enters IDLE, InitDeck fills the deck, InitializeGame draws the opening
 * hand and creates the four action scorers, and Begin starts the ticking. InitializeGame must run
 * before the idle state makes a selection, since selection calls Refresh on those scorers. While
 * the game has begun and is not paused, Update ticks the current state. IDLE periodically
 * snapshots the board into WorldStats and picks the best-scoring action, and every other state
 * re-runs that choice every mInteruptDelay seconds and switches if a different state wins.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.ai.component.data;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using allalor.common.patterns;
using UnityEngine;

namespace toa
{
	public class SelrofenPlayer : FrimaEngine.UnityBehaviour
	{
		#region Public Classes

		/// <summary>
		/// Pairs a card template with its level; it is stored as the Data of hand nodes and cast
		/// back from there, so every node in mHandNodes must carry a CardInfo.
		/// </summary>
		public struct CardInfo
		{
			public TCard Info;
			public int Level;
		}

		#endregion

		#region Private Constant Fields

		/// <summary>
		/// Seconds between successive card plays once a combo has started.
		/// </summary>
		const float mComboDelay = 1.0f;

		#endregion

		#region Private Fields

		/// <summary>
		/// Remaining deck; Draw removes a random entry each time, so this only shrinks during a
		/// game.
		/// </summary>
		private List<CardInfo> mCardList;
		private ActionInfo mComboAction;
		private ActionInfo mCounterAction;
		private ActionInfo mDrawAction;
		private ActionInfo mUpgradeAction;
		private EAIState mCurrentState = EAIState.NONE;
		private float mDecisionDelay;
		private float mElapsedTime = 0.0f;
		private bool mGameBegan = false;
		/// <summary>
		/// Current hand; each node's Cost is copied from the card cost at draw time and its Score
		/// is rewritten by the combo and counter states.
		/// </summary>
		private List<Selrofen.WeightedNode> mHandNodes;
		/// <summary>
		/// Seconds a non-idle state runs before the action choice is re-evaluated.
		/// </summary>
		private float mInteruptDelay = 2.0f;
		private float mInteruptInterval = 0.0f;
		private int mMaxNumberOfCard;
		private EAIState mPreviousState = EAIState.NONE;
		/// <summary>
		/// Planned combo, consumed from the front by StateComboUpdate.
		/// </summary>
		private List<Selrofen.WeightedNode> mSelectedCombo;
		private List<Selrofen.WeightedNode> mSelectedCounter;
		/// <summary>
		/// Filled by the combo search; its Cost decides when StateComboUpdate starts playing the
		/// combo.
		/// </summary>
		private Selrofen.SearchResult mSearchResult;
		private float mStartingGameTime = 0.0f;
		private StateMachine mStateMachine;
		private WorldStats mStats;

		/// <summary>
		/// Time accumulated since the last combo card was played, compared with mComboDelay.
		/// </summary>
		private float mComboInverval = 0;

		/// <summary>
		/// Becomes true once enough essence is stored to begin playing the selected combo.
		/// </summary>
		private bool mComboStarted = false;

		private bool mShowStats = false;

		#endregion

		#region Public Properties

		public EssenceTank EssenceRef { get; private set; }

		/// <summary>
		/// True for the first 10 seconds after Begin; before Begin the start time is 0, so it
		/// measures from time zero.
		/// </summary>
		public bool IsStarting
		{
			get { return (Time.time - mStartingGameTime) < 10.0f; }
		}

		public EPlayer Side { get; set; }
		public string DeckId { get; private set; }
		public TTrainer TrainerInfo { get; private set; }
		public int TrainerLevel { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Starts the AI ticking, applies tutorial essence caps for the two tutorial stages and
		/// subscribes to game over, which OnDestroy unsubscribes. Calling it after Pause resets the
		/// start time used by IsStarting.
		/// </summary>
		public void Begin()
		{
			mGameBegan = true;
			mStartingGameTime = Time.time;

			if(TutorialManager.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME)
			{
				EssenceRef.CapEssence(ParameterManager.Instance.GetTurorialFirstGameEssenceCap());
			}
			else if(TutorialManager.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
			{
				EssenceRef.CapEssence(ParameterManager.Instance.GetTurorialSecondGameEssenceCap());
				EssenceRef.CapEssenceRegen(ParameterManager.Instance.GetTurorialSecondGameEssenceRegenCap());
			}
			EventManager.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
		}

		protected void OnDestroy()
		{
			base.OnDestroy();

			// The listener is removed only while the event manager exists.
			if (EventManager.IsInstantiated)
			{
				EventManager.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
			}
		}

		/// <summary>
		/// Stops state updates only; Begin resumes them.
		/// </summary>
		public void Pause()
		{
			mGameBegan = false;
		}

		/// <summary>
		/// Takes a random card from the deck into the hand if the hand is below the maximum; for
		/// example, with 4 cards and a maximum of 5 one card is drawn. Essence is charged unless
		/// aFreeDraw is set, and StateDrawUpdate checks affordability before calling this.
		/// </summary>
		public void Draw(bool aFreeDraw = false)
		{
			if (mHandNodes != null && mHandNodes.Count < mMaxNumberOfCard)
			{
				var position = UnityEngine.Random.Range(0, mCardList.Count);
				var info = mCardList[position];
				mCardList.RemoveAt(position);

				var node = new Selrofen.WeightedNode();
				node.Data = info;
				node.Cost = info.Info.cost;
				node.Score = 1;

				mHandNodes.Add(node);

				if (!aFreeDraw)
				{
					int drawCost = ParameterManager.Instance.GetCardDrawCost();
					EssenceRef.UseEssence(drawCost);
				}
			}
		}

		/// <summary>
		/// Returns a copy of the hand as an array, or null before the hand list exists.
		/// </summary>
		public Selrofen.WeightedNode[] EditorGetCards()
		{
			if (mHandNodes != null)
			{
				return mHandNodes.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Appends every card of the AI deck to the draw pile and creates spawn pools for each
		/// card's type target, faction and the trainer, so units can be spawned later.
		/// </summary>
		public void InitDeck(IADeck aAIDeck)
		{
			DeckId = aAIDeck.Id;
			foreach (var aicard in aAIDeck.cardList)
			{
				var card = DataManager.Instance.GetCardTemplate(aicard.cardId);

				var info = new CardInfo();
				info.Info = card;
				info.Level = aicard.level;

				mCardList.Add(info);

				Deck.CreatePoolFromCardType((ECardType) card.cardType, card.targetTemplateId);
				Deck.CreatePoolFromFaction((EFaction) card.faction);
			}

			TrainerInfo = Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(aAIDeck.trainerId);
			TrainerLevel = aAIDeck.trainerLevel;
			Deck.CreatePoolFromTrainer(aAIDeck.trainerId);
		}

		/// <summary>
		/// The opening hand is drawn for free, clamped by DrawCards to the deck size and hand
		/// limit.
		/// </summary>
		public void InitializeGame(AiTemplate aAiTemplate)
		{
			Battleground.Instance.EnableFOWSelrofen(true);

			int drawCount = ParameterManager.Instance.GetHandStart();
			DrawCards(drawCount);

			mComboAction = new ComboAction(aAiTemplate);
			mCounterAction = new CounterAction(aAiTemplate);
			mDrawAction = new DrawAction(aAiTemplate);
			mUpgradeAction = new UpgradeAction(aAiTemplate);
		}

		public string StateToString()
		{
			return "Current: " + mCurrentState + ", Previous: " + mPreviousState;
		}

		/// <summary>
		/// Essence fill and state updates run only while the game has begun and is not paused.
		/// </summary>
		public void Update()
		{
			if (mGameBegan && !GameController.mGamePaused)
			{
				EssenceRef.UpdateFillRatio();
				mStateMachine.Update();
			}
		}

		/// <summary>
		/// Flips the stats flag regardless of the argument passed.
		/// </summary>
		public void ToggleStats(bool aValue)
		{
			mShowStats = !mShowStats;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Creates the lists, reads the hand limit and essence tank, seeds Random from the current
		/// millisecond (0 to 999) and enters IDLE, which needs the state machine built here.
		/// </summary>
		private void Awake()
		{
			mStats = new WorldStats();
			mCardList = new List<CardInfo>();
			mHandNodes = new List<Selrofen.WeightedNode>();
			mSelectedCombo = new List<Selrofen.WeightedNode>();
			mGameBegan = false;
			// IDLE waits this many seconds between decisions.
			mDecisionDelay = 2;
			mMaxNumberOfCard = ParameterManager.Instance.GetCardHandMaxQty();
			EssenceRef = UnityUtils.GetComponentSafe<EssenceTank>(gameObject);

			UnityEngine.Random.seed = DateTime.Now.Millisecond;

			mCurrentState = EAIState.NONE;
			mPreviousState = EAIState.NONE;
			InitializeStateMachine();
		}

		/// <summary>
		/// Records the outgoing state before handing the new state to the state machine.
		/// </summary>
		private void ChangeState(EAIState aState)
		{
			mPreviousState = mCurrentState;
			mCurrentState = aState;
			mStateMachine.ChangeState(aState);
		}

		/// <summary>
		/// Switches only when a fresh selection differs from the state being run, so a state that
		/// still wins keeps its progress.
		/// </summary>
		private void CheckForInteruption(EAIState aState)
		{
			EAIState state = SelectAction();
			if (state != aState)
			{
				ChangeState(state);
			}
		}

		/// <summary>
		/// Clamps the request to the deck size and the free hand slots; for example deck 3, hand 2,
		/// limit 5 and a request of 4 becomes 3, and 2 + 3 does not exceed 5, so 3 free draws
		/// happen.
		/// </summary>
		private void DrawCards(int aCount)
		{
			if (mCardList.Count > 0 && mHandNodes.Count < mMaxNumberOfCard)
			{
				if (aCount > mCardList.Count)
				{
					aCount = mCardList.Count;
				}

				if (mHandNodes.Count + aCount > mMaxNumberOfCard)
				{
					aCount = (mMaxNumberOfCard - mHandNodes.Count);
				}

				if (aCount > 0)
				{
					for (int i = 0; i < aCount; ++i)
					{
						Draw(true);
					}
				}
			}
		}

		private void ExecuteSpell(Selrofen.WeightedNode aNode)
		{
		}

		/// <summary>
		/// Picks the highest Score; on a tie a coin flip keeps either the current winner or the
		/// newcomer. With three tied actions A, B, C, C wins half the time and A and B a quarter
		/// each. An empty list gives null.
		/// </summary>
		private ActionInfo GetHighestScore(List<ActionInfo> aActionList)
		{
			UnityEngine.Random.seed = DateTime.Now.Millisecond;

			ActionInfo result = null;
			for (int i = 0; i < aActionList.Count; ++i)
			{
				if (result != null)
				{
					if (result.Score == aActionList[i].Score)
					{
						int coinFlip = UnityEngine.Random.Range(0, 2);
						result = (coinFlip != 0) ? result : aActionList[i];
					}
					else if (result.Score < aActionList[i].Score)
					{
						result = aActionList[i];
					}
				}
				else
				{
					result = aActionList[i];
				}
			}

			return result;
		}

		/// <summary>
		/// Counts hand cards whose cost exceeds the essence cap, which cannot be afforded even when
		/// the tank is full.
		/// </summary>
		private int GetOverCostCount()
		{
			int count = 0;
			for (int i = 0; i < mHandNodes.Count; ++i)
			{
				if(((CardInfo)mHandNodes[i].Data).Info.cost > EssenceRef.Cap)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Rebuilds the board snapshot used by the action scorers. Enemies are Player_01 actors
		/// carrying both NotInFOW and Minion tags; friendlies are Player_02 actors with the Minion
		/// tag, independent of Side.
		/// </summary>
		private void GetWorldState()
		{
			mStats = new WorldStats();
			mStats.Reset();
			mStats.mIsHandEmpty = IsHandEmpty();
			mStats.mIsHandFull = IsHandFull();
			mStats.mIsStarting = IsStarting;
			mStats.mOverCostCardCount = GetOverCostCount();
			mStats.mEssenceIsCap = EssenceRef.IsCap;
			mStats.mEssenceLevel = EssenceRef.Level;
			mStats.mCardInHand = mHandNodes.Count;

			mStats.mEnemies   = Battleground.Instance.GetActors(EPlayer.Player_01, ETagFilter.ALL, Tags.NotInFOW, Tags.Minion);
			mStats.mFriendly  = Battleground.Instance.GetActors(EPlayer.Player_02, ETagFilter.ANY, Tags.Minion);

			mStats.mEnemyCount = mStats.mEnemies.Count;
			for (int i = 0; i < mStats.mEnemies.Count; ++i)
			{
				if (InDangerZone(mStats.mEnemies[i]))
				{
					mStats.mEnemiesInDangerZone++;
				}

				mStats.mEnemyTotalInfluence += mStats.mEnemies[i].Influence;

				// Once one enemy's aiBadAgainst tags match a hand creature, further enemies are
				// not checked.
				if (!mStats.mHasGoodCounter && !string.IsNullOrEmpty(mStats.mEnemies[i].Info.aiBadAgainst))
				{
					// Like aiGoodWith below, aiBadAgainst is only split when it is not empty.
					var results = mStats.mEnemies[i].Info.aiBadAgainst.Split('@');
					if (results != null)
					{
						mStats.mHasGoodCounter = HasTagInCards(results);
					}
				}
			}

			mStats.mFriendlyCount = mStats.mFriendly.Count;
			for (int i = 0; i < mStats.mFriendly.Count; ++i)
			{
				// Friendlies at or left of x = 0 count as being in the confident zone.
				if (!InDangerZone(mStats.mFriendly[i]))
				{
					mStats.mFriendlyInConfidentZone++;
				}

				mStats.mFriendlyTotalInfluence += mStats.mFriendly[i].Influence;

				if (!mStats.mHasGoodCombo)
				{
					if (!string.IsNullOrEmpty(mStats.mFriendly[i].Info.aiGoodWith))
					{
						var results = mStats.mFriendly[i].Info.aiGoodWith.Split('@');
						if (results != null)
						{
							mStats.mHasGoodCombo = HasTagInCards(results);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only creature cards that fit under the essence cap count; spells never make the hand
		/// playable.
		/// </summary>
		private bool HasPlayableCards()
		{
			for (int i = 0; i < mHandNodes.Count; ++i)
			{
				var card = (CardInfo)mHandNodes[i].Data;
				if ((ECardType)card.Info.cardType == ECardType.Creature)
				{
					if (card.Info.cost <= EssenceRef.Cap)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Matches with string Contains on the creature's aiInfo, so a tag also matches when it is
		/// a substring of a longer tag.
		/// </summary>
		private bool HasTagInCards(string[] aTag)
		{
			bool result = false;

			for (int i = 0; i < mHandNodes.Count; ++i)
			{
				var card = (CardInfo)mHandNodes[i].Data;
				if ((ECardType)card.Info.cardType == ECardType.Creature)
				{
					var info = DataManager.Instance.GetActorTemplate(card.Info.targetTemplateId);
					for (int j = 0; j < aTag.Length; ++j)
					{
						if (info.aiInfo.Contains(aTag[j]))
							return true;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The danger zone is any local x above 0.
		/// </summary>
		private bool InDangerZone(Actor aActor)
		{
			return (aActor.gameObject.transform.localPosition.x > 0);
		}

		/// <summary>
		/// Each state registers an enter and an update handler; the final ChangeState runs the IDLE
		/// enter handler.
		/// </summary>
		private void InitializeStateMachine()
		{
			mStateMachine = new StateMachine();
			mStateMachine.Register(EAIState.IDLE, EStateAction.OnEnter, StateIdleEnter);
			mStateMachine.Register(EAIState.IDLE, EStateAction.Update, StateIdleUpdate);
			mStateMachine.Register(EAIState.DRAW, EStateAction.OnEnter, StateDrawEnter);
			mStateMachine.Register(EAIState.DRAW, EStateAction.Update, StateDrawUpdate);
			mStateMachine.Register(EAIState.UPGRADE, EStateAction.OnEnter, StateUpgradeEnter);
			mStateMachine.Register(EAIState.UPGRADE, EStateAction.Update, StateUpgradeUpdate);
			mStateMachine.Register(EAIState.COMBO, EStateAction.OnEnter, StateComboEnter);
			mStateMachine.Register(EAIState.COMBO, EStateAction.Update, StateComboUpdate);
			mStateMachine.Register(EAIState.COUNTER, EStateAction.OnEnter, StateCounterEnter);
			mStateMachine.Register(EAIState.COUNTER, EStateAction.Update, StateCounterUpdate);

			//Set intial state
			ChangeState(EAIState.IDLE);
		}

		private bool IsHandEmpty()
		{
			return (mHandNodes.Count == 0);
		}

		private bool IsHandFull()
		{
			return (mHandNodes.Count >= mMaxNumberOfCard);
		}

		private void OnGameOver(bool aWin)
		{
			mGameBegan = false;
		}

		/// <summary>
		/// Dispatches on card type; other types are ignored.
		/// </summary>
		private void PlayCard(Selrofen.WeightedNode aNode)
		{
			var cardType = (ECardType)((SelrofenPlayer.CardInfo)aNode.Data).Info.cardType;
			switch (cardType)
			{
				case ECardType.Creature:
					PlayCreature(aNode);
					break;
				case ECardType.Spell:
					ExecuteSpell(aNode);
					break;
			}
		}

		/// <summary>
		/// Spawns qty minions of the card's actor template at the card level, deducts the cost,
		/// then removes the first hand node whose Data equals the played node's.
		/// </summary>
		private void PlayCreature(Selrofen.WeightedNode aNode)
		{
			CardInfo info = (CardInfo)aNode.Data;

			//Spawn Units
			for (int i = 0; i < info.Info.qty; ++i)
			{
				Battleground.Instance.SpawnMinion(Side, info.Info, DataManager.Instance.GetActorTemplate(info.Info.targetTemplateId), info.Level);
			}

			//Deduct Essence
			EssenceRef.UseEssence(info.Info.cost);

			//Remove card from hand
			for(int i = 0; i < mHandNodes.Count; ++i)
			{
				if(mHandNodes[i].Data == aNode.Data)
				{
					mHandNodes.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Candidates: counter needs a playable hand and visible enemies, combo a playable hand,
		/// draw a non-full hand and a non-empty deck, upgrade an uncapped tank outside the two
		/// tutorial stages. A SPELL result or no candidate yields IDLE.
		/// </summary>
		private EAIState SelectAction()
		{
			UpdateScore();
			List<ActionInfo> actionList = new List<ActionInfo>();
			if (!IsHandEmpty() && HasPlayableCards())
			{
				if (mStats.mEnemyCount > 0)
				{
					actionList.Add(mCounterAction);
				}
				actionList.Add(mComboAction);
			}

			if (!IsHandFull() && mCardList.Count > 0)
			{
				actionList.Add(mDrawAction);
			}

			if (!EssenceRef.IsCap && TutorialManager.Instance.Step != TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME &&
			   TutorialManager.Instance.Step != TutorialManager.ETutorialStep.STEP_STAGE_02_IN_GAME)
			{
				actionList.Add(mUpgradeAction);
			}

			ActionInfo result = GetHighestScore(actionList);
			if (result != null)
			{
				switch (result.ActionType)
				{
					case EActionType.COMBO:
						return EAIState.COMBO;
					case EActionType.COUNTER:
						return EAIState.COUNTER;
					case EActionType.DRAW:
						return EAIState.DRAW;
					case EActionType.SPELL:
						break;
					case EActionType.UPGRADE:
						return EAIState.UPGRADE;
				}
			}

			return EAIState.IDLE;
		}

		/// <summary>
		/// Counts tags from friendly aiGoodWith strings, then scores each affordable hand card 1
		/// plus the counts of its aiInfo tags. For example, friendlies with "A@B" and "A" give A:2,
		/// B:1, so a creature with "A@C" scores 3. Unlike HasTagInCards, matching here is by whole
		/// tag. Spells are left out of the search.
		/// </summary>
		private void StateComboEnter()
		{
			mComboStarted = false;
			mInteruptInterval = 0.0f;

			Dictionary<string, int> tagCounts = new Dictionary<string, int>();
			//Count Combo Counters in Friendly
			for (int i = 0; i < mStats.mFriendly.Count; ++i)
			{
				string result = mStats.mFriendly[i].Info.aiGoodWith;
				if (!string.IsNullOrEmpty(result))
				{
					var tags = result.Split('@');
					if (tags != null)
					{
						for (int j = 0; j < tags.Length; ++j)
						{
							if (tagCounts.ContainsKey(tags[j]))
							{
								tagCounts[tags[j]]++;
							}
							else
							{
								tagCounts.Add(tags[j], 1);
							}
						}
					}
				}
			}

			if (mHandNodes.Count > 0)
			{
				List<Selrofen.WeightedNode> searchList = new List<Selrofen.WeightedNode>();
				for (int i = 0; i < mHandNodes.Count; ++i)
				{
					if (mHandNodes[i].Cost <= EssenceRef.Cap)
					{
						mHandNodes[i].Score = 1;
						var card = ((CardInfo)mHandNodes[i].Data);
						if ((ECardType)card.Info.cardType != ECardType.Spell)
						{
							var info = DataManager.Instance.GetActorTemplate(card.Info.targetTemplateId);
							string result = info.aiInfo;
							if (!string.IsNullOrEmpty(result))
							{
								var tags = result.Split('@');
								if (tags != null)
								{
									for (int j = 0; j < tags.Length; ++j)
									{
										if (tagCounts.ContainsKey(tags[j]))
										{
											mHandNodes[i].Score += tagCounts[tags[j]];
										}
									}
								}
							}

							searchList.Add(mHandNodes[i]);
						}
					}
				}

				// Falls back to IDLE when the search finds no sequence.
				mSelectedCombo = Selrofen.SolutionSearch.BestCostSequence(searchList, 2, out mSearchResult);
				if (mSelectedCombo == null || mSelectedCombo.Count <= 0)
				{
					ChangeState(EAIState.IDLE);
				}
			}
			else
			{
				ChangeState(EAIState.IDLE);
			}
		}

		/// <summary>
		/// When the combo's total cost fits under the cap, it waits until the stored essence covers
		/// it; otherwise it waits for a full tank. After that it plays one card every mComboDelay
		/// seconds, retrying the same card until it is affordable.
		/// </summary>
		private void StateComboUpdate()
		{
			//Commit Combo
			if (mSelectedCombo != null && mSelectedCombo.Count > 0)
			{
				if (!mComboStarted)
				{
					float currentEssence = EssenceRef.Essence;
					float comboCost = mSearchResult.Cost;
					float essenceCap = EssenceRef.Cap;

					if (comboCost <= essenceCap)
					{
						if (comboCost <= currentEssence)
						{
							mComboStarted = true;
							mComboInverval = 0.0f;
						}
					}
					else
					{
						if (currentEssence >= essenceCap)
						{
							mComboStarted = true;
							mComboInverval = 0.0f;
						}
					}
				}
				else
				{
					mComboInverval += Time.deltaTime;
					if (mComboInverval >= mComboDelay)
					{
						mComboInverval = 0;
						if (EssenceRef.CanUseEssence(mSelectedCombo[0].Cost))
						{
							PlayCard(mSelectedCombo[0]);
							mSelectedCombo.RemoveAt(0);
						}
					}
				}
			}
			else
			{
				ChangeState(EAIState.IDLE);
			}

			UpdateInteruption(EAIState.COMBO);
		}

		/// <summary>
		/// Same scoring as the combo state, but tag counts come from enemy aiBadAgainst strings and
		/// the search result is kept only locally.
		/// </summary>
		private void StateCounterEnter()
		{
			mInteruptInterval = 0.0f;

			Dictionary<string, int> tagCounts = new Dictionary<string, int>();
			for (int i = 0; i < mStats.mEnemies.Count; ++i)
			{
				string result = mStats.mEnemies[i].Info.aiBadAgainst;
				if (!string.IsNullOrEmpty(result))
				{
					var tags = result.Split('@');
					if (tags != null)
					{
						for (int j = 0; j < tags.Length; ++j)
						{
							if (tagCounts.ContainsKey(tags[j]))
							{
								tagCounts[tags[j]]++;
							}
							else
							{
								tagCounts.Add(tags[j], 1);
							}
						}
					}
				}
			}

			if (mHandNodes.Count > 0)
			{
				List<Selrofen.WeightedNode> searchList = new List<Selrofen.WeightedNode>();
				for (int i = 0; i < mHandNodes.Count; ++i)
				{
					if (mHandNodes[i].Cost <= EssenceRef.Cap)
					{
						mHandNodes[i].Score = 1;
						var card = ((CardInfo)mHandNodes[i].Data);
						if ((ECardType)card.Info.cardType != ECardType.Spell)
						{
							var info = DataManager.Instance.GetActorTemplate(card.Info.targetTemplateId);
							string result = info.aiInfo;
							if (!string.IsNullOrEmpty(result))
							{
								var tags = result.Split('@');
								if (tags != null)
								{
									for (int j = 0; j < tags.Length; ++j)
									{
										if (tagCounts.ContainsKey(tags[j]))
										{
											mHandNodes[i].Score += tagCounts[tags[j]];
										}
									}
								}
							}

							searchList.Add(mHandNodes[i]);
						}
					}
				}

				Selrofen.SearchResult searchResult;
				mSelectedCounter = Selrofen.SolutionSearch.BestCostSequence(searchList, 3, out searchResult);
				if (mSelectedCounter == null || mSelectedCounter.Count <= 0)
				{
					ChangeState(EAIState.IDLE);
				}
			}
			else
			{
				ChangeState(EAIState.IDLE);
			}
		}

		/// <summary>
		/// Plays only the first card of the counter sequence, then returns to IDLE.
		/// </summary>
		private void StateCounterUpdate()
		{
			if (mSelectedCounter != null && mSelectedCounter.Count > 0)
			{
				if (EssenceRef.CanUseEssence(mSelectedCounter[0].Cost))
				{
					PlayCard(mSelectedCounter[0]);
					ChangeState(EAIState.IDLE);
				}

				UpdateInteruption(EAIState.COUNTER);
			}
			else
			{
				ChangeState(EAIState.IDLE);
			}
		}

		/// <summary>
		/// Leaves at once if the draw cost exceeds the essence cap, since it could never be paid.
		/// </summary>
		private void StateDrawEnter()
		{
			if (EssenceRef.Cap < ParameterManager.Instance.GetCardDrawCost())
			{
				ChangeState(EAIState.IDLE);
			}

			mInteruptInterval = 0.0f;
		}

		/// <summary>
		/// Waits until the draw cost can be paid, draws one card and returns to IDLE.
		/// </summary>
		private void StateDrawUpdate()
		{
			var drawedCost = ParameterManager.Instance.GetCardDrawCost();
			if (EssenceRef.CanUseEssence(drawedCost))
			{
				Draw();
				ChangeState(EAIState.IDLE);
			}

			UpdateInteruption(EAIState.DRAW);
		}

		/// <summary>
		/// Restarts the decision timer each time IDLE is entered.
		/// </summary>
		private void StateIdleEnter()
		{
			mElapsedTime = 0.0f;
		}

		/// <summary>
		/// Makes a new selection every mDecisionDelay seconds, which may re-enter IDLE.
		/// </summary>
		private void StateIdleUpdate()
		{
			mElapsedTime += Time.deltaTime;
			if (mElapsedTime >= mDecisionDelay)
			{
				mElapsedTime = 0.0f;
				ChangeState(SelectAction());
			}
		}

		/// <summary>
		/// Leaves at once when the tank is already at its cap.
		/// </summary>
		private void StateUpgradeEnter()
		{
			if (EssenceRef.IsCap)
			{
				ChangeState(EAIState.IDLE);
			}

			mInteruptInterval = 0.0f;
		}

		/// <summary>
		/// Waits until the upgrade cost can be paid, upgrades once and returns to IDLE.
		/// </summary>
		private void StateUpgradeUpdate()
		{
			if (EssenceRef.CanUseEssence(EssenceRef.UpgradeCost))
			{
				EssenceRef.Upgrade();
				ChangeState(EAIState.IDLE);
			}

			UpdateInteruption(EAIState.UPGRADE);
		}

		/// <summary>
		/// Accumulates time since the state was entered or last checked; every mInteruptDelay
		/// seconds the action choice is redone.
		/// </summary>
		private void UpdateInteruption(EAIState aState)
		{
			mInteruptInterval += Time.deltaTime;
			if (mInteruptInterval >= mInteruptDelay)
			{
				mInteruptInterval = 0.0f;
				CheckForInteruption(aState);
			}
		}

		/// <summary>
		/// Refreshes the snapshot and all four scorers. When combo is the top score although
		/// friendlies exist and no hand card suits them, or counter is top although enemies exist
		/// and no hand card counters them, the draw action is adjusted by its BaseValue.
		/// </summary>
		private void UpdateScore()
		{
			GetWorldState();

			int comboScore = mComboAction.Refresh(mStats);
			int counterScore = mCounterAction.Refresh(mStats);
			int drawScore = mDrawAction.Refresh(mStats);
			int upgradeScore = mUpgradeAction.Refresh(mStats);

			if (mStats.mFriendlyCount > 0 && !mStats.mHasGoodCombo)
			{
				if (comboScore >= drawScore && comboScore >= upgradeScore && comboScore >= counterScore)
				{
					mDrawAction.Adjust(mDrawAction.BaseValue);
					drawScore = mDrawAction.Score;
				}
			}

			if (mStats.mEnemyCount > 0 && !mStats.mHasGoodCounter)
			{
				if (counterScore >= drawScore && counterScore >= upgradeScore && counterScore >= comboScore)
				{
					mDrawAction.Adjust(mDrawAction.BaseValue);
					drawScore = mDrawAction.Score;
				}
			}
		}

		#endregion
	}

}
