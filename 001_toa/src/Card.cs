/*
 * Drives one playable card through a state machine keyed by ECardState and turns mouse input into
 * moves between Hand, Show, Dragging and Return. Initialize must run first: it records the
 * screen-space hand border, builds the state machine and parks the card in the deck, and until
 * then ChangeState has no machine to call. Update ticks the current state's handler every frame
 * unless the game is paused outside a tutorial. The Show, Dragging and Return handlers share the
 * stored hand position, rotation and scale, so the order of their enter and exit calls decides
 * where the card ends up. Releasing the card above the border raises OnCardDropped.
 */
using UnityEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.gameplay.data;
using FrimaEngine;
using toa;

public class Card : BaseCard
{

    //-----------------------------------------------------------
    // Const && Enum
    //-----------------------------------------------------------
    private enum ECardState : int
    {
        /// <summary>
        /// Each value has its own handlers in InitializeStateMachine. EndGame is terminal, because
        /// ChangeState ignores every request once the card is in it.
        /// </summary>
        Deck = 0,
        Mulligan = 1,
        Hand = 2,
        Dragging = 3,
        Graveyard = 4,
        InTransit = 5,
        Idle = 6,
        Return = 7,
        Show = 8,
        EndGame = 9,
    }

    /// <summary>
    /// OnCardDropped uses this signature and passes the dropped card itself.
    /// </summary>
    public delegate void CardEventHandler(Card aCard);

    //-----------------------------------------------------------
    // Variables
    //-----------------------------------------------------------

    [SerializeField]
    private int mDrawOrder;

    /// <summary>
    /// Cached in StateDraggingEnter and used by StateDraggingUpdate to turn the cursor into a world
    /// position.
    /// </summary>
    private Camera mCardCamera;
    private ECardState mCurrentState;
    /// <summary>
    /// Screen-space point, in pixels, computed once in Initialize; every above/below-border test
    /// compares a cursor y against its y.
    /// </summary>
    private Vector3 mHandBorderPosition;
    private bool mOverCard;
    /// <summary>
    /// Written on entering Show or Dragging and read back by their exit handlers and by Return. Its
    /// z also serves as the depth for cursor conversions, so it stays Vector3.zero until one of
    /// those states has been entered.
    /// </summary>
    private Vector3 mPositionInHand;
    private Quaternion mRotationInHand;
    private Vector3 mScaleInHand;
    private StateMachine mStateMachine;
    /// <summary>
    /// Records whether ToggleGlow(bool) has already raised the card, so repeated calls with the
    /// same value don't stack the offset.
    /// </summary>
    private bool mIsElevated;
    /// <summary>
    /// Set only when a press starts in Hand; it gates every OnMouseDrag call until OnMouseUp clears
    /// it.
    /// </summary>
    private bool mBeginDrag;
    private bool mReplaceMarkerActivated;

    //-----------------------------------------------------------
    // Events
    //-----------------------------------------------------------
    public event CardEventHandler OnCardDropped;

    //-----------------------------------------------------------
    // Properties
    //-----------------------------------------------------------

    public string CurrentState
    {
        // Returns the enum name, e.g. "Dragging", not its number.
        get
        {
            return mCurrentState.ToString();
        }
    }

    public int DrawOrder
    {
        get
        {
            return mDrawOrder;
        }
        set
        {
            mDrawOrder = value;
        }
    }

    public bool IsMoving
    {
        get;
        set;
    }

    /// <summary>
    /// True while the mulligan replace marker is on; ToggleReplaceMarker flips it.
    /// </summary>
    public bool Selected
    {
        get
        {
            return mReplaceMarkerActivated;
        }
    }

    //-----------------------------------------------------------
    // Class Functions
    //-----------------------------------------------------------

    public void ActivateDeck()
    {
        ChangeState(ECardState.Deck);
    }

    public void ActivateGraveyard()
    {
        ChangeState(ECardState.Graveyard);
    }

    public void ActivateHand()
    {
        ChangeState(ECardState.Hand);
    }

    public void ActivateIdle()
    {
        ChangeState(ECardState.Idle);
    }

    public void ActivateEndGame()
    {
        ChangeState(ECardState.EndGame);
    }
    
    public void ActivateMulligan()
    {
        ChangeState(ECardState.Mulligan);
    }

