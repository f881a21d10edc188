using System.Collections.Generic;
using allalor.common.patterns;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.deck.component;
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using FrimaEngine;
using toa;
using UnityEngine;

/// <summary>
/// A player's draw pile for one battle: one Card object per card of the chosen deck, drawn from
/// the top. The static CreatePoolFrom* methods register, before the battle's pools load, every
/// spell, projectile and effect pool a deck, card, faction or trainer will need.
/// </summary>
public class Deck
{
    private List<Card> mCards = new List<Card>();

    public int Count
    {
        get { return mCards.Count; }
    }

    /// <summary>
    /// The deck component loaded by LoadDeck or LoadTutorial; null before either.
    /// </summary>
    public CDeck DeckData { get; private set; }

    /// <summary>
    /// The template of the deck's trainer; null when the trainer is not among the account's
    /// trainers.
    /// </summary>
    public TTrainer TrainerTemplate { get; private set; }

    /// <summary>
    /// Takes the top card out of the deck; null when the deck is empty.
    /// </summary>
    public Card Draw()
    {
        if (mCards.Count == 0)
        {
            return null;
        }

        Card tCard = mCards[0];
        mCards.RemoveAt(0);
        return tCard;
    }

    /// <summary>
    /// Builds a card object for every card of the account's deck aDeckId, in the deck's order. The
    /// cards start hidden in the deck anchor, so the cards screen must be loaded first. An unknown
    /// id leaves the deck empty and DeckData null.
    /// </summary>
    public void LoadDeck(EntityId aDeckId)
    {
        mCards.Clear();
        DeckData = null;
        TrainerTemplate = null;

        List<CDeck> tAllDecks = MonoSingleton<DataManager>.Instance.GetAllDecks();
        for (int i = 0; i < tAllDecks.Count; i++)
        {
            if (tAllDecks[i] != null && aDeckId.Equals(tAllDecks[i].GetId()))
            {
                DeckData = tAllDecks[i];
                break;
            }
        }

        if (DeckData == null)
        {
            Debug.LogError("[Deck] No deck with the id " + aDeckId);
            return;
        }

        CTrainer tTrainer = MonoSingleton<DataManager>.Instance.GetTrainerByEntityId(DeckData.TrainerId);
        if (tTrainer != null)
        {
            TrainerTemplate = tTrainer.TTrainer;
        }

        List<IEntity> tCardList = MonoSingleton<DataManager>.Instance.GetCardListFromDeck(DeckData);
        for (int i = 0; tCardList != null && i < tCardList.Count; i++)
        {
            CCard tCardData = tCardList[i].GetComponentByType<CCard>();
            Card tCard = tCardData != null ? CreateCard(tCardData.TCard, tCardData.Level) : null;
            if (tCard != null)
            {
                mCards.Add(tCard);
            }
        }
    }

    /// <summary>
    /// Loads the deck, then brings to the top, in that order, the cards the tutorial's draw order
    /// list names for this faction and game; each listed template takes the first card of that
    /// template still unplaced, and templates the deck lacks are skipped. The other cards follow
    /// in deck order. For example, the list [B, A] over the deck [A, B, C] gives [B, A, C].
    /// </summary>
    public void LoadTutorial(EFaction aFaction, int aGameId, EntityId aDeckId)
    {
        LoadDeck(aDeckId);

        List<string> tDrawOrder = MonoSingleton<ParameterManager>.Instance.GetTurorialGameCardList(aFaction, aGameId);
        if (tDrawOrder == null)
        {
            return;
        }

        List<Card> tOrderedCards = new List<Card>();
        for (int i = 0; i < tDrawOrder.Count; i++)
        {
            int tIndex = mCards.FindIndex((Card x) => x.Info.Id == tDrawOrder[i]);
            if (tIndex >= 0)
            {
                tOrderedCards.Add(mCards[tIndex]);
                mCards.RemoveAt(tIndex);
            }
        }

        tOrderedCards.AddRange(mCards);
        mCards = tOrderedCards;
    }

