/*
 * Runs the tutorial as a linear run of steps, held both as an integer counter and as an
 * ETutorialStep. The steps map onto a StateMachine whose enter and exit handlers, registered in
 * Init, change scenes, show or hide screens, pause or resume the game, send analytics and save
 * checkpoints. Callers advance with NextStep, jump with SetStep, SkipTo or Skip, and restore from
 * saved data with SceneSelection and LoadCheckpoint. Update forwards each frame to the machine. It
 * also owns a tap finger and two drag fingers, created on first use and placed under whatever UI
 * object a caller passes.
 */
namespace toa
{

    using FrimaEngine;
    using Snowstorm.Common;
    using UnityEngine;
    using UnityEngine.UI;

    public class TutorialManager : MonoSingleton<TutorialManager>
    {
        /// <summary>
        /// Order matters here. Each member's integer value is the counter NextStep increments and
        /// the number passed to SaveStep, so inserting or reordering members changes which step a
        /// saved value restores to. STEP_DONE must stay last because every bound check in this
        /// class compares against it.
        /// </summary>
        public enum ETutorialStep
        {
            STEP_FACTION_SELECTION,
            STEP_STAGE_01_ESSENCE,
            STEP_STAGE_01_PLAY_CARD,
            STEP_STAGE_01_IN_GAME,
            STEP_INVENTORY,
            STEP_INVENTORY_SELECT_DECK,
            STEP_INVENTORY_DRAG_THUMB,
            STEP_INVENTORY_DRAG_CARD,
            STEP_INVENTORY_CONFIRM,
            STEP_INVENTORY_BACK,
            STEP_PVE,
            STEP_PVE_PLAY,
            STEP_PVE_CHOOSE_DECK,
            STEP_STAGE_02_REPLACE,
            STEP_STAGE_02_CONFIRM,
            STEP_STAGE_02_ESSENCE,
            STEP_STAGE_02_IN_GAME,
            STEP_STAGE_02_BACK,
            STEP_UPGRADE_INVENTORY,
            STEP_UPGRADE_CARD,
            STEP_UPGRADE_TRAIN,
            STEP_UPGRADE_BACK,
            STEP_GACHA,
            STEP_GACHA_DRAW,
            STEP_DONE
        }

        #region Variables
        private TutorialFingerDrag mCardDragFinger;
        /// <summary>
        /// Integer twin of mTutorialStep. SelectState derives the enum from it, while SkipTo and
        /// SceneSelection set the two separately.
        /// </summary>
        private int mCurrentTutorialStep;
        private EFaction mSelectedFaction;
        private StateMachine mStateMachine;
        private GameObject mTapFinger;
        private TutorialFingerDrag mThumbDragFinger;
        private ETutorialStep mTutorialStep;

        /// <summary>
        /// Read by the enter handlers of STEP_INVENTORY, STEP_PVE, STEP_UPGRADE_INVENTORY and
        /// STEP_GACHA, which pass it as ChangeScene's second argument and then reset it to true.
        /// Only SceneSelection sets it false, and only for those same four steps, so a false value
        /// lasts for a single scene change.
        /// </summary>
        private bool mShouldNextSceneChangeUseLoading = true;


        public EFaction Faction
        {
            get
            {
                return mSelectedFaction;
            }
        }