    public void ActivateTransit()
    {
        ChangeState(ECardState.InTransit);
    }

    public void GotoDeck()
    {
        // Each Goto method reparents the card under a GameController anchor, zeroes its local
        // position, sets its scale and resets the animator to Normal. GotoMulligan alone scales to
        // 1.2 on x and y.
        gameObject.transform.parent = GameController.mDeckObject;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        SetNormal();
    }

    public void GotoGraveyard()
    {
        gameObject.transform.parent = GameController.mGraveyardObject;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        SetNormal();
    }

    public void GotoHand()
    {
        gameObject.transform.parent = GameController.mHandObject;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        ShowVisual(true);
        ToggleGlow(false);
        SetNormal();
    }

    public void GotoMulligan()
    {
        gameObject.transform.parent = GameController.mMulliganObject;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = new Vector3(1.2f, 1.2f, 1);
        ToggleGlow( false );
        SetNormal();
    }

    /// <summary>
    /// Precondition: objects named "HandBorderMarker" and "CardCamera" must exist in the scene, or
    /// Find returns null and this throws.
    /// </summary>
    public void Initialize(TCard aCardTemplate, int aLevel, bool aNewCard)
    {
        // Get HandBorderPosition.
        GameObject handBorderMarker = GameObject.Find("HandBorderMarker");
        Camera cardCamera = GameObject.Find("CardCamera").GetComponent<Camera>();
        // The border is converted to screen space once here and is not refreshed afterwards.
        mHandBorderPosition = cardCamera.WorldToScreenPoint(handBorderMarker.transform.position);

        InitializeDisplay(aCardTemplate, true, aLevel);
        // Must come after the display setup, because it ends with GotoDeck, whose SetNormal needs
        // the card animator.
        InitializeStateMachine();
    }