    /// <summary>
    /// Puts a card back under the deck, so it is drawn again only after every other card. A card
    /// already in the deck is not added twice.
    /// </summary>
    public void Return(Card aCard)
    {
        if (aCard != null && !mCards.Contains(aCard))
        {
            mCards.Add(aCard);
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle on Unity's random generator.
    /// </summary>
    public void Shuffle()
    {
        for (int i = mCards.Count - 1; i > 0; i--)
        {
            int tSwapIndex = UnityEngine.Random.Range(0, i + 1);
            Card tCard = mCards[i];
            mCards[i] = mCards[tSwapIndex];
            mCards[tSwapIndex] = tCard;
        }
    }

    /// <summary>
    /// Registers the pools of every card of aDeck (with each card's faction) and of its trainer.
    /// Works for the opponent's deck too, as long as its cards are known to DataManager.
    /// </summary>
    public static void CreatePoolFromDeck(CDeck aDeck)
    {
        if (aDeck == null)
        {
            return;
        }

        List<IEntity> tCardList = MonoSingleton<DataManager>.Instance.GetCardListFromDeck(aDeck);
        for (int i = 0; tCardList != null && i < tCardList.Count; i++)
        {
            CCard tCardData = tCardList[i].GetComponentByType<CCard>();
            TCard tCard = tCardData != null ? tCardData.TCard : null;
            if (tCard != null)
            {
                CreatePoolFromCardType((ECardType)tCard.cardType, tCard.targetTemplateId);
                CreatePoolFromFaction((EFaction)tCard.faction);
            }
        }

        CTrainer tTrainer = MonoSingleton<DataManager>.Instance.GetTrainerByEntityId(aDeck.TrainerId);
        if (tTrainer != null && tTrainer.TTrainer != null)
        {
            CreatePoolFromTrainer(tTrainer.TTrainer.Id);
        }
    }

    /// <summary>
    /// A creature card registers its actor's projectile and effect pools; a spell card registers
    /// its spell's pool. aTemplateId is the card's target template (actor or spell).
    /// </summary>
    public static void CreatePoolFromCardType(ECardType aCardType, string aTemplateId)
    {
        if (string.IsNullOrEmpty(aTemplateId))
        {
            return;
        }

        switch (aCardType)
        {
            case ECardType.Creature:
                CreatePoolFromActor(MonoSingleton<DataManager>.Instance.GetActorTemplate(aTemplateId));
                break;
            case ECardType.Spell:
                SpellTemplate tSpell = MonoSingleton<DataManager>.Instance.GetSpellTemplate(aTemplateId);
                if (tSpell != null)
                {
                    GameController.Spell.CreatePool(tSpell.Name);
                }
                break;
        }
    }

    /// <summary>
    /// The faction's spawn, death and explosion particles (the ones FxManager.SpawnFX,
    /// BaseStrategy and FxManager.ExplosionFX take). Other factions have none.
    /// </summary>
    public static void CreatePoolFromFaction(EFaction aFaction)
    {
        switch (aFaction)
        {
            case EFaction.Selrofen:
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Spawn_Selrofen);
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Death_Selrofen);
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Explosion_Basic);
                break;
            case EFaction.Nature:
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Spawn_Nature);
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Death_Nature);
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Explosion_Poison);
                break;
            case EFaction.Undead:
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Spawn_Undead);
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Death_Undead);
                GameController.MGRFx.CreateFxParticlePool(EFxParticle.Explosion_Undead);
                break;
        }
    }

    /// <summary>
    /// The trainer's faction pools and its actor's projectile and effect pools.
    /// </summary>
    public static void CreatePoolFromTrainer(string aTrainerTemplateId)
    {
        if (string.IsNullOrEmpty(aTrainerTemplateId))
        {
            return;
        }

        TTrainer tTrainer = Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(aTrainerTemplateId);
        if (tTrainer == null)
        {
            return;
        }

        CreatePoolFromFaction((EFaction)tTrainer.faction);
        if (!string.IsNullOrEmpty(tTrainer.actorTemplateId))
        {
            CreatePoolFromActor(MonoSingleton<DataManager>.Instance.GetActorTemplate(tTrainer.actorTemplateId));
        }
    }

    private static void CreatePoolFromActor(ActorTemplate aActor)
    {
        if (aActor == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(aActor.projectileName))
        {
            GameController.MGRProjectile.CreatePool(aActor.projectileName);
        }

        CreatePoolFromEffect(aActor.effect1);
        CreatePoolFromEffect(aActor.effect2);
        CreatePoolFromEffect(aActor.effect3);
    }

    /// <summary>
    /// Only the effects that take from a pool without creating it themselves need this.
    /// </summary>
    private static void CreatePoolFromEffect(string aEffectId)
    {
        if (string.IsNullOrEmpty(aEffectId))
        {
            return;
        }

        Effect tEffect = Singleton<TemplateManager>.Instance.GetTemplate<Effect>(aEffectId);
        if (tEffect == null)
        {
            return;
        }

        if (tEffect.Name == DeathFreeze.NAME)
        {
            DeathFreeze.CreateFxPool();
        }
        else if (tEffect.Name == SelrofenInfantry05DoubleDamageTrigger.NAME)
        {
            SelrofenInfantry05DoubleDamageTrigger.CreateFxPool();
        }
    }

    /// <summary>
    /// A hidden battle card, parked in the deck anchor (Card.Initialize runs GotoDeck).
    /// </summary>
    private static Card CreateCard(TCard aCardTemplate, int aLevel)
    {
        if (aCardTemplate == null)
        {
            return null;
        }

        GameObject tPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.Card));
        GameObject tCardObject = Object.Instantiate(tPrefab);
        Card tCard = tCardObject.GetComponent<Card>();
        if (tCard == null)
        {
            Debug.LogError("[Deck] The card prefab has no Card component");
            Object.Destroy(tCardObject);
            return null;
        }

        tCard.Initialize(aCardTemplate, aLevel, false);
        tCard.SetActive(false);
        return tCard;
    }
}
