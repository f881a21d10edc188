/*
 * Sends card operations to the server as RPC requests: loading the card list, selling one card or
 * several, raising a card's level, and marking a card template as seen. Each request method sends
 * only when ConnectionManager reports a connection. Otherwise it queues an action wrapping the
 * same method and argument, which calls that method again when processed, so the connection is
 * checked again. Load and IsLoaded form the module-loading contract: Load clears the flag, and the
 * flag becomes true only once the LoadCardList response has been reconstructed into entities.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.prefab;
using System;
using allalor.common.patterns;
using FrimaEngine;
using toa;

namespace com.garrarel.snowstorm.toa.module.card
{
    /// <summary>
    /// Card-Module
    /// </summary>
    public class CardModule : BaseModule, IModuleLoad
    {
        /// <summary>
        /// False before Load is first called, and false again from each Load until OnLoadCardList
        /// runs.
        /// </summary>
        private bool mIsLoaded;

        #region IModuleLoad implementation
        public bool IsLoaded()
        {
            return this.mIsLoaded;
        }

        public void Load()
        {
            // Reset first so IsLoaded reports false during a reload until the new list arrives.
            // While offline, it stays false until the queued request is answered.
            this.mIsLoaded = false;
            LoadCardList();
        }
        #endregion

        /// <summary>
        /// Request for card-list
        /// </summary>
        public void LoadCardList()
        {
            if(ConnectionManager.Instance.IsConnected)
            {
                this.RPC(RequestInfo.OnlineOnly("LoadCardList"));
            }
            else
            {
                ConnectionManager.Instance.AddActionToReconnectionQueue(new NoParamAction(LoadCardList));
            }
        }

        public void SellCard(EntityId aCardId)
        {
            if(ConnectionManager.Instance.IsConnected)
            {
                this.RPC(RequestInfo.OnlineOnly("SellCard", aCardId));
            }
            else
            {
                ConnectionManager.Instance.AddActionToReconnectionQueue(new EntityIdParamAction(SellCard, aCardId));
            }
        }

        public void UpdateCardLevel(EntityId aCardId)
        {
            if (ConnectionManager.Instance.IsConnected)
            {
                this.RPC(RequestInfo.OnlineOnly("UpdateCardLevel", aCardId));
            }
            else
            {
                ConnectionManager.Instance.AddActionToReconnectionQueue(new EntityIdParamAction(UpdateCardLevel, aCardId));
            }
        }

        /// <summary>
        /// Sent under the request name CardSeen, which is the name OnCardSeen is bound to.
        /// </summary>
        public void UpdateCardListSeenStatus(string aCardTemplateId)
        {
            if(ConnectionManager.Instance.IsConnected)
            {
                this.RPC(RequestInfo.OnlineOnly("CardSeen", aCardTemplateId));
            }
            else
            {
                ConnectionManager.Instance.AddActionToReconnectionQueue(new UpdateCardSeenAction(UpdateCardListSeenStatus, aCardTemplateId));   
            }
        }


        [ResponseAttribute("CardSeen")]
        private void OnCardSeen()
        {
        }

        [ResponseAttribute("LoadCardList")]
        private void OnLoadCardList(List<TransportEntity> aCardList)
        {
            // The whole transported list is rebuilt before the flag is set, so IsLoaded being true
            // means the card entities exist.
            Singleton<PrefabManager>.Instance.Reconstruct(aCardList);
            this.mIsLoaded = true;
        }

        [ResponseAttribute("SellCard")]
        private void OnSellCard()
        {
        }

        [ResponseAttribute("SellExtraCards")]
        private void OnSellExtraCards()
        {
        }

        [ResponseAttribute("UpdateCardLevel")]
        private void OnUpdateCardLevel()
        {
        }

        /// <summary>
        /// aCardToSellDictionary maps card ids to int values and is sent as-is. When offline, the
        /// queued action keeps a reference to the dictionary, not a copy.
        /// </summary>
        public void SellExtraCards(Dictionary<EntityId, int> aCardToSellDictionary)
        {
            if(ConnectionManager.Instance.IsConnected)
            {
                this.RPC(RequestInfo.OnlineOnly("SellExtraCards", aCardToSellDictionary));
            }
            else
            {
                ConnectionManager.Instance.AddActionToReconnectionQueue(new SellCardsAction(SellExtraCards, aCardToSellDictionary));   
            }
        }
    }
}

namespace toa
{
    #region Actions
    /// <summary>
    /// Deferred call for SellExtraCards: stores the delegate and the dictionary, and invokes one
    /// with the other when processed.
    /// </summary>
    class SellCardsAction : BaseToaAction
    {
        System.Action<Dictionary<EntityId, int>> mAction;
        Dictionary<EntityId, int> mCardToSellDictionary;
        
        public SellCardsAction(System.Action<Dictionary<EntityId, int>> aAction, Dictionary<EntityId, int> aCardToSellDictionary)
        {
            this.mAction = aAction;
            this.mCardToSellDictionary = aCardToSellDictionary;
        }
        
        public override void ProcessAction()
        {
            this.mAction(mCardToSellDictionary);
        }
    }
    
    /// <summary>
    /// Deferred call for UpdateCardListSeenStatus, holding the template id to pass back when
    /// processed.
    /// </summary>
    class UpdateCardSeenAction : BaseToaAction
    {
        System.Action<string> mAction;
        string mCardTemplateId;
        
        public UpdateCardSeenAction(System.Action<string> aAction, string aCardTemplateId)
        {
            this.mAction = aAction;
            this.mCardTemplateId = aCardTemplateId;
        }
        
        public override void ProcessAction()
        {
            this.mAction(mCardTemplateId);
        }
    }
    #endregion
}