    public void OnMouseDown()
    {
        // A press on a mulligan card sends an analytics step and plays the deselect sound, except
        // during the stage 1 essence tutorial step; it leaves mBeginDrag as it was, and OnMouseUp
        // clears it.
        if (mCurrentState == ECardState.Mulligan && MonoSingleton<TutorialManager>.Instance.Step != TutorialManager.ETutorialStep.STEP_STAGE_01_ESSENCE)
        {
            MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2StartingHandReplace, "None");
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardDeselection.ToString(), 1, 0, 0);
        }else if (mCurrentState == ECardState.Hand)
        {
            mBeginDrag = true;
        }else
        {
            mBeginDrag = false;
        }
    }


    public void OnMouseDrag()
    {
        if(!mBeginDrag)
        {
            return ;
        }

        // While paused, dragging still works in the tutorial step that teaches playing a card.
        if(!GameController.mGamePaused || MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_PLAY_CARD)
        {
            if (IsDragable)
            {
                if (mCurrentState == ECardState.Hand || mCurrentState == ECardState.Dragging || mCurrentState == ECardState.Show)
                {
                    // check the position of cursor.
                    if (GetCursorWorldPosition().y >= mHandBorderPosition.y)
                    {
                        if (mCurrentState == ECardState.Show || mCurrentState == ECardState.Hand)
                            ChangeState(ECardState.Dragging);
                    }
                    else
                    {
                        if (mCurrentState != ECardState.Show)
                            ChangeState(ECardState.Show);
                    }
                }
            }
        }
    }
    

    public void OnMouseUp()
    {
        // Releasing from Dragging or Show always returns to Hand; the Dragging exit handler then
        // decides from the cursor position whether the card is dropped or goes back.
        mBeginDrag = false;
        if (IsDragable)
        {
            if (mCurrentState == ECardState.Dragging || mCurrentState == ECardState.Show)
            {
                ChangeState(ECardState.Hand);
                return;
            }
        }

        // Toggles the replace marker only if the release happens over this card, and not during
        // either of the two listed tutorial steps.
        if (mCurrentState == ECardState.Mulligan && mOverCard && MonoSingleton<TutorialManager>.Instance.Step != TutorialManager.ETutorialStep.STEP_STAGE_01_ESSENCE && MonoSingleton<TutorialManager>.Instance.Step != TutorialManager.ETutorialStep.STEP_STAGE_02_CONFIRM)
        {
            ToggleReplaceMarker();
        }
    }

    public void ReturnToHand()
    {
        // Return's update handler lerps back to mPositionInHand, so that position must have been
        // stored by an earlier Show or Dragging.
        ChangeState(ECardState.Return);
        
    }

    public void SetActive(bool aActive)
    {
        gameObject.SetActive(aActive);
    }

    public void ShowVisual(bool aShow)
    {
        Canva.gameObject.SetActive(aShow);
    }

    public bool IsElevated()
    {
        return mIsElevated;
    }


    public void ToggleGlow(bool aEnabled)
    {
        // Only acts while the glow animator is active. Example: with GlowingCardYTranslation 0.3
        // and y 0, enabling gives 0.3, enabling again leaves 0.3 and disabling returns to 0. If
        // the animator is inactive, neither the glow nor the elevation changes.
        if (GlowAnimator != null && GlowAnimator.isActiveAndEnabled)
        {
            GlowAnimator.SetBool("ShowGlow", aEnabled);
            if (aEnabled && !mIsElevated)
            {
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + GlowingCardYTranslation, gameObject.transform.localPosition.z);
                mIsElevated = true;
            }
            else if (!aEnabled && mIsElevated)
            {
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y - GlowingCardYTranslation, gameObject.transform.localPosition.z);
                mIsElevated = false;
            }
        }
    }

    public float GetGlowingCardYElevation()
    {
        return GlowingCardYTranslation;
    }

    public void ToggleGlow()
    {
        // Flips the animator's ShowGlow flag and raises the card by 0.2 when turning the glow on;
        // it does not update mIsElevated.
        if (GlowAnimator != null && GlowAnimator.isActiveAndEnabled)
        {
            bool glowing = GlowAnimator.GetBool("ShowGlow");
            GlowAnimator.SetBool("ShowGlow", !glowing);

            if (!glowing)
            {
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y + 0.2f, gameObject.transform.localPosition.z);
            }
            else
            {
                gameObject.transform.localPosition = new Vector3(1.0f, 1.0f, 1.0f); ;
            }
        }
    }

    public void Update()
    {
        // Tutorials keep card states ticking while the game is paused.
        if(!GameController.mGamePaused || MonoSingleton<TutorialManager>.Instance.IsInTutorial )
        {
            // Null until Initialize has run, so cards that are not yet initialized skip the tick.
            if (mStateMachine != null)
            {
                mStateMachine.Update();
            }
        }
    }

    public void UpdateDrawOrder()
    {
    }

    //-----------------------------------------------------------
    // Private Functions
    //-----------------------------------------------------------

    private void ChangeState(ECardState aState)
    {
        //EndGame
        if (mCurrentState == ECardState.EndGame)
            return;

        // Written before the machine switches, so CurrentState and the mouse handlers see the new
        // state at once.
        mCurrentState = aState;
        mStateMachine.ChangeState(aState, false);
    }

    public GameObject GetCanvasObject()
    {
        return Canva;
    }

    private Vector3 GetCursorWorldPosition()
    {
        // Despite the name, this returns the mouse position in screen pixels, with z taken from
        // the stored hand position; that matches the screen-space border it is compared with.
        return new Vector3(Input.mousePosition.x, Input.mousePosition.y, mPositionInHand.z);
    }

    private void InitializeStateMachine()
    {
        // States without a registered handler for an action simply have nothing to run; Hand, for
        // example, has an enter and an update handler but no exit handler.
        mStateMachine = new StateMachine();

        mStateMachine.Register(ECardState.Dragging, EStateAction.OnEnter, StateDraggingEnter);
        mStateMachine.Register(ECardState.Dragging, EStateAction.Update, StateDraggingUpdate);
        mStateMachine.Register(ECardState.Dragging, EStateAction.OnExit, StateDraggingExit);

        mStateMachine.Register(ECardState.Deck, EStateAction.OnEnter, StateDeckEnter);

        mStateMachine.Register(ECardState.Mulligan, EStateAction.OnEnter, StateMulliganEnter);

        mStateMachine.Register(ECardState.Hand, EStateAction.OnEnter, StateHandEnter);
        mStateMachine.Register(ECardState.Hand, EStateAction.Update, StateHandUpdate);

        mStateMachine.Register(ECardState.Graveyard, EStateAction.OnEnter, StateGraveyardEnter);
        mStateMachine.Register(ECardState.InTransit, EStateAction.OnEnter, StateInTransitEnter);
        mStateMachine.Register(ECardState.Idle, EStateAction.OnEnter, StateIdleEnter);

        mStateMachine.Register(ECardState.Return, EStateAction.OnEnter, StateReturnEnter);
        mStateMachine.Register(ECardState.Return, EStateAction.Update, StateReturnUpdate);
        mStateMachine.Register(ECardState.Return, EStateAction.OnExit, StateReturnExit);

        mStateMachine.Register(ECardState.Show, EStateAction.OnEnter, StateShowingEnter);
        mStateMachine.Register(ECardState.Show, EStateAction.OnExit, StateShowingExit);

        mStateMachine.Register(ECardState.EndGame, EStateAction.OnEnter, StateEndGameEnter);

        // Every card starts parented under the deck anchor and in the Deck state, whatever state
        // it had before.
        GotoDeck();
        ActivateDeck();
    }

    private void OnMouseEnter()
    {
        mOverCard = true;
    }

    private void OnMouseExit()
    {
        mOverCard = false;
    }

    //-----------------------------------------------------------
    // States

    //-----------------------------------------------------------

    private void StateDeckEnter()
    {
    }

    private void StateShowingEnter()
    {
        // Hides any spell target left visible so that the enlarged card is what the player sees.
        if (Player.CurrentTarget.IsVisible)
        {
            Player.CurrentTarget.Hide();
            ShowVisual(true);
        }

        // Camera dragging is switched off while the card is shown and switched back on in
        // StateShowingExit.
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableCameraDragging, false);

        // Store original position information.
        mPositionInHand = transform.position;
        mRotationInHand = transform.rotation;
        mScaleInHand = transform.localScale;

        transform.rotation = Quaternion.identity;
        // Moves 10 units along the card's own up axis after the rotation reset, then pulls it to
        // local z = -1 and scales it to 1.5.
        transform.Translate(0.0f, 10f, 0.0f);
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1.0f);
        transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
    }

    private void StateShowingExit()
    {
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableCameraDragging, true);

        // Restore original position to the card.
        transform.position = mPositionInHand;
        transform.rotation = mRotationInHand;
        transform.localScale = mScaleInHand;
    }

    private void StateDraggingEnter()
    {
        // Looked up on each drag start rather than in Initialize.
        mCardCamera = GameObject.Find("CardCamera").GetComponent<Camera>();

        MonoSingleton<EventManager>.Instance.Dispatch( EGlobalEvent.OnEnableCameraDragging, false );

        // Store original position information.
        mPositionInHand = transform.position;
        mRotationInHand = transform.rotation;

        transform.rotation = Quaternion.identity;

        if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_PLAY_CARD)
        {
            MonoSingleton<TutorialManager>.Instance.HideDragFinger();
        }
    }

    private void StateDraggingExit()
    {
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableCameraDragging, true);

        // Hides the essence countdown that StateDraggingUpdate may have shown.
        Countdown.SetActive(false);

        TextCountdown.gameObject.SetActive(false);

        Vector3 cursorPos = Input.mousePosition;
        cursorPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, mPositionInHand.z);

        // Below the border counts as a cancel; this also runs on a drag-to-Show switch, putting
        // the card back before Show stores its position.
        if (cursorPos.y < mHandBorderPosition.y)
        {
            // Bring card back to hand.
            transform.position = mPositionInHand;
            transform.rotation = mRotationInHand;

            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_PLAY_CARD)
            {
                Player.CurrentPlayer.ShowTutorialFinger(false);
            }
        }
        else
        {
            // Drop it to the world.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_PLAY_CARD)
            {
                MonoSingleton<EventManager>.Instance.Dispatch( EGlobalEvent.OnCardTutorial, false );
                UnityUtils.SetLayer(gameObject, LayerMask.NameToLayer("Cards"));
            }

            // Only the Spell and Creature cases do anything; a card of any other type is left
            // where it was released.
            switch ((ECardType)Info.cardType)
            {
                case ECardType.Spell:
                    if (Player.CurrentPlayer != null)
                    {
                        // Despite the name, this becomes true only when the target has a valid
                        // selection outside the fog area, and only then is the spell dropped;
                        // otherwise it goes back to hand.
                        bool CardOutOfBounds = false;

                        if (Player.CurrentTarget.HaveValidSelection())
                        {
                            CardOutOfBounds = !MonoSingleton<Battleground>.Instance.IsInsideFog(Player.CurrentTarget.transform.position);
                        }

                        if (CardOutOfBounds)
                        {
                            if (OnCardDropped != null)
                               OnCardDropped.Invoke(this);
                        }
                        else
                        {
                            // Bring card back to hand.
                            transform.position = mPositionInHand;
                            transform.rotation = mRotationInHand;
                            ShowVisual(true);
                        }

                        // The target is hidden after either outcome, so it never outlives the
                        // drag.
                        if (Player.CurrentTarget.IsVisible)
                        {
                            Player.CurrentTarget.Hide();
                        }
                    }
                    else
                    {
                        if (Player.CurrentTarget.IsVisible)
                        {
                            Player.CurrentTarget.Hide();
                        }
                        if (OnCardDropped != null)
                            OnCardDropped.Invoke(this);
                    }
                    break;
                // Creatures are always dropped once they cross the border.
                case ECardType.Creature:
                    if (OnCardDropped != null)
                        OnCardDropped.Invoke(this);
                    break;

            }
        }
    }

    private void StateDraggingUpdate()
    {
        // Update card's position to follow cursor.
        Vector3 cursorPos = Input.mousePosition;
        cursorPos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, mPositionInHand.z);

        // The stored hand z is used as the depth for ScreenToWorldPoint; local z is then forced to
        // -1 so the card stays in front while it follows the cursor.
        Vector3 cardPosition = mCardCamera.ScreenToWorldPoint(cursorPos);
        transform.position = cardPosition;
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -1.0f);
         
        if ((ECardType)Info.cardType == ECardType.Spell)
        {
            // need to show the target
            Vector3 positionInCard = GetCursorWorldPosition();

            // Show / hide targeting when card reach hand border.
            if (positionInCard.y < mHandBorderPosition.y)
            {
                // Hide Player Target.
                if (Player.CurrentTarget.IsVisible)
                {
                    Player.CurrentTarget.Hide();
                    ShowVisual(true);
                }
            }
            else
            {
                // Show Player Target.
                if (Player.CurrentPlayer != null)
                {
                    // With a player present, the target appears only if the essence tank can pay
                    // the cost; without one, it always appears for Player_01.
                    if (Player.CurrentPlayer.EssenceTank.CanUseEssence(Cost))
                    {
                        if (!Player.CurrentTarget.IsVisible)
                        {
                            ETargetColor targetColor = (ETargetColor)SpellTemplate.targetColor;
                            EAllegance allegance = (EAllegance)SpellTemplate.allegiance;
                            float targetScale = SpellTemplate.targetScale;

                            Player.CurrentTarget.Show(ETargeting.Multiple, Player.CurrentPlayer.PlayerSide, 0, allegance, targetScale, targetColor);
                            ShowVisual(false);

                            // Camera dragging is switched back on while the target is visible.
                            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableCameraDragging, true);
                        }

                        Player.CurrentTarget.SetPosition(Input.mousePosition);
                    }
                }else
                {
                    if (!Player.CurrentTarget.IsVisible)
                    {
                        ETargetColor targetColor = (ETargetColor)SpellTemplate.targetColor;
                        EAllegance allegance = (EAllegance)SpellTemplate.allegiance;
                        float targetScale = SpellTemplate.targetScale;

                        Player.CurrentTarget.Show(ETargeting.Multiple, EPlayer.Player_01, 0, allegance, targetScale, targetColor);
                        ShowVisual(false);

                        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnEnableCameraDragging, true);
                    }

                    Player.CurrentTarget.SetPosition(Input.mousePosition);
                }
            }
        }

        if (Player.CurrentPlayer != null)
        {
            // Example: with 3.7 essence and a cost of 5, the countdown reads "3/5"; once essence
            // reaches the cost, the countdown is hidden.
            if (Player.CurrentPlayer.EssenceTank.Essence < Cost)
            {
                if (!Countdown.activeSelf)
                {
                    Countdown.SetActive(true);
                    TextCountdown.gameObject.SetActive(true);
                }
                TextCountdown.text = Mathf.FloorToInt(Player.CurrentPlayer.EssenceTank.Essence).ToString() + "/" + Cost.ToString();
            }
            else if(Countdown.activeSelf)
            {
                Countdown.SetActive(false);
                TextCountdown.gameObject.SetActive(false);
            }


            // Glow and the disabled look are re-evaluated every frame from whether the cost can be
            // paid; ToggleGlow's elevation guard keeps this from moving the card each frame.
            bool canUse = Player.CurrentPlayer.EssenceTank.CanUseEssence(Cost);

            ToggleGlow(canUse);
            ToggleDisable(!canUse);
        }
    }

    
    private void StateGraveyardEnter()
    {
    }

    private void StateEndGameEnter()
    {
    }

    private void StateHandEnter()
    {
    }

    private void StateHandUpdate()
    {
        if (Player.CurrentPlayer != null)
        {
            // Runs every frame while the card is in hand, so glow and the disabled look track the
            // player's essence.
            bool usable = Player.CurrentPlayer.CheckCost(Cost);

            ToggleGlow(usable);
            ToggleDisable(!usable);
        }
    }

    private void ToggleDisable(bool aEnabled)
    {
        // ToggleDisable, SetReplace and SetNormal each set one of the six animator flags true and
        // the rest false, and do nothing until the animator is initialized.
        if(CardAnimator.isInitialized)
        {
            if (aEnabled)
            {
                CardAnimator.SetBool("Normal", false);
                CardAnimator.SetBool("Replaced", false);
                CardAnimator.SetBool("Disabled", true);
                CardAnimator.SetBool("Empty", false);
                CardAnimator.SetBool("Maxed", false);
                CardAnimator.SetBool("Unknown", false);
            }
            else
            {
                CardAnimator.SetBool("Normal", true);
                CardAnimator.SetBool("Replaced", false);
                CardAnimator.SetBool("Disabled", false);
                CardAnimator.SetBool("Empty", false);
                CardAnimator.SetBool("Maxed", false);
                CardAnimator.SetBool("Unknown", false);
            }
        }
    }

    private void StateIdleEnter()
    {
    }

    private void StateReturnEnter()
    {
        ShowVisual(true);
    }

    private void StateReturnUpdate()
    {
        // Move back card back to hand.
        transform.position = Vector3.Lerp(transform.position, mPositionInHand, Time.deltaTime * 5);

        float distance = Vector3.Distance(transform.position, mPositionInHand);

        // Within 1 unit, the card reparents to hand, which zeroes its local position. ActivateHand
        // then leaves Return, whose exit handler snaps the card to the exact stored position and
        // rotation.
        if(distance <= 1f)
        {
            GotoHand();
            ActivateHand();
        }
    }

    private void StateReturnExit()
    {
        transform.position = mPositionInHand;
        transform.rotation = mRotationInHand;
    }

    private void StateInTransitEnter()
    {
        // IsMoving is set here, and no other state handler in this class clears it.
        IsMoving = true;
    }

    private void StateMulliganEnter()
    {
    }

    private void ToggleReplaceMarker()
    {
        // Each mulligan click flips the marker; the animator shows Replaced while it is on and
        // Normal after it is cleared.
        mReplaceMarkerActivated = !mReplaceMarkerActivated;

        if (mReplaceMarkerActivated)
        {
            SetReplace();
        }
        else
        {
            SetNormal();
        }

        ToggleGlow(false);

        // The tutorial event fires only when a card is marked, not when it is unmarked, and only
        // in tutorial game 2.
        if ( mReplaceMarkerActivated && MonoSingleton<TutorialManager>.Instance.IsInTutorial && MonoSingleton<TutorialManager>.Instance.GameID == 2)
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardRemovedTutorial);
        }
    }

    private void SetReplace()
    {
        if (CardAnimator.isInitialized)
        {
            CardAnimator.SetBool("Normal", false);
            CardAnimator.SetBool("Replaced", true);
            CardAnimator.SetBool("Disabled", false);
            CardAnimator.SetBool("Empty", false);
            CardAnimator.SetBool("Maxed", false);
            CardAnimator.SetBool("Unknown", false);
        }
    }

    private void SetNormal()
    {
        if (CardAnimator.isInitialized)
        {
            CardAnimator.SetBool("Normal", true);
            CardAnimator.SetBool("Replaced", false);
            CardAnimator.SetBool("Disabled", false);
            CardAnimator.SetBool("Empty", false);
            CardAnimator.SetBool("Maxed", false);
            CardAnimator.SetBool("Unknown", false);
        }
    }
}
