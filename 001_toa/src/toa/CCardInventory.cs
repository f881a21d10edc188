/*
 * Builds per-faction lookup tables of the player's cards from the DataManager and answers
 * inventory queries over them. Initialize, or the frame-spread InitializeRoutine, must run first.
 * It loads owned cards into mInventoryCards, keyed by faction and then by an id chosen from the
 * stacking mode, and records which templates are owned. It can also fill mCollectionCards with
 * placeholder entries for every template not owned. The filter methods hand these entries to the
 * shared screen filter, UpdateACard and RemoveCard keep the owned table in step as cards change,
 * and GetExtraInfo and SellExtraCards both measure copies held beyond each rarity's deck limit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using UnityEngine;
using ValsaLin.Games.Toa;

namespace toa
{
    public class CCardInventory
    {
        /// <summary>
        /// Decides how owned cards are keyed, but GetId only tells None apart from the rest, so
        /// Card and Type key entries the same way here.
        /// </summary>
        public enum EStackingMode
        {
            Card,
            Type,
            None,
        }

        /// <summary>
        /// One sale line: the card and how many of its copies above its rarity's deck limit are
        /// sold.
        /// </summary>
        public struct SellCardStruct
        {

            public CCard mCard;
            public int mCount;
        }

        /// <summary>
        /// Surplus copies summed over all owned cards of one rarity; GetExtraInfo keys these by
        /// that rarity's order.
        /// </summary>
        public class ExtraInfo
        {
            public int mCount;
            public int mOrder;
            public CardRarity mRarity;
        }

        /// <summary>
        /// Placeholder entries for templates the player does not own; only created when a load asks
        /// for the collection to be cached.
        /// </summary>
        private Dictionary<EFaction, Dictionary<string, CardData>> mCollectionCards;
        private Dictionary<EFaction, Dictionary<string, CardData>> mInUseCards;
        /// <summary>
        /// Owned cards, keyed by faction and then by the id from GetId; every entry added here
        /// carries its CCard.
        /// </summary>
        private Dictionary<EFaction, Dictionary<string, CardData>> mInventoryCards;

        /// <summary>
        /// Template ids of every owned card with quantity above zero, used to keep owned templates
        /// out of the collection table.
        /// </summary>
        private List<string> mInventoryCardTemplates;

        private EStackingMode mStackingMode;

        public CCardInventory()
        {
        }

        /// <summary>
        /// Counts the factions that hold at least one owned card; only valid after initialization
        /// has created the table.
        /// </summary>
        public int FactionCount { get { return mInventoryCards.Count; } }

        /// <summary>
        /// Puts owned entries before unowned placeholders for one faction and runs them all through
        /// the shared filter. mCollectionCards is only created when a load asked for the collection
        /// to be cached, so this expects such a load to have happened first.
        /// </summary>
        public List<CardData> GetCollectionFilteredCards(EFaction aFaction, bool aFilterStarterCards)
        {
            List<CardData> tNotFiltedCards = new List<CardData>();
            List<CardData> tFilteredCards = new List<CardData>();

            if (mInventoryCards.ContainsKey(aFaction))
                tNotFiltedCards.AddRange(mInventoryCards[aFaction].Values);

            if (mCollectionCards.ContainsKey(aFaction))
                tNotFiltedCards.AddRange(mCollectionCards[aFaction].Values);

            DefaultScreenController.Filter.ApplyFilterOnList(tNotFiltedCards, ref tFilteredCards, aFilterStarterCards);

            return tFilteredCards;
        }

        /// <summary>
        /// Groups surplus copies by rarity order. A card held 5 times whose rarity allows 3 in a
        /// deck adds 2 to that rarity's mCount. A second card of the same rarity held 4 times
        /// brings the count to 3. Cards at or below the limit add nothing, so an empty dictionary
        /// means there is no surplus.
        /// </summary>
        public Dictionary<int, ExtraInfo> GetExtraInfo()
        {
            Dictionary<int, ExtraInfo> tInfo = new Dictionary<int, ExtraInfo>();

            foreach (var tFactionKVP in mInventoryCards)
            {
                foreach (var tCardKVP in tFactionKVP.Value)
                {
                    CardRarity tCardRarity = MonoSingleton<DataManager>.Instance.GetCardRarity(tCardKVP.Value.Template.rarity);

                    if (tCardKVP.Value.Card != null && tCardKVP.Value.Card.Quantity > tCardRarity.maxLimitationInDeck)
                    {
                        if (tInfo.ContainsKey(tCardRarity.order))
                        {
                            tInfo[tCardRarity.order].mCount += tCardKVP.Value.Card.Quantity - tCardRarity.maxLimitationInDeck;
                        }
                        else
                        {
                            ExtraInfo tExtraInfo = new ExtraInfo();
                            tExtraInfo.mOrder = tCardRarity.order;
                            tExtraInfo.mRarity = tCardRarity;
                            tExtraInfo.mCount = tCardKVP.Value.Card.Quantity - tCardRarity.maxLimitationInDeck;

                            tInfo.Add(tCardRarity.order, tExtraInfo);
                        }
                    }
                }
            }

            return tInfo;
        }

        /// <summary>
        /// Filters only the faction's owned entries; a faction with no owned cards yields an empty
        /// list without calling the filter.
        /// </summary>
        public List<CardData> GetInventoryFilteredCards(EFaction aFaction, bool aFilterStarterCards)
        {
            List<CardData> tFilteredCards = new List<CardData>();

            if (mInventoryCards.ContainsKey(aFaction))
                DefaultScreenController.Filter.ApplyFilterOnList(mInventoryCards[aFaction].Values.ToList(), ref tFilteredCards, aFilterStarterCards);

            return tFilteredCards;
        }

        /// <summary>
        /// Owned cards must load before the collection, because the collection skips templates
        /// already recorded in mInventoryCardTemplates.
        /// </summary>
        public void Initialize(EStackingMode aStackingMode, bool aCacheCollection)
        {
            mInventoryCardTemplates = new List<string>();
            mStackingMode = aStackingMode;

            LoadUserCards();

            if (aCacheCollection)
                LoadCollectionCards();
        }

        /// <summary>
        /// Drops the entry only once the card's quantity has reached zero, so a card with copies
        /// left stays listed. It uses the same id rule as loading, so the lookup matches the stored
        /// key.
        /// </summary>
        public void RemoveCard(CCard aCardToRemove)
        {
            if (aCardToRemove.Quantity == 0)
            {
                EFaction tFaction = (EFaction)aCardToRemove.Faction;
                string tId = GetId(aCardToRemove);

                if (mInventoryCards.ContainsKey(tFaction) && mInventoryCards[tFaction].ContainsKey(tId))
                    mInventoryCards[tFaction].Remove(tId);
            }
        }

        /// <summary>
        /// Collects every owned card with copies beyond its rarity's deck limit, hands the batch to
        /// DataManager, and then announces it with OnCardsSold. Nothing is sent or dispatched when
        /// no card exceeds its limit. The local tables are not changed here.
        /// </summary>
        public void SellExtraCards()
        {
            List<SellCardStruct> tSoldCards = new List<SellCardStruct>();

            foreach (var tFactionKVP in mInventoryCards)
            {
                foreach (var tCardKVP in tFactionKVP.Value)
                {
                    CardRarity tCardRarity = MonoSingleton<DataManager>.Instance.GetCardRarity(tCardKVP.Value.Template.rarity);

                    if (tCardKVP.Value.Card != null && tCardKVP.Value.Card.Quantity > tCardRarity.maxLimitationInDeck)
                    {
                        SellCardStruct tSoldCard = new SellCardStruct();
                        tSoldCard.mCard = tCardKVP.Value.Card;
                        tSoldCard.mCount = tCardKVP.Value.Card.Quantity - tCardRarity.maxLimitationInDeck;

                        tSoldCards.Add(tSoldCard);
                    }
                }
            }

            if (tSoldCards.Count > 0)
            {
                MonoSingleton<DataManager>.Instance.SellCards(tSoldCards);
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardsSold, tSoldCards);
            }
        }

        /// <summary>
        /// Refreshes the level of an entry that is already listed, or adds a new entry, creating
        /// the faction table when needed. When cards are keyed by template, a second copy of a
        /// known template only updates the level of the existing entry.
        /// </summary>
        public void UpdateACard(CCard aCardToUpdate)
        {
            EFaction tFaction = (EFaction)aCardToUpdate.Faction;
            string tId = GetId(aCardToUpdate);

            if (mInventoryCards.ContainsKey(tFaction))
            {
                if (mInventoryCards[tFaction].ContainsKey(tId))
                {
                    CardData tInUseCard = mInventoryCards[tFaction][tId];

                    tInUseCard.Level = aCardToUpdate.Level;
                }
                else
                {
                    AddNewCardDataToInventory(aCardToUpdate, tId);
                }
            }
            else
            {
                mInventoryCards.Add(tFaction, new Dictionary<string, CardData>());
                AddNewCardDataToInventory(aCardToUpdate, tId);
            }
        }

        /// <summary>
        /// Callers must have created the faction dictionary first, and Dictionary.Add throws on a
        /// duplicate id.
        /// </summary>
        private void AddNewCardDataToInventory(CCard aCard, string aId)
        {
            CardData tData = new CardData();
            tData.Card = aCard;
            tData.Level = aCard.Level;
            tData.Template = aCard.TCard;
            tData.Unknown = false;

            mInventoryCards[(EFaction)aCard.Faction].Add(aId, tData);
        }

        /// <summary>
        /// With any stacking mode except None the key is the template id, so all copies of one
        /// template share an entry. With None it is the card's database id, so each card gets its
        /// own entry.
        /// </summary>
        private string GetId(CCard aCard)
        {
            string tId = string.Empty;

            if (mStackingMode != EStackingMode.None)
            {
                tId += aCard.TCard.Id;
            }
            else
            {
                tId += aCard.GetId().databaseId.ValueOf();
            }

            return tId;
        }

        /// <summary>
        /// Builds Unknown placeholders at level 1, with no CCard, for templates absent from
        /// mInventoryCardTemplates. If a template id repeats in the list, its first entry is kept.
        /// </summary>
        private void LoadCollectionCards()
        {
            List<TCard> tCards = MonoSingleton<DataManager>.Instance.GetAllCardTemplates();

            mCollectionCards = new Dictionary<EFaction, Dictionary<string, CardData>>();

            for (int i = 0; i < tCards.Count; i++)
            {
                EFaction tFaction = (EFaction)tCards[i].faction;
                string tId = tCards[i].Id;

                if (!mInventoryCardTemplates.Contains(tId))
                {
                    if (!mCollectionCards.ContainsKey(tFaction))
                    {
                        mCollectionCards.Add(tFaction, new Dictionary<string, CardData>());
                    }

                    if (!mCollectionCards[tFaction].ContainsKey(tId))
                    {
                        CardData tCard = new CardData();
                        tCard.Card = null;
                        tCard.Template = tCards[i];
                        tCard.Level = 1;
                        tCard.Unknown = true;
                        mCollectionCards[tFaction].Add(tId, tCard);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the owned table from DataManager's card list and skips cards with zero
        /// quantity. When two cards map to the same id, the first one seen is kept.
        /// </summary>
        private void LoadUserCards()
        {
            List<CCard> tCards = MonoSingleton<DataManager>.Instance.GetAllCards();

            mInventoryCards = new Dictionary<EFaction, Dictionary<string, CardData>>();

            for (int i = 0; i < tCards.Count; i++)
            {
                if (tCards[i].Quantity > 0)
                {
                    EFaction tFaction = (EFaction)tCards[i].Faction;
                    string tId = GetId(tCards[i]);

                    if (!mInventoryCardTemplates.Contains(tCards[i].TCard.Id))
                    {
                        mInventoryCardTemplates.Add(tCards[i].TCard.Id);
                    }

                    // Add faction
                    if (!mInventoryCards.ContainsKey(tFaction))
                    {
                        mInventoryCards.Add(tFaction, new Dictionary<string, CardData>());
                    }

                    // Add card
                    if (!mInventoryCards[tFaction].ContainsKey(tId))
                    {
                        AddNewCardDataToInventory(tCards[i], tId);
                    }
                }

            }
        }

        /// <summary>
        /// Does the same work as Initialize but yields once per card and once per template, which
        /// spreads the load over frames. The fields are replaced at the start, so anything that
        /// reads the inventory before the routine ends sees only the entries loaded so far.
        /// </summary>
        public IEnumerator InitializeRoutine(EStackingMode aStackingMode, bool aCacheCollection)
        {
            mInventoryCardTemplates = new List<string>();
            mStackingMode = aStackingMode;

            // Load user cards 
            List<CCard> tCards = MonoSingleton<DataManager>.Instance.GetAllCards();
            mInventoryCards = new Dictionary<EFaction, Dictionary<string, CardData>>();

            for (int i = 0; i < tCards.Count; i++)
            {
                yield return null;

                if (tCards[i].Quantity > 0)
                {
                    EFaction tFaction = (EFaction)tCards[i].Faction;
                    string tId = GetId(tCards[i]);

                    if (!mInventoryCardTemplates.Contains(tCards[i].TCard.Id))
                    {
                        mInventoryCardTemplates.Add(tCards[i].TCard.Id);
                    }

                    // Add faction
                    if (!mInventoryCards.ContainsKey(tFaction))
                    {
                        mInventoryCards.Add(tFaction, new Dictionary<string, CardData>());
                    }

                    // Add card
                    if (!mInventoryCards[tFaction].ContainsKey(tId))
                    {
                        AddNewCardDataToInventory(tCards[i], tId);
                    }
                }
            }

            // Without caching, mCollectionCards keeps whatever an earlier load left in it.
            if (aCacheCollection)
            {
                // Load collection cards 
                List<TCard> tCollectionCards = MonoSingleton<DataManager>.Instance.GetAllCardTemplates();

                mCollectionCards = new Dictionary<EFaction, Dictionary<string, CardData>>();

                for (int i = 0; i < tCollectionCards.Count; i++)
                {
                    yield return null;

                    EFaction tFaction = (EFaction)tCollectionCards[i].faction;
                    string tId = tCollectionCards[i].Id;

                    if (!mInventoryCardTemplates.Contains(tId))
                    {
                        if (!mCollectionCards.ContainsKey(tFaction))
                        {
                            mCollectionCards.Add(tFaction, new Dictionary<string, CardData>());
                        }

                        if (!mCollectionCards[tFaction].ContainsKey(tId))
                        {
                            CardData tCard = new CardData();
                            tCard.Card = null;
                            tCard.Template = tCollectionCards[i];
                            tCard.Level = 1;
                            tCard.Unknown = true;
                            mCollectionCards[tFaction].Add(tId, tCard);
                        }
                    }
                }
            }

            yield return null;

        }
    }
}