        /// <summary>
        /// Set to 1 by Init and to 2 when STEP_PVE is entered; SkipFirstHand tests it for 1.
        /// </summary>
        public int GameID
        {
            get;
            set;
        }
        /// <summary>
        /// Set by LoadCheckpoint from whether the saved step is below STEP_DONE, and cleared again
        /// when STEP_DONE is entered.
        /// </summary>
        public bool IsInTutorial
        {
            get;
            private set;
        }
        public ETutorialStep Step
        {
            get
            {
                return mTutorialStep;
            }
        }
        /// <summary>
        /// Reads activeSelf, so it stays true while the finger's own flag is on even under an
        /// inactive parent. The hide and show methods test activeInHierarchy instead.
        /// </summary>
        public bool IsTapFingerEnabled
        {
            get
            {
                return mTapFinger != null && mTapFinger.activeSelf;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Advances one step, enters it through SelectState, then broadcasts OnNextStepTuto with
        /// the new enum; nothing is saved here. At STEP_DONE it does nothing. Example: from
        /// STEP_STAGE_01_IN_GAME (3) the counter becomes 4, so STEP_INVENTORY is entered and its
        /// handler changes to the Menu scene.
        /// </summary>
        public void NextStep()
        {
            if (mCurrentTutorialStep < (int)ETutorialStep.STEP_DONE)
            {
                mCurrentTutorialStep++;
                SelectState();
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnNextStepTuto, mTutorialStep);
            }
        }
        /// <summary>
        /// Picks the first scene from the saved step and sets mTutorialStep to match, but enters no
        /// state. A step below STEP_DONE goes to the Tutorial scene; otherwise it goes to Menu.
        /// </summary>
        public void SceneSelection()
        {
            mCurrentTutorialStep = MonoSingleton<DataManager>.Instance.GetTutorialStep();
            mTutorialStep = (ETutorialStep)mCurrentTutorialStep;
            if (mCurrentTutorialStep < (int)ETutorialStep.STEP_DONE)
            {
                // These four are the steps whose enter handlers change to the Menu scene
                // themselves. Clearing the flag here makes that one change pass false as its
                // second argument.
                if (mTutorialStep == ETutorialStep.STEP_GACHA
                    || mTutorialStep == ETutorialStep.STEP_PVE
                    || mTutorialStep == ETutorialStep.STEP_INVENTORY
                    || mTutorialStep == ETutorialStep.STEP_UPGRADE_INVENTORY)
                {
                    mShouldNextSceneChangeUseLoading = false;
                }
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Tutorial, false, false);
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, true, false);
            }
        }
        /// <summary>
        /// True only while IsInTutorial is set and GameID is still 1, the value Init gives before
        /// STEP_PVE raises it to 2.
        /// </summary>
        public bool SkipFirstHand()
        {
            return IsInTutorial && GameID == 1;
        }
        /// <summary>
        /// Stores the choice before NextStep, so Faction already holds it when the next step is
        /// entered and OnNextStepTuto is dispatched.
        /// </summary>
        public void SelectFaction(EFaction aSelectedFaction)
        {
            mSelectedFaction = aSelectedFaction;
            NextStep();
        }
        /// <summary>
        /// Jumps straight to STEP_DONE, whose enter handler clears IsInTutorial, and saves
        /// STEP_DONE as the checkpoint. Unlike NextStep, it dispatches no OnNextStepTuto.
        /// </summary>
        public void Skip()
        {
            mCurrentTutorialStep = (int)ETutorialStep.STEP_DONE;
            SelectState();
            MonoSingleton<DataManager>.Instance.SaveStep((int)ETutorialStep.STEP_DONE);
        }
        /// <summary>
        /// Moves the counter by aSkipedSteps but sets the enum to aStep directly, so the caller
        /// must pass the distance that keeps the two equal for later NextStep calls. Example: from
        /// STEP_INVENTORY (4), SkipTo(STEP_INVENTORY_DRAG_THUMB, 2) gives a counter of 6, which
        /// matches the target. Nothing is saved or dispatched.
        /// </summary>
        public void SkipTo(ETutorialStep aStep, int aSkipedSteps)
        {
            mCurrentTutorialStep += aSkipedSteps;
            mTutorialStep = aStep;
            mStateMachine.ChangeState(mTutorialStep, false);
        }
        /// <summary>
        /// Restores progress from the saved step by entering it through the state machine. Below
        /// STEP_DONE it marks the tutorial active, enters the step and broadcasts OnNextStepTuto.
        /// Otherwise it clears the flag, enters the saved step and loads the Menu scene.
        /// </summary>
        public void LoadCheckpoint()
        {
            mCurrentTutorialStep = MonoSingleton<DataManager>.Instance.GetTutorialStep();
            if (mCurrentTutorialStep < (int)ETutorialStep.STEP_DONE)
            {
                IsInTutorial = true;
                // Step 0 is STEP_FACTION_SELECTION, so only later steps have a saved faction to
                // restore.
                if (mCurrentTutorialStep > 0)
                {
                    mSelectedFaction = MonoSingleton<DataManager>.Instance.GetPlayerFaction();
                }
                SelectState();
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnNextStepTuto, mTutorialStep);
            }
            else
            {
                IsInTutorial = false;
                SelectState();
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, true, false);
            }
        }
        /// <summary>
        /// Enters the given step with both fields equal, without dispatching OnNextStepTuto or
        /// saving.
        /// </summary>
        public void SetStep(ETutorialStep eTutorialStep)
        {
            mCurrentTutorialStep = (int)eTutorialStep;
            SelectState();
        }

        /// <summary>
        /// Creates the tap finger from its prefab on first use and reuses it afterwards. Each call
        /// reparents it, centres it on the parent and applies the scale. It then resets the world
        /// rotation before Rotate turns it by aRotationAngle degrees about aRotationVector in its
        /// own space, so angles from earlier calls do not add up.
        /// </summary>
        public void PlayTapFinger(GameObject aParent, Vector3 aLocalScale, Vector3 aRotationVector, float aRotationAngle)
        {
            if (mTapFinger == null)
            {
                var lTutorialTapPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.TutorialTap));
                mTapFinger = Instantiate(lTutorialTapPrefab);
            }

            mTapFinger.transform.SetParent(aParent.transform);
            mTapFinger.transform.localPosition = Vector3.zero;
            mTapFinger.transform.localScale = aLocalScale;

            mTapFinger.transform.rotation = Quaternion.identity;
            mTapFinger.transform.Rotate(aRotationVector, aRotationAngle);
            mTapFinger.SetActive(true);
        }
        public void PlayDragCard(GameObject aParent, Vector3 aLocalScale, Vector3 aDirection, float aSpeed)
        {
            // A new instance is always configured, while a reused one is reconfigured only when it
            // is not active in the hierarchy.
            bool lIsCreated = mCardDragFinger == null;
            if (lIsCreated)
            {
                var lTutorialDragCardPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.TutorialDragCard));
                var lGameObjectDragCard = Instantiate(lTutorialDragCardPrefab);
                mCardDragFinger = lGameObjectDragCard.GetComponent<TutorialFingerDrag>();
            }

            // A finger that is already showing is left alone, so repeated calls while it is
            // visible do not restart its animation. StartAnim runs from the parent's world
            // position, where the zero local position puts it, to that point plus aDirection.
            if (lIsCreated
                || !mCardDragFinger.gameObject.activeInHierarchy)
            {
                mCardDragFinger.transform.SetParent(aParent.transform);
                mCardDragFinger.transform.localPosition = Vector3.zero;
                mCardDragFinger.transform.localScale = aLocalScale;
                mCardDragFinger.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                mCardDragFinger.StartAnim(mCardDragFinger.transform.position, mCardDragFinger.transform.position + aDirection, true, aSpeed);
                mCardDragFinger.gameObject.SetActive(true);
            }
        }
        /// <summary>
        /// Unlike PlayDragCard, this restarts the animation on every call. A reused finger is
        /// reactivated and its TutorialFingerDrag component re-enabled first. No rotation is reset
        /// here.
        /// </summary>
        public void PlayDragThumb(GameObject aParent, Vector3 aLocalScale, Vector3 aDirection, float aSpeed)
        {
            if (mThumbDragFinger == null)
            {
                var lTutorialThumbPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.TutorialDragThumb));
                var lGameObjectThumb = Instantiate(lTutorialThumbPrefab);
                mThumbDragFinger = lGameObjectThumb.GetComponent<TutorialFingerDrag>();
            }
            else
            {
                mThumbDragFinger.gameObject.SetActive(true);
                mThumbDragFinger.enabled = true;
            }
            mThumbDragFinger.transform.SetParent(aParent.transform);
            mThumbDragFinger.transform.localPosition = Vector3.zero;
            mThumbDragFinger.transform.localScale = aLocalScale;
            mThumbDragFinger.StartAnim(mThumbDragFinger.transform.position, mThumbDragFinger.transform.position + aDirection, true, aSpeed);

        }
        /// <summary>
        /// Requires PlayDragThumb to have created the finger; ShowDragThumb has the same
        /// requirement.
        /// </summary>
        public void HideDragThumb()
        {
            mThumbDragFinger.gameObject.SetActive(false);
        }
        /// <summary>
        /// Does nothing before PlayDragCard has created the finger. Hiding the finger lets the next
        /// PlayDragCard reposition it and restart its animation.
        /// </summary>
        public void HideDragFinger()
        {
            if (mCardDragFinger != null)
            {
                mCardDragFinger.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Does nothing before PlayTapFinger has created the finger, and acts only when the finger
        /// is active in the hierarchy.
        /// </summary>
        public void HideTapFinger()
        {
            if (mTapFinger != null && mTapFinger.activeInHierarchy)
            {
                mTapFinger.SetActive(false);
            }
        }
        public void ShowDragThumb()
        {
            mThumbDragFinger.gameObject.SetActive(true);
        }
        /// <summary>
        /// Reactivates the finger at its last parent, scale and rotation; only PlayTapFinger places
        /// it anew.
        /// </summary>
        public void ShowTapFinger()
        {
            if (mTapFinger != null && !mTapFinger.activeInHierarchy)
            {
                mTapFinger.SetActive(true);
            }
        }
        /// <summary>
        /// Pauses the game and opens the battle tutorial popup. At STEP_STAGE_01_ESSENCE it shows
        /// the card cost bubble, and at any other step the use-your-essence bubble. ResumeGame is
        /// called in the exit handlers of STEP_STAGE_01_PLAY_CARD and STEP_STAGE_02_ESSENCE.
        /// </summary>
        public void IntroCompleted()
        {
            MonoSingleton<CommandFacade>.Instance.PauseGame();
            if (Step == ETutorialStep.STEP_STAGE_01_ESSENCE)
            {
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TutorialBattle, ETutorialBubble.CARD_COST_ESSENCE, true);
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TutorialBattle, ETutorialBubble.USE_YOUR_ESSENCE, true);
            }
        }
        /// <summary>
        /// mStateMachine stays null until Init runs, hence the check.
        /// </summary>
        public void Update()
        {
            if (mStateMachine != null)
            {
                mStateMachine.Update();
            }
        }
        #region Difining States
        /// <summary>
        /// Every step gets an enter and an exit handler except STEP_DONE, which has only an enter
        /// handler. A step added to ETutorialStep needs its own registration here before it can be
        /// entered. GameID starts at 1.
        /// </summary>
        protected override void Init()
        {
            mStateMachine = new StateMachine();
            mStateMachine.Register(ETutorialStep.STEP_FACTION_SELECTION, EStateAction.OnEnter, StateSelectFactionEnter);
            mStateMachine.Register(ETutorialStep.STEP_FACTION_SELECTION, EStateAction.OnExit, StateSelectFactionExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_01_ESSENCE, EStateAction.OnEnter, StateStage01EssenceEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_01_ESSENCE, EStateAction.OnExit, StateStage01EssenceExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_01_PLAY_CARD, EStateAction.OnEnter, StateStage01PlayCardEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_01_PLAY_CARD, EStateAction.OnExit, StateStage01PlayCardExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_01_IN_GAME, EStateAction.OnEnter, StateStage01InGameEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_01_IN_GAME, EStateAction.OnExit, StateStage01InGameExit);

            mStateMachine.Register(ETutorialStep.STEP_INVENTORY, EStateAction.OnEnter, StateInventoryEnter);
            mStateMachine.Register(ETutorialStep.STEP_INVENTORY, EStateAction.OnExit, StateInventoryExit);

            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_SELECT_DECK, EStateAction.OnEnter, StateInventorySelectDeckEnter);
            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_SELECT_DECK, EStateAction.OnExit, StateInventorySelectDeckExit);

            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_DRAG_THUMB, EStateAction.OnEnter, StateInventoryDragThumbEnter);
            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_DRAG_THUMB, EStateAction.OnExit, StateInventoryDragThumbExit);

            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_DRAG_CARD, EStateAction.OnEnter, StateInventoryDragCardEnter);
            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_DRAG_CARD, EStateAction.OnExit, StateInventoryDragCardExit);

            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_CONFIRM, EStateAction.OnEnter, StateInventoryConfirmEnter);
            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_CONFIRM, EStateAction.OnExit, StateInventoryConfirmExit);

            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_BACK, EStateAction.OnEnter, StateInventoryBackEnter);
            mStateMachine.Register(ETutorialStep.STEP_INVENTORY_BACK, EStateAction.OnExit, StateInventoryBackExit);

            mStateMachine.Register(ETutorialStep.STEP_PVE, EStateAction.OnEnter, StatePveEnter);
            mStateMachine.Register(ETutorialStep.STEP_PVE, EStateAction.OnExit, StatePveExit);

            mStateMachine.Register(ETutorialStep.STEP_PVE_PLAY, EStateAction.OnEnter, StatePvePlayEnter);
            mStateMachine.Register(ETutorialStep.STEP_PVE_PLAY, EStateAction.OnExit, StatePvePlayExit);

            mStateMachine.Register(ETutorialStep.STEP_PVE_CHOOSE_DECK, EStateAction.OnEnter, StatePveChooseDeckEnter);
            mStateMachine.Register(ETutorialStep.STEP_PVE_CHOOSE_DECK, EStateAction.OnExit, StatePveChooseDeckExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_REPLACE, EStateAction.OnEnter, StateStage02ReplaceEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_REPLACE, EStateAction.OnExit, StateStage02ReplaceExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_CONFIRM, EStateAction.OnEnter, StateStage02ConfirmEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_CONFIRM, EStateAction.OnExit, StateStage02ConfirmExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_ESSENCE, EStateAction.OnEnter, StateStage02EssenceEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_ESSENCE, EStateAction.OnExit, StateStage02EssenceExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_IN_GAME, EStateAction.OnEnter, StateStage02InGameEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_IN_GAME, EStateAction.OnExit, StateStage02InGameExit);

            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_BACK, EStateAction.OnEnter, StateStage02BackEnter);
            mStateMachine.Register(ETutorialStep.STEP_STAGE_02_BACK, EStateAction.OnExit, StateStage02BackExit);

            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_INVENTORY, EStateAction.OnEnter, StateUpgradeInventoryEnter);
            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_INVENTORY, EStateAction.OnExit, StateUpgradeInventoryExit);

            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_CARD, EStateAction.OnEnter, StateUpgradeCardEnter);
            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_CARD, EStateAction.OnExit, StateUpgradeCardExit);

            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_TRAIN, EStateAction.OnEnter, StateUpgradeTrainEnter);
            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_TRAIN, EStateAction.OnExit, StateUpgradeTrainExit);

            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_BACK, EStateAction.OnEnter, StateUpgradeBackEnter);
            mStateMachine.Register(ETutorialStep.STEP_UPGRADE_BACK, EStateAction.OnExit, StateUpgradeBackExit);

            mStateMachine.Register(ETutorialStep.STEP_GACHA, EStateAction.OnEnter, StateGachaEnter);
            mStateMachine.Register(ETutorialStep.STEP_GACHA, EStateAction.OnExit, StateGachaExit);

            mStateMachine.Register(ETutorialStep.STEP_GACHA_DRAW, EStateAction.OnEnter, StateGachaDrawEnter);
            mStateMachine.Register(ETutorialStep.STEP_GACHA_DRAW, EStateAction.OnExit, StateGachaDrawExit);

            mStateMachine.Register(ETutorialStep.STEP_DONE, EStateAction.OnEnter, StateDoneEnter);

            GameID = 1;
        }
        #region STEP_STAGE_01_ESSENCE
        private void StateStage01EssenceEnter()
        {
            // Saves this step as a checkpoint. The other SaveStep calls in this class are in Skip,
            // StateInventoryConfirmExit and StateUpgradeCardExit.
            MonoSingleton<DataManager>.Instance.SaveStep((int)ETutorialStep.STEP_STAGE_01_ESSENCE);
        }
        private void StateStage01EssenceExit()
        {
            // Closes the popup that IntroCompleted opened for this step.
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
        }
        #endregion
        #region STEP_STAGE_01_PLAY_CARD
        private void StateStage01PlayCardEnter()
        {
            // Broadcasts OnCardTutorial with true, then reports the stage 1 play-card step to the
            // analytics manager.
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardTutorial, true);
            MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage1PlayCard, "None");
        }
        private void StateStage01PlayCardExit()
        {

            // Lifts the pause set by IntroCompleted before broadcasting OnStartSelrofenTuto.
            MonoSingleton<CommandFacade>.Instance.ResumeGame();
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnStartSelrofenTuto);
        }
        #endregion
        #region STEP_STAGE_01_IN_GAME
        private void StateStage01InGameEnter()
        {
            MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage1BattleStart, "None");
        }
        private void StateStage01InGameExit()
        {

        }
        #endregion
        #region STEP_INVENTORY
        private void StateInventoryEnter()
        {
            // Leaves the battle by hiding its three screens and clearing the static Player
            // references before the Menu scene is loaded.
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_BattleHud);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Cards);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Battleground);
            Player.CurrentPlayer = null;
            Player.CurrentTarget = null;

            // The third ChangeScene argument follows ApplicationManager.mIsAppLaunched. The flag
            // is passed, then reset to true, so only this change sees a false set by
            // SceneSelection. The same branch pair appears in the STEP_PVE, STEP_UPGRADE_INVENTORY
            // and STEP_GACHA handlers.
            if (ApplicationManager.mIsAppLaunched)
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, true);
                mShouldNextSceneChangeUseLoading = true;
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, false);
                mShouldNextSceneChangeUseLoading = true;
            }
        }
        private void StateInventoryExit()
        {
        }
        #endregion
        #region STEP_INVENTORY_SELECT_DECK
        private void StateInventorySelectDeckEnter()
        {
        }
        private void StateInventorySelectDeckExit()
        {

        }
        #endregion
        #region STEP_INVENTORY_DRAG_THUMB
        private void StateInventoryDragThumbEnter()
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnNextTutoBubble);
        }
        private void StateInventoryDragThumbExit()
        {

        }
        #endregion
        #region STEP_INVENTORY_DRAG_CARD
        private void StateInventoryDragCardEnter()
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnNextTutoBubble);
        }
        private void StateInventoryDragCardExit()
        {

        }
        #endregion
        #region STEP_INVENTORY_CONFIRM
        private void StateInventoryConfirmEnter()
        {

        }
        private void StateInventoryConfirmExit()
        {
            // Saves STEP_PVE rather than this step, so the checkpoint already points past the
            // inventory steps once this one is left.
            MonoSingleton<DataManager>.Instance.SaveStep((int)ETutorialStep.STEP_PVE);
        }
        #endregion
        #region STEP_INVENTORY_BACK
        private void StateInventoryBackEnter()
        {
        }
        private void StateInventoryBackExit()
        {

        }
        #endregion
        #region STEP_PVE
        private void StatePveEnter()
        {
            if (ApplicationManager.mIsAppLaunched)
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, true);
                mShouldNextSceneChangeUseLoading = true;
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, false);
                mShouldNextSceneChangeUseLoading = true;
            }
            // Marks the second game, so SkipFirstHand returns false from here on unless GameID is
            // set back to 1.
            GameID = 2;
        }
        private void StatePveExit()
        {

        }
        #endregion
        #region STEP_PVE_PLAY
        private void StatePvePlayEnter()
        {

        }
        private void StatePvePlayExit()
        {

        }
        #endregion
        #region STEP_PVE_CHOOSE_DECK
        private void StatePveChooseDeckEnter()
        {

        }
        private void StatePveChooseDeckExit()
        {

        }
        #endregion
        #region STEP_STAGE_02_REPLACE
        private void StateStage02ReplaceEnter()
        {
            // Changes to the Tutorial scene with a fixed false second argument, independent of
            // mShouldNextSceneChangeUseLoading.
            MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Tutorial, false, true);
        }
        private void StateStage02ReplaceExit()
        {

        }
        #endregion
        #region STEP_STAGE_02_CONFIRM
        private void StateStage02ConfirmEnter()
        {

        }
        private void StateStage02ConfirmExit()
        {

        }
        #endregion
        #region STEP_STAGE_02_ESSENCE
        private void StateStage02EssenceEnter()
        {

        }
        private void StateStage02EssenceExit()
        {
            // Same closing sequence as the stage 1 steps: hides the popup IntroCompleted opened,
            // resumes the paused game and broadcasts OnStartSelrofenTuto.
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
            MonoSingleton<CommandFacade>.Instance.ResumeGame();
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnStartSelrofenTuto);
        }
        #endregion
        #region STEP_STAGE_02_IN_GAME
        private void StateStage02InGameEnter()
        {
        }
        private void StateStage02InGameExit()
        {

        }
        #endregion
        #region STEP_STAGE_02_BACK
        private void StateStage02BackEnter()
        {
            // Like StateInventoryEnter, but it also hides the deck selection popup and targets the
            // GamePVE scene with a fixed true second argument. mShouldNextSceneChangeUseLoading is
            // neither read nor reset here.
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_BattleHud);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Cards);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Battleground);
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_DeckSelection);
            Player.CurrentPlayer = null;
            Player.CurrentTarget = null;
            if (ApplicationManager.mIsAppLaunched)
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.GamePVE, true, true);
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.GamePVE, true, false);
            }
        }
        private void StateStage02BackExit()
        {

        }
        #endregion
        #region STEP_UPGRADE_INVENTORY
        private void StateUpgradeInventoryEnter()
        {
            // Same Menu change and flag reset as StateInventoryEnter. This step is also the one
            // StateUpgradeCardExit saves.
            if (ApplicationManager.mIsAppLaunched)
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, true);
                mShouldNextSceneChangeUseLoading = true;
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, false);
                mShouldNextSceneChangeUseLoading = true;
            }
        }
        private void StateUpgradeInventoryExit()
        {

        }
        #endregion
        #region STEP_UPGRADE_CARD
        private void StateUpgradeCardEnter()
        {
        }
        private void StateUpgradeCardExit()
        {
            // Saves the earlier STEP_UPGRADE_INVENTORY rather than a later step. A checkpoint read
            // back after this point therefore restarts at the upgrade inventory step, even from
            // STEP_UPGRADE_TRAIN.
            MonoSingleton<DataManager>.Instance.SaveStep((int)ETutorialStep.STEP_UPGRADE_INVENTORY);
        }
        #endregion
        #region STEP_UPGRADE_TRAIN
        private void StateUpgradeTrainEnter()
        {

        }
        private void StateUpgradeTrainExit()
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
        }
        #endregion
        #region STEP_UPGRADE_BACK
        private void StateUpgradeBackEnter()
        {

        }
        private void StateUpgradeBackExit()
        {
        }
        #endregion
        #region STEP_GACHA
        private void StateGachaEnter()
        {
            // Same Menu change and flag reset as StateInventoryEnter.
            if (ApplicationManager.mIsAppLaunched)
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, true);
                mShouldNextSceneChangeUseLoading = true;
            }
            else
            {
                MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, mShouldNextSceneChangeUseLoading, false);
                mShouldNextSceneChangeUseLoading = true;
            }
        }
        private void StateGachaExit()
        {
            // Reports the gacha selection to analytics on leaving the step, not on entering it.
            MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.mainMenuSelectGacha, "None");
        }
        #endregion
        #region STEP_GACHA_DRAW
        private void StateGachaDrawEnter()
        {

        }
        private void StateGachaDrawExit()
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
        }
        #endregion
        #region STEP_DONE
        private void StateDoneEnter()
        {
            // Besides LoadCheckpoint, this is the only place that clears IsInTutorial; Skip
            // reaches it through SelectState.
            IsInTutorial = false;
        }
        #endregion
        #region STEP_FACTION_SELECTION
        private void StateSelectFactionEnter()
        {
            // SelectFaction stores the chosen faction and calls NextStep to leave this step.
            MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_FactionSelection, true);
        }
        private void StateSelectFactionExit()
        {

        }
        #endregion
        #endregion
        private void SelectState()
        {
            // Updates mTutorialStep before entering the state, so Step already reports the new
            // value when enter handlers such as IntroCompleted's callers run. Every ChangeState
            // call in this class passes false as its second argument.
            mTutorialStep = (ETutorialStep)mCurrentTutorialStep;
            mStateMachine.ChangeState(mTutorialStep, false);
        }
        #endregion
    }
}
