/*
 * Holds one side's card state during a battle: a deck, the Hand component on the same object, an
 * EssenceTank used as the cost currency, and a graveyard of played cards. Initialize or
 * InitializeTutorial must run first, because it loads the deck, fetches the Hand and EssenceTank
 * and subscribes to the HUD draw button; BeginGame then enables and resets the essence. Every card
 * drawn into hand or mulligan gets OnCardDropped subscribed, and that handler pays the cost, moves
 * the card to the graveyard and spawns creatures or casts spells. The static CurrentPlayer marks
 * the player whose side is current, and the current and opponent sides are derived from it.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.card;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.data.actor;
using FrimaEngine;
using System;
using System.Collections.Generic;
using UnityEngine;
using frima = allalor;

[RequireComponent(typeof(Hand))]
public class Player : UnityBehaviour
{
    public static Player CurrentPlayer { get; set; }
    /// <summary>
    /// Falls back to Player_01 when no current player is set, whereas OpponentSide falls back to
    /// Player_None.
    /// </summary>
    public static EPlayer CurrentSide
    {
        get
        {
            if (CurrentPlayer != null)
            {
                return CurrentPlayer.mPlayerSide;
            }
            return EPlayer.Player_01;
        }
    }
    
    public static EPlayer OpponentSide
    {
        get
        {
            if (CurrentPlayer != null)
            {
                switch (CurrentSide)
                {
                    case EPlayer.Player_01:
                        return EPlayer.Player_02;
                    case EPlayer.Player_02:
                        return EPlayer.Player_01;
                    default:
                        return EPlayer.Player_None;
                }
            }
            return EPlayer.Player_None;
        }
    }

    /// <summary>
    /// Must be assigned before a spell card is dropped, because ExecuteSpell reads the spell
    /// location from it.
    /// </summary>
    public static toa.ManualTarget CurrentTarget { get; set; }
    
    public Deck Deck { get; private set; }

    public string CurrentBattleId { get; set; }

    private EssenceTank mEssenceRef;

    private List<Card> mGraveyard;
    private Hand mHandRef;

    private EPlayer mPlayerSide;

    /// <summary>
    /// Deck and graveyard exist from construction, but the hand and essence references stay null
    /// until Initialize runs.
    /// </summary>
    public Player()
    {
        Deck = new Deck();
        mGraveyard = new List<Card>();
    }

    public EssenceTank EssenceTank
    {
        get { return mEssenceRef; }
    }

    public bool IsHandEmpty
    {
        // Uses mHandRef, which stays null unless Initialize ran with a non-null deck id.
        get { return mHandRef.IsEmpty(); }
    }

    public EPlayer PlayerSide
    {
        get { return mPlayerSide; }
    }

    public void BeginGame()
    {
        // Requires Initialize to have run first, since mEssenceRef is fetched there and left
        // disabled until this call.
        mEssenceRef.enabled = true;
        mEssenceRef.Reset();
    }

    public bool CheckCost(int aCost)
    {
        // Unlike the handlers below, this guards against a missing tank and reports false instead
        // of throwing.
        return mEssenceRef != null && mEssenceRef.CanUseEssence(aCost);
    }

    public void ConfirmHand()
    {
        mHandRef.MoveCardsToHand();
    }

    public void DrawStartingHand()
    {
        if (mHandRef != null)
        {
            // Draws the configured opening count one card at a time; each card is put in the
            // mulligan state and set in transit, and the hand shows them all together at the end.
            // A null draw stops the whole opening with an exception.
            int tHandStart = MonoSingleton<ParameterManager>.Instance.GetHandStart();
            var tStartingHand = new Card[tHandStart];

            for (int i = 0; i < tHandStart; i++)
            {
                tStartingHand[i] = Deck.Draw();

                if (tStartingHand[i] != null)
                {
                    tStartingHand[i].OnCardDropped += OnCardDropped;
                    tStartingHand[i].SetActive(true);
                    tStartingHand[i].GotoMulligan();
                    tStartingHand[i].ActivateTransit();
                }
                else
                {
                    throw new Exception("Not enough cards in deck to fill starting hand");
                }
            }

            mHandRef.ShowStartingHand(tStartingHand);
        }
    }

    public void DrawTutorialHand()
    {
        if (mHandRef != null)
        {
            // Works like the opening draw, except that cards go straight to the hand state with no
            // mulligan or transit step.
            int tHandStart = MonoSingleton<ParameterManager>.Instance.GetHandStart();
            var tStartingHand = new Card[tHandStart];

            for (int i = 0; i < tHandStart; i++)
            {
                tStartingHand[i] = Deck.Draw();

                if (tStartingHand[i] != null)
                {
                    tStartingHand[i].OnCardDropped += OnCardDropped;
                    tStartingHand[i].SetActive(true);
                    tStartingHand[i].GotoHand();
                }
                else
                {
                    throw new Exception("Not enough cards in deck to fill starting hand");
                }
            }

            mHandRef.DrawTutorialHand(tStartingHand);
        }
    }

    public int GetCurrentDeckCount()
    {
        return Deck.Count;
    }

    public EntityId GetCurrentTrainerEntityId()
    {
        return Deck.DeckData.TrainerId;
    }

    public void Initialize(EntityId aDeckId, EPlayer aPlayerSide)
    {
        mPlayerSide = aPlayerSide;

        // Without a deck id the deck stays unloaded and mHandRef stays null; only the two
        // Draw*Hand methods check for that.
        if (aDeckId != null)
        {
            Deck.LoadDeck(aDeckId);
            Deck.CreatePoolFromDeck(Deck.DeckData);
            Deck.Shuffle();

            mHandRef = gameObject.GetComponent<Hand>();
            mHandRef.InitHand();
        }

        // Subscribes to a static HUD event; OnDestroy removes it, and each Initialize call adds
        // one more subscription.
        toa.ScreenBattleHud.OnDrawPressedEvent += OnDrawPressedEvent;

        mEssenceRef = gameObject.GetComponent<EssenceTank>();
        // The tank starts disabled and is switched on by BeginGame.
        mEssenceRef.enabled = false;
    }

    public void InitializeTutorial(EntityId aDeckId, EPlayer aPlayerSide, int aGameID)
    {
        mPlayerSide = aPlayerSide;

        if (aDeckId != null)
        {
            // The tutorial deck is loaded by faction and game id and is not shuffled, so cards
            // come out in the order LoadTutorial leaves them.
            Deck.LoadTutorial(MonoSingleton<toa.TutorialManager>.Instance.Faction, aGameID, aDeckId);
            Deck.CreatePoolFromDeck(Deck.DeckData);            

            mHandRef = gameObject.GetComponent<Hand>();
            mHandRef.InitHand();
        }

        toa.ScreenBattleHud.OnDrawPressedEvent += OnDrawPressedEvent;

        mEssenceRef = gameObject.GetComponent<EssenceTank>();
        mEssenceRef.enabled = false;
    }

    public void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing from the static event keeps the HUD from calling into a destroyed player.
        toa.ScreenBattleHud.OnDrawPressedEvent -= OnDrawPressedEvent;
    }

    public void ReplaceSelectedCards(Action aReplacedCallback)
    {
        var tRemovedCards = new List<Card>();

        foreach (Card tCard in mHandRef.Cards)
        {
            // Only selected cards are swapped; replacements are drawn before ReturnCardsToDeck
            // puts the removed cards back, so the removed cards are not among those drawn.
            if (tCard.Selected)
            {
                tRemovedCards.Add(tCard);
            }
        }

        var tAddedCards = new List<Card>();

        for (int i = 0; i < tRemovedCards.Count; i++)
        {
            Card tCard = Deck.Draw();
            tCard.OnCardDropped += OnCardDropped;
            tCard.SetActive(true);
            tCard.GotoMulligan();
            tAddedCards.Add(tCard);
        }

        mHandRef.ReplaceCards(tRemovedCards, tAddedCards, aReplacedCallback);
        ReturnCardsToDeck(tRemovedCards);
    }

    public void ShowTutorialStartingHand(bool aShow = true)
    {
        if (aShow)
        {
            // Index 1 is the second card, so the hand must hold at least two cards; passing false
            // restores the Cards layer.
            UnityUtils.SetLayer(mHandRef.Cards[1].gameObject, LayerMask.NameToLayer("Tutorial"));
            MonoSingleton<toa.TutorialManager>.Instance.PlayTapFinger(mHandRef.Cards[1].Canva.gameObject, Vector3.one, Vector3.zero, 0f);
        }
        else
        {
            UnityUtils.SetLayer(mHandRef.Cards[1].gameObject, LayerMask.NameToLayer("Cards"));
        }
    }

    public void ShowTutorialFinger(bool aIsTheCardTuto)
    {
        if (aIsTheCardTuto)
        {
            // The drag hint always points at the first card; only that card's layer change depends
            // on the flag.
            UnityUtils.SetLayer(mHandRef.Cards[0].gameObject, LayerMask.NameToLayer("Tutorial"));
        }   

        MonoSingleton<toa.TutorialManager>.Instance.PlayDragCard(mHandRef.Cards[0].GetCanvasObject(), new Vector3(1.75f, 1.75f, 1.75f), new Vector3(0, 15, 0), 0f);
    }

    public bool UpgradeEssence()
    {
        return mEssenceRef.Upgrade(true);
    }

    private void Draw()
    {
        // The deck count is checked before drawing, and the card is subscribed and set to the hand
        // state before the hand receives it.
        if (Deck.Count > 0)
        {
            Card tCard = Deck.Draw();

            if (tCard != null)
            {
                tCard.OnCardDropped += OnCardDropped;
                tCard.SetActive(true);
                tCard.GotoHand();
                mHandRef.MoveCardToHand(tCard);
            }
        }
    }

    private void ExecuteCreature(TCard aCard, int aLevel)
    {
        // Spawns qty copies; a card with qty 3 played at level 2 calls SpawnMinion three times
        // with the same template and level 2.
        for (int i = 0; i < aCard.qty; i++)
        {
            MonoSingleton<toa.Battleground>.Instance.SpawnMinion(mPlayerSide, aCard, MonoSingleton<DataManager>.Instance.GetActorTemplate(aCard.targetTemplateId), aLevel);
        }
    }

    private void ExecuteSpell(string aTemplateId, int aCardLevel)
    {
        com.garrarel.snowstorm.toa.module.card.component.data.SpellTemplate tSpellTemplate = frima.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<com.garrarel.snowstorm.toa.module.card.component.data.SpellTemplate>(aTemplateId);
        Vector3 tSelectionAoE = CurrentTarget.GetAoESelection();

        // The side is passed as its integer value.
        MonoSingleton<toa.CommandFacade>.Instance.PlaySpellAtLocation(tSpellTemplate.Id, tSelectionAoE, aCardLevel, (int)mPlayerSide);
    }

    private void OnCardDropped(Card aCard)
    {
        int tCost = aCard.Info.cost;

        // Essence is checked first; when it falls short, the not-enough-essence event fires and
        // the card goes back to hand still subscribed.
        if (mEssenceRef.CanUseEssence(tCost))
        {
            // Unsubscribed before removal so that a card in the graveyard no longer triggers this
            // handler.
            aCard.OnCardDropped -= OnCardDropped;
            
            if (mHandRef.RemoveCard(aCard))
            {
                ShowCardPlayedFx(aCard.transform.position);
                aCard.GotoGraveyard();
                aCard.ActivateGraveyard();
                aCard.SetActive(false);
                mGraveyard.Add(aCard);
                // Essence is spent only after the hand has accepted the removal.
                mEssenceRef.UseEssence(tCost);
                // The event carries the new hand size and the remaining deck count.
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardDrawn, new object[] { mHandRef.GetNumberCards(), Deck.Count });

                EGameMode tMode = EGameMode.PVE;

                // The analytics mode is PVP only for a PvP game that is not against the AI; PvP
                // against the AI counts as PVE.
                if (toa.GameController.IsPvp && !toa.GameController.IsPlayingVersusIA)
                {
                    tMode = EGameMode.PVP;
                }

                // Card types other than Creature and Spell are still paid for and sent to the
                // graveyard, but nothing is executed for them.
                switch ((ECardType)aCard.Info.cardType)
                {
                    case ECardType.Creature:
                        ExecuteCreature(aCard.Info, aCard.Level);

                        if (!MonoSingleton<toa.TutorialManager>.Instance.IsInTutorial)
                        {
                            MonoSingleton<toa.DeltaDNAManager>.Instance.AddCardPlay(tMode, aCard.Info, aCard.Level, "creature");
                        }

                        MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardPlay.ToString(), 1f, 0f, 0f);
                        break;
                    case ECardType.Spell:
                        ExecuteSpell(aCard.Info.targetTemplateId, aCard.Level);

                        if (!MonoSingleton<toa.TutorialManager>.Instance.IsInTutorial)
                        {
                            MonoSingleton<toa.DeltaDNAManager>.Instance.AddCardPlay(tMode, aCard.Info, aCard.Level, "spell");
                        }

                        MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardPlay.ToString(), 1f, 0f, 0f);
                        break;
                }

                MonoSingleton<DataManager>.Instance.LastCardPlayed = Time.time;

                // Last stand fires when hand and deck are both empty, and only for the current
                // player.
                if (mHandRef.Cards.Count <= 0 && Deck.Count <= 0 && CurrentPlayer == this)
                {
                    MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnLastStandEvent, new object[] { mPlayerSide });
                }
            }
            else
            {
                aCard.ReturnToHand();
            }
        }
        else
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnNotEnoughEssence, new object[0]);
            aCard.ReturnToHand();
        }
    }

    private void ShowCardPlayedFx(Vector3 aPosition)
    {
        toa.FxAnim tFx = toa.GameController.MGRFx.GetFromFxAnimPool(EFxAnim.CardPlayed);
        tFx.transform.position = aPosition;
        tFx.PlayStartAnim();
    }

    /// <summary>
    /// Draws only when the draw cost is affordable and the hand is not full; the event is
    /// dispatched either way, so listeners get the counts even when a draw is refused.
    /// </summary>
    private void OnDrawPressedEvent()
    {
        int tCost = MonoSingleton<ParameterManager>.Instance.GetCardDrawCost();

        if (mEssenceRef.CanUseEssence(tCost) && !mHandRef.IsFull())
        {
            Draw();
            mEssenceRef.UseEssence(tCost);
        }
        MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardDrawn, new object[] { mHandRef.GetNumberCards(), Deck.Count });
    }

    private void ReturnCardsToDeck(List<Card> aCardList)
    {
        for (int i = 0; i < aCardList.Count; i++)
        {
            // Each card is hidden, unsubscribed and set to the deck state before Deck.Return takes
            // it back.
            aCardList[i].SetActive(false);
            aCardList[i].OnCardDropped -= OnCardDropped;
            aCardList[i].GotoDeck();
            aCardList[i].ActivateDeck();
            Deck.Return(aCardList[i]);
        }
    }

    public static void Close()
    {
        if (CurrentPlayer != null)
        {
            // Destroying the object runs OnDestroy, which removes the draw-button subscription.
            Destroy(CurrentPlayer.gameObject);
        }
    }
}
