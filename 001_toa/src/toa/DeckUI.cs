/*
 * Drives one deck slot button in a deck list. It wraps a CDeck component and keeps a local list of
 * that deck's CCard components, plus a count per rarity and card template that deck validation
 * uses. It also switches the slot's Animator between empty, incomplete, locked, normal and create
 * states. A slot is set up through one of the two Load overloads: one instantiates a fresh deck
 * entity, the other wraps an existing deck, sets its trainer, optionally loads its cards and draws
 * it. AddCard and RemoveCard keep the deck data, the card's own deck list, the local list and the
 * counts in step, and Save creates or updates the deck through the deck module. Clicks raise
 * OnDeckSelected or dispatch a global deck-selected event, and deletion passes a confirmation
 * popup before OnDeckDeleted fires and both objects are destroyed.
 */
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.template;
using allalor.common.patterns;
using FrimaEngine;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class DeckUI : UnityBehaviour
    {
        public delegate void DeckUIDelegate( DeckUI aDeck );
        public event DeckUIDelegate OnDeckDeleted;
        public event DeckUIDelegate OnDeckSelected;

        #region Properties
        public bool IsCreateADeck { get; private set; }
        public List<com.garrarel.snowstorm.toa.module.card.component.CCard> CardList
        {
            get { return mCardList; }
        }
        public com.garrarel.entitysystem.entity.EntityId DeckId
        {
            get { return mDeckComponent.GetId(); }
        }
        public com.garrarel.snowstorm.toa.module.deck.component.CDeck DeckComponent
        {
            get { return mDeckComponent; }
        }
        public string DeckName
        {
            get
            {
                // Only an exactly empty name asks for a default; a null name is returned as it is,
                // and the name stays empty if no trainer is set yet.
                if( mDeckName == string.Empty )
                {
                    UseDefaultDeckName();
                }
                return mDeckName;
            }
            set
            {
                mDeckName = value;
            }
        }
        public int DeckSlotNumber
        {
            get;
            set;
        }
        public EFaction Faction
        {
            get { return mFaction; }
        }
        public int NumberOfCardsInDeck
        {
            get { return mCardList.Count; }
        }
        public com.garrarel.entitysystem.entity.EntityId TrainerId
        {
            get { return mTrainer.GetId(); }
        }
        /// <summary>
        /// Becomes true once the Animator is initialized; SetNormal and SetCreateDeck skip their
        /// triggers until then.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return m_ButtonAnimator.isInitialized;
            }
        }
        #endregion
        #region Fields
        [SerializeField]
        private Animator m_ButtonAnimator;
        [SerializeField]
        private GameObject m_ButtonDeleteDeck;
        [SerializeField]
        private ImageIgloo m_DeckBackground;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_DeckName;
        [SerializeField]
        private Image m_DeckTrainerImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI m_TextDeckUnlockLevel;
        #endregion


        /// <summary>
        /// Orders cards so that cards with the one fixed template Id come first, then by ascending
        /// Cost, then by localized name. For example, costs 2 and 3 put the cost 2 card first. At
        /// equal cost a null localized name sorts before any other name, and two null names compare
        /// equal.
        /// </summary>
        private static Comparison<com.garrarel.snowstorm.toa.module.card.component.CCard> sCardComparison = new Comparison<com.garrarel.snowstorm.toa.module.card.component.CCard>( ( aCardA, aCardB ) =>
          {
              if( aCardA.TCard.Id.CompareTo( "570e62ce002e1f0e000005b7" ) == 0 )
              {
                  return aCardB.TCard.Id.CompareTo( "570e62ce002e1f0e000005b7" ) == 0 ? 0 : -1;
              }
              else if( aCardB.TCard.Id.CompareTo( "570e62ce002e1f0e000005b7" ) == 0 )
              {
                  return 1;
              }
              else if( aCardA.Cost > aCardB.Cost )
              {
                  return 1;
              }
              else if( aCardB.Cost > aCardA.Cost )
              {
                  return -1;
              }
              else
              {
                  string tNameA = ScriptLocalization.Get( aCardA.TCard.nameLocId );
                  string tNameB = ScriptLocalization.Get( aCardB.TCard.nameLocId );
                  if( tNameA == null && tNameB == null )
                  {
                      return 0;
                  }
                  else if( tNameA == null )
                  {
                      return -1;
                  }
                  else if( tNameB == null )
                  {
                      return 1;
                  }
                  return tNameA.CompareTo( tNameB );
              }
          } );
        
        /// <summary>
        /// Names of the Animator bool and triggers used to show the slot's press and status states.
        /// </summary>
        private const string BUTTON_PRESSED = "Pressed";
        //Deck status
        private const string DECK_EMPTY = "Empty";
        private const string DECK_INCOMPLETE = "Incomplete";
        private const string DECK_LOCKED = "Locked";
        private const string DECK_NORMAL = "Normal";
        private const string DECK_CREATE = "Create";

        //Widget
        private Dictionary<string, Dictionary<string, int>> mCardRarityCount;
        /// <summary>
        /// Set by either Load overload; DeckId, IsEmpty, Save and the card methods all read it, so
        /// Load must run first.
        /// </summary>
        private com.garrarel.snowstorm.toa.module.deck.component.CDeck mDeckComponent;
        private string mDeckName;
        private EFaction mFaction;
        private bool mIsInInventory;
        private bool mIsNew;
        private bool mIsLocked;
        private bool mIsEmpty;
        private List<com.garrarel.snowstorm.toa.module.card.component.CCard> mCardList = new List<com.garrarel.snowstorm.toa.module.card.component.CCard>();
        /// <summary>
        /// Set only by SetTrainer, which the existing-deck Load calls; a slot built with the other
        /// Load needs SetTrainer before DrawDeck or Save, which read it.
        /// </summary>
        private com.garrarel.snowstorm.toa.module.trainer.component.CTrainer mTrainer;

        #region Methods


        /// <summary>
        /// Records the card in four places: the deck data's id list, the card's list of decks, the
        /// local list and the rarity counts. RemoveCard undoes the first three and decrements the
        /// count.
        /// </summary>
        public void AddCard( com.garrarel.snowstorm.toa.module.card.component.CCard aCard )
        {
            mDeckComponent.dDeck.cardList.Add( aCard.GetId() );

            aCard.DeckList.Add( mDeckComponent.GetId() );

            mCardList.Add( aCard );
            AddCardToRarityCardCount( aCard );
        }

        public void DeleteDeck()
        {
            // The slot is set empty and the event is raised before anything is destroyed, so
            // handlers still see a live DeckUI and deck component.
            SetEmpty();

            if( OnDeckDeleted != null )
            {
                OnDeckDeleted( this );
            }

            mDeckComponent.gameObject.Destroy();
            DestroyImmediate( gameObject );
        }

        public void DrawDeck()
        {
            m_DeckName.text = mDeckName;

            // For example, a trainer DeckImg of "Hero" loads "UI/Textures/Hero" at resolution
            // index 0 and "UI/Textures/Hero_SD" at index 1 or higher.
            string deckImgPath = "UI/Textures/" + mTrainer.DeckImg;

            if( 1 <= ResolutionManager.BestResolutionIndex )
            {
                deckImgPath += "_SD";
            }

            m_DeckTrainerImage.sprite = Resources.Load<Sprite>( deckImgPath );

            // Only Nature and Undead change the background; any other faction, including the
            // Neutral set for a new deck, keeps the current sprite.
            switch( Faction )
            {
                case EFaction.Nature:
                    m_DeckBackground.ChangeSprite( "UI_IMG_DeckBackground_Nature" );
                    break;
                case EFaction.Undead:
                    m_DeckBackground.ChangeSprite( "UI_IMG_DeckBackground_Undead" );
                    break;
            }

            CheckValidityAndUpdateStatus();
        }

        public void CheckValidityAndUpdateStatus()
        {
            if( IsValid() )
            {
                SetNormal();
            }
            else
            {
                SetIncomplete();
            }
        }

        public bool IsEmpty()
        {
            // Reads the deck data's own card list rather than the local mCardList.
            return mDeckComponent.CardList.Count == 0;
        }

        public bool IsNew()
        {
            return mIsNew;
        }

        public bool IsValid()
        {
            // A missing or destroyed deck component makes the deck invalid.
            if( mDeckComponent )
            {

                // Looks up the CardRarity template for each rarity key. Any single template
                // counted more times than that rarity's maxLimitationInDeck fails validation, so
                // with a limit of 2 a third copy makes the deck invalid.
                foreach( var i in mCardRarityCount )
                {
                    com.garrarel.snowstorm.toa.module.card.component.data.CardRarity cardRarity = Singleton<TemplateManager>.Instance.GetTemplate<com.garrarel.snowstorm.toa.module.card.component.data.CardRarity>( i.Key );

                    foreach( var j in i.Value )
                    {
                        if( j.Value > cardRarity.maxLimitationInDeck )
                        {
                            return false;
                        }
                    }
                }

                // The deck must then hold exactly the configured number of cards, neither fewer
                // nor more.
                return mDeckComponent.CardList.Count == MonoSingleton<ParameterManager>.Instance.GetNumberOfCardsInDeck();
            }

            return false;
        }

        /// <summary>
        /// Prepares a brand-new deck: mIsNew makes the next Save create the deck rather than update
        /// it. Trainer, name and cards stay unset here.
        /// </summary>
        public void Load( bool aIsInInventory )
        {
            mCardRarityCount = new Dictionary<string, Dictionary<string, int>>();

            var lDeck = Singleton<PrefabManager>.Instance.Instantiate( "DeckPrefab" );
            // The new deck entity is owned by the logged-in account.
            lDeck.OwnerId = Singleton<ModuleManager>.Instance.GetModule<com.garrarel.snowstorm.toa.module.authentication.AuthenticationModule>().LoggedAccount.Id;
            mDeckComponent = lDeck.gameObject().GetComponent<com.garrarel.snowstorm.toa.module.deck.component.CDeck>();
            mDeckName = string.Empty;
            mIsInInventory = aIsInInventory;
            mIsNew = true;
            mFaction = EFaction.Neutral;
            mCardList.Clear();
        }

        public void Load( com.garrarel.snowstorm.toa.module.deck.component.CDeck aDeckComponent, bool aIsInInventory )
        {
            mCardRarityCount = new Dictionary<string, Dictionary<string, int>>();

            mDeckComponent = aDeckComponent;
            mDeckName = mDeckComponent.Name;
            mIsInInventory = aIsInInventory;
            mIsNew = false;
            SetTrainer( aDeckComponent.TrainerId );

            // Cards and rarity counts are loaded only in inventory mode, so outside it IsValid
            // checks only the card count of the deck data.
            if( aIsInInventory )
            {
                LoadCards();
            }

            // A deck without a stored name gets a default one, written back at once only in
            // inventory mode.
            if( string.IsNullOrEmpty( mDeckName ) )
            {
                UseDefaultDeckName();
                if( aIsInInventory )
                {
                    Save();
                }
            }

            DrawDeck();
        }

        protected void OnDestroy()
        {
            base.OnDestroy();

            // Drops the reference to the trainer sprite loaded by DrawDeck.
            m_DeckTrainerImage.sprite = null;
        }

        //All Events
        public void OnDeleteDeck()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

            // Deletion is only offered in inventory mode, and it runs only after the red
            // confirmation popup answers through OnExitPopupCallback.
            if( mIsInInventory )
            {

                string popupTitle = ScriptLocalization.Get( "UI/POPUP/POPUP_DeckDeletion_Title" );
                string popupText = ScriptLocalization.Get( "UI/POPUP/POPUP_DeckDeletion_Desc" );
                string btnLabel = ScriptLocalization.Get( "UI/BUTTON/BTN_Delete" );
                MonoSingleton<SceneManager>.Instance.ShowPopupText( EPopupStyle.Red_Confirm, popupTitle, popupText, OnExitPopupCallback, btnLabel, string.Empty );
            }
        }

        public void OnMouseDown()
        {
            // Locked and empty slots show no pressed state; OnMouseUp and OnMouseExit return an
            // active slot to Normal.
            if( !mIsLocked && !mIsEmpty )
            {
                m_ButtonAnimator.SetBool( BUTTON_PRESSED, true );
            }
        }

        public void OnMouseUp()
        {
            if( !mIsLocked && !mIsEmpty )
            {
                SetNormal();
            }
        }

        public void OnMouseExit()
        {
            if( !mIsLocked && !mIsEmpty )
            {
                SetNormal();
            }
        }

        public void OnMouseUpAsButton()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

            // A "create a deck" slot is selected directly, without validation or inventory checks.
            if( IsCreateADeck )
            {
                SetNormal();
                if( OnDeckSelected != null )
                {
                    OnDeckSelected( this );
                }
            }
            else
            {
                if( mIsInInventory )
                {
                    // In inventory mode a click that lands on the delete button is not treated as
                    // selecting the deck, so pressing delete does not also open it. The hit test
                    // uses the camera on the GameObject named "Camera".
                    RectTransform rectTransform = ( RectTransform )m_ButtonDeleteDeck.transform;
                    Camera mainCamera = GameObject.Find( "Camera" ).GetComponent<Camera>();
                    if( !RectTransformUtility.RectangleContainsScreenPoint( rectTransform, Input.mousePosition, mainCamera ) )
                    {
                        if( OnDeckSelected != null )
                        {
                            OnDeckSelected( this );
                        }
                    }
                }
                else
                {
                    // Outside the inventory, only a valid deck can be picked, and not while the
                    // game is loading; the pick is announced through the global OnDeckSelected
                    // event with the deck id.
                    if( IsValid() && GameController.CurrentState != GameController.EGameState.Loading )
                    {
                        MonoSingleton<EventManager>.Instance.Dispatch( EGlobalEvent.OnDeckSelected, mDeckComponent.GetId() );

                        if( GameController.IsPvp )
                        {
                            MonoSingleton<SceneManager>.Instance.HideScreen( EScreen.POPUP_DeckSelection );
                        }

                        // During the tutorial's choose-deck step the pick also reports the
                        // analytics step, closes the selection popup and advances the tutorial.
                        if( MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_PVE_CHOOSE_DECK )
                        {
                            MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep( EAnalyticTutorialStep.stage2ChooseDeck, "None" );
                            MonoSingleton<SceneManager>.Instance.HideScreen( EScreen.POPUP_DeckSelection );
                            MonoSingleton<TutorialManager>.Instance.NextStep();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects a card earlier added through AddCard or LoadCards; otherwise the count lookup
        /// has no entry for it. The count is decremented but its entry kept, and a zero count never
        /// fails IsValid.
        /// </summary>
        public void RemoveCard( com.garrarel.snowstorm.toa.module.card.component.CCard aCard )
        {
            aCard.DeckList.Remove( mDeckComponent.GetId() );

            mDeckComponent.dDeck.cardList.Remove( aCard.GetId() );

            mCardList.Remove( aCard );

            //rarity count
            mCardRarityCount[aCard.Rarity][aCard.TCard.Id]--;
        }

        public void Save()
        {
            // Name and trainer are copied into the deck data before the entity is sent, so both
            // the create and the update calls carry them.
            mDeckComponent.dDeck.name = mDeckName;
            mDeckComponent.dDeck.trainerId = mTrainer.GetId();
            com.garrarel.snowstorm.toa.module.deck.DeckModule deckModule = Singleton<ModuleManager>.Instance.GetModule<com.garrarel.snowstorm.toa.module.deck.DeckModule>();
            var lDeckEntity = Singleton<EntityCache>.Instance.Get( mDeckComponent.GetId() );
            if( mIsNew )
            {
                var lDc = lDeckEntity.gameObject().GetComponent<com.garrarel.snowstorm.toa.module.deck.component.CDeck>();
                // Server time in whole seconds is scaled to milliseconds; the cast comes first, so
                // 1000.7 seconds becomes 1000000.
                lDc.CreationDate = ( long )GachaTimeUtils.ServerTime * 1000L;
                deckModule.CreateDeck( lDeckEntity );
                // Later Saves on this slot go through UpdateDeck.
                mIsNew = false;
            }
            else
            {
                deckModule.UpdateDeck( lDeckEntity );
            }
        }

        /// <summary>
        /// Unlike SetNormal, the status setters SetEmpty, SetIncomplete and SetLocked fire their
        /// trigger without checking that the Animator is initialized.
        /// </summary>
        public void SetEmpty()
        {
            mIsLocked = false;
            mIsEmpty = true;
            m_ButtonAnimator.SetTrigger( DECK_EMPTY );
        }

        public void SetIncomplete()
        {
            mIsEmpty = false;
            mIsLocked = false;
            m_ButtonAnimator.SetTrigger( DECK_INCOMPLETE );
        }

        /// <summary>
        /// Shows the required level on the slot along with the locked state.
        /// </summary>
        public void SetLocked( int aLevelRequirement )
        {
            mIsEmpty = false;
            mIsLocked = true;
            m_TextDeckUnlockLevel.text = aLevelRequirement.ToString();
            m_ButtonAnimator.SetTrigger( DECK_LOCKED );
        }

        public void SetNormal()
        {
            mIsEmpty = false;
            mIsLocked = false;
            if( m_ButtonAnimator.isInitialized )
            {
                m_ButtonAnimator.SetTrigger( DECK_NORMAL );
            }
        }

        public void SetCreateDeck()
        {
            if( m_ButtonAnimator.isInitialized )
            {
                m_ButtonAnimator.SetTrigger( DECK_CREATE );
            }

            mIsEmpty = false;
            // Nothing in this class sets IsCreateADeck back to false, so the slot stays a create
            // slot for click handling.
            IsCreateADeck = true;
            mIsLocked = false;
        }

        public void SetTrainer( com.garrarel.entitysystem.entity.EntityId aTrainerId )
        {
            mTrainer = MonoSingleton<DataManager>.Instance.GetTrainerByEntityId( aTrainerId );
            // The trainer's faction value is cast straight to EFaction; DrawDeck uses it to pick
            // the background.
            mFaction = ( EFaction )mTrainer.Faction;
        }

        public void ShowDeleteButton( bool aIsShow )
        {
            // Hiding always applies, but showing is ignored while a tutorial runs. The button and
            // its parent are toggled together.
            if( !aIsShow || aIsShow && !MonoSingleton<TutorialManager>.Instance.IsInTutorial )
            {
                m_ButtonDeleteDeck.SetActive( aIsShow );
                m_ButtonDeleteDeck.transform.parent.gameObject.SetActive( aIsShow );
            }
        }

        public void Sort()
        {
            // Reorders only the local list; the id order in the deck data is left unchanged.
            mCardList.Sort( sCardComparison );
        }

        /// <summary>
        /// The counts are nested by rarity, then by card template Id; the first copy of a template
        /// starts at 1.
        /// </summary>
        private void AddCardToRarityCardCount( com.garrarel.snowstorm.toa.module.card.component.CCard aCard )
        {
            if( !mCardRarityCount.ContainsKey( aCard.Rarity ) )
            {
                mCardRarityCount.Add( aCard.Rarity, new Dictionary<string, int>() );
            }

            if( !mCardRarityCount[aCard.Rarity].ContainsKey( aCard.TCard.Id ) )
            {
                mCardRarityCount[aCard.Rarity].Add( aCard.TCard.Id, 1 );
            }
            else
            {
                mCardRarityCount[aCard.Rarity][aCard.TCard.Id]++;
            }
        }

        private void LoadCards()
        {
            // The list is cleared but the counts are only added to, so this relies on Load having
            // just created a fresh count dictionary.
            mCardList.Clear();


            var cardList = MonoSingleton<DataManager>.Instance.GetCardListFromDeck( mDeckComponent );

            for( int i = 0; i < cardList.Count; ++i )
            {
                mCardList.Add( cardList[i].gameObject().GetComponent<com.garrarel.snowstorm.toa.module.card.component.CCard>() );
                AddCardToRarityCardCount( mCardList[i] );
            }
        }

        private void OnExitPopupCallback( EDialogResult aResult )
        {
            // The click sound plays for every popup result, including a cancel.
            MonoSingleton<AudioManager>.Instance.PlaySound( ESfx.SFX_ButtonPressed.ToString() );

            // Red_Confirm answers Yes on confirm; any other result leaves the deck in place.
            switch( aResult )
            {
                case EDialogResult.Yes:
                    DeleteDeck();
                break;
            }
        }
        #endregion

        #region Helper Function
        /// <summary>
        /// Builds a name from the trainer's localized name plus the lowest free number. For
        /// example, with decks named "Hero 1" and "Hero 2" it picks "Hero 3", and with only "Hero
        /// 2" it picks "Hero 1". Without a trainer the name is left unchanged.
        /// </summary>
        private void UseDefaultDeckName()
        {
            var lDecks = MonoSingleton<DataManager>.Instance.GetAllDecks();
            if( mTrainer != null )
            {
                string lDeckName = ScriptLocalization.Get( mTrainer.NameLocId );

                Dictionary<string, bool> lNameList = new Dictionary<string, bool>();
                for( int i = 0; i < lDecks.Count; ++i )
                {
                    // Only names containing the trainer name are collected, and duplicates are
                    // kept once, since Dictionary.Add would throw on a repeated key.
                    if( lDecks[i].dDeck.name.Contains( lDeckName ) && !lNameList.ContainsKey( lDecks[i].dDeck.name ) )
                    {
                        lNameList.Add( lDecks[i].dDeck.name, true );
                    }
                }
                if( lNameList.Count > 0 )
                {
                    int lIndex = 0;
                    string lTempName = string.Empty;
                    do
                    {
                        ++lIndex;
                        lTempName = lDeckName + " " + lIndex.ToString();
                    } while( lNameList.ContainsKey( lTempName ) );
                    mDeckName = lTempName;
                }
                else
                {
                    // With no matching names the numbering starts at 1, the same result the loop
                    // would give.
                    mDeckName = lDeckName + " 1";
                }
            }
        }
        #endregion
    }
}
