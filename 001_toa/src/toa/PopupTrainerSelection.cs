/*
 * A trainer picker popup. It builds one button per available trainer, shows the details of the
 * selected one, and either confirms an owned trainer or buys a locked one with hard currency.
 * Start reads the config passed to InitInfos and merges owned trainers with unowned templates. It
 * then spawns buttons in coroutines that assign the trainer once each button's animator is ready.
 * WaitDisplayTrainer polls until the preselected button has a template, then fills the detail
 * panel. Clicks on trainer buttons arrive as OnTrainerSelected events. A confirmed or purchased
 * trainer is announced through the OnTrainerValidated event, together with the new-deck flag.
 */
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using FrimaEngine;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupTrainerSelection : ToaUIScreen
    {
        /// <summary>
        /// Passed to InitInfos as a boxed object. mFaction filters the list when mIsNewDeck is
        /// false. A non-empty mSelectedTrainerTemplateId chooses which button starts selected.
        /// </summary>
        public struct SPopupTrainerConfig
        {
            public EFaction mFaction;
            public bool mIsNewDeck;
            public string mSelectedTrainerTemplateId;
        }

        /// <summary>
        /// mTrainerObj holds either an owned CTrainer or a bare TTrainer template.
        /// GetTrainerFromObject resolves both kinds to a template.
        /// </summary>
        private struct STrainerInfo
        {
            public object mTrainerObj;
            public bool mIsActive;
            public STrainerInfo(object aTrainerObj, bool aIsActive)
            {
                mTrainerObj = aTrainerObj;
                mIsActive = aIsActive;
            }
        }
        [SerializeField] private GameObject m_BuyButtonPanel;
        [SerializeField] private ImageIgloo m_ImageBannerFaction;
        [SerializeField] private ImageIgloo m_ImageFaction;
        [SerializeField] private Image m_ImageTrainer;
        [SerializeField] private Image m_ImageTrainerSkill;
        [SerializeField] private GameObject m_SelectButtonPanel;
        [SerializeField] private TextMeshProUGUI m_TextBuyButton;
        [SerializeField] private TextMeshProUGUI m_TextFaction;
        [SerializeField] private TextMeshProUGUI m_TextTrainerDamage;
        [SerializeField] private TextMeshProUGUI m_TextTrainerHealth;
        [SerializeField] private TextMeshProUGUI m_TextTrainerLore;
        [SerializeField] private TextMeshProUGUI m_TextTrainerName;
        [SerializeField] private TextMeshProUGUI m_TextTrainerSkillDescription;
        /// <summary>
        /// Parent slots for spawned buttons, filled from index 0. There must be at least as many
        /// slots as buttons placed.
        /// </summary>
        [SerializeField] private GameObject[] m_TrainerButtons;

        private int mPlayerLevel;
        private SPopupTrainerConfig mPopupConfig;
        /// <summary>
        /// Null until a qualifying button is created. WaitDisplayTrainer and the handlers below
        /// dereference it after that.
        /// </summary>
        private TrainerButton mTrainerSelected;

        public override void InitInfos(object aInfos)
        {
            // Unboxing throws if aInfos is not an SPopupTrainerConfig. Start reads this value, so
            // this must run first.
            mPopupConfig = (SPopupTrainerConfig)aInfos;
        }

        public void OnClosePressed()
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            SceneManager.Instance.HideScreen(EScreen.POPUP_TrainerSelection);
        }

        public void OnSelectButtonPressed()
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());

            // The listener is dropped first, so no other click can change mTrainerSelected while
            // the choice is resolved. Only the not-enough-currency branch adds it back. On the
            // purchase path it stays removed.
            EventManager.Instance.RemoveListener<TrainerButton>(EGlobalEvent.OnTrainerSelected, OnTrainerSelected);

            // An owned trainer is validated at once. Otherwise the player's hard currency,
            // compared with the template price, decides between refusing and buying.
            if (mTrainerSelected.Trainer != null)
            {
                SceneManager.Instance.HideScreen(EScreen.POPUP_TrainerSelection);
                EventManager.Instance.Dispatch(EGlobalEvent.OnTrainerValidated, mTrainerSelected.Trainer, mPopupConfig.mIsNewDeck);
            }
            else if (DataManager.Instance.GetCurrencyAmount(ECurrency.HARD) < mTrainerSelected.TrainerTemplate.hardCurrencyPrice)
            {
                SceneManager.Instance.ShowScreen(EScreen.POPUP_NotEnoughHC, true);
                EventManager.Instance.AddListener<TrainerButton>(EGlobalEvent.OnTrainerSelected, OnTrainerSelected);
            }
            else
            {
                // Records the purchase transaction, then unlocks the trainer through DataManager.
                // OnTrainerUnlocked finishes the flow when the unlocked trainer is handed back.
                DeltaDNAManager.Instance.SendTrainerBoughtTransaction((EFaction)mTrainerSelected.TrainerTemplate.faction, mTrainerSelected.TrainerTemplate.hardCurrencyPrice);
                DataManager.Instance.UnlockTrainer(mTrainerSelected.TrainerTemplate.Id, OnTrainerUnlocked);
            }
        }

        public void OnTrainerUnlocked(CTrainer aTrainerUnlocked)
        {
            // Storing the unlocked trainer on the button makes the dispatched event carry the new
            // CTrainer.
            mTrainerSelected.Trainer = aTrainerUnlocked;

            SceneManager.Instance.HideScreen(EScreen.POPUP_TrainerSelection);
            EventManager.Instance.Dispatch(EGlobalEvent.OnTrainerValidated, mTrainerSelected.Trainer, mPopupConfig.mIsNewDeck);
            AudioManager.Instance.PlaySound(ESfx.SFX_PurchaseTrainer.ToString());
        }

        protected void OnDestroy()
        {
            base.OnDestroy();

            // Removing the listener again covers a popup destroyed while the listener is still
            // registered.
            EventManager.Instance.RemoveListener<TrainerButton>(EGlobalEvent.OnTrainerSelected, OnTrainerSelected);

            m_ImageTrainer.sprite = null;
        }

        protected override void Start()
        {
            base.Start();

            EventManager.Instance.AddListener<TrainerButton>(EGlobalEvent.OnTrainerSelected, OnTrainerSelected);

            mPlayerLevel = DataManager.Instance.GetPlayerLevel().dLevel.level;
            // Cleared so that the first qualifying button created below becomes the default
            // selection.
            mTrainerSelected = null;

            GameObject lTrainerButtonPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.TrainerButton));
            List<STrainerInfo> lTrainerList = GetValidTrainerList();

            // A new deck lists every trainer in sorted order. An existing deck keeps only trainers
            // of its faction.
            if (mPopupConfig.mIsNewDeck)
            {
                for (int i = 0; i < lTrainerList.Count; i++)
                    CreateButtonFromObject(i, lTrainerButtonPrefab, lTrainerList[i]);
            }
            else
            {
                // k counts only accepted trainers, so filtered buttons fill slots 0, 1, 2 and so
                // on with no gaps. For example, with sorted factions Nature, Undead, Nature and a
                // Nature deck, entries 0 and 2 land in slots 0 and 1.
                for (int i = 0, k = 0; i < lTrainerList.Count; i++)
                {
                    TTrainer lTTrainer = GetTrainerFromObject(lTrainerList[i].mTrainerObj);

                    if (lTTrainer != null && lTTrainer.faction == (int)mPopupConfig.mFaction)
                    {
                        CreateButtonFromObject(k, lTrainerButtonPrefab, lTrainerList[i]);
                        ++k;
                    }
                }
            }


            // Buttons are finished by coroutines, so the details are filled later, once the
            // selected button has its data.
            StartCoroutine(WaitDisplayTrainer());
        }

        /// <summary>
        /// An object of neither type creates no button, and in the new-deck loop its slot index
        /// stays empty.
        /// </summary>
        private void CreateButtonFromObject(int aIndex, GameObject aButtonPrefab, STrainerInfo aTrainerObject)
        {
            if (aTrainerObject.mTrainerObj is CTrainer)
            {
                CTrainer t = aTrainerObject.mTrainerObj as CTrainer;
                // Owned trainers also pass their own template, so the preselection check in
                // CreateTrainerButton can read its Id.
                StartCoroutine(CreateTrainerButton(aIndex, aButtonPrefab, aTrainerObject.mIsActive, t, t.TTrainer));
            }
            else if (aTrainerObject.mTrainerObj is TTrainer)
            {
                TTrainer t = aTrainerObject.mTrainerObj as TTrainer;
                StartCoroutine(CreateTrainerButton(aIndex, aButtonPrefab, aTrainerObject.mIsActive, aTrainerTemplate: t));
            }
        }

        private IEnumerator CreateTrainerButton(int aIndex, GameObject aButtonPrefab, bool aActiveStatus, CTrainer aTrainer = null, TTrainer aTrainerTemplate = null)
        {
            GameObject tButton = Instantiate(aButtonPrefab);
            tButton.transform.SetParent(m_TrainerButtons[aIndex].transform);
            tButton.transform.localPosition = Vector3.zero;
            tButton.transform.localScale = Vector3.one;

            TrainerButton tButtonScript = tButton.GetComponent<TrainerButton>();
            // Every entry from GetValidTrainerList carries true, so all buttons built from that
            // list are active.
            tButtonScript.gameObject.SetActive(aActiveStatus);

            // With no requested template id, the first active button is chosen. Otherwise only the
            // button whose template Id matches is taken. A later button never replaces an earlier
            // pick.
            if (mTrainerSelected == null)
            {
                if (aActiveStatus)
                {
                    if (string.IsNullOrEmpty(mPopupConfig.mSelectedTrainerTemplateId))
                        mTrainerSelected = tButtonScript;
                    else if (aTrainerTemplate.Id == mPopupConfig.mSelectedTrainerTemplateId)
                        mTrainerSelected = tButtonScript;
                }
            }

            // Trainer data is assigned only after the animator reports ready, waiting one frame
            // per loop.
            while (!tButtonScript.IsAnimatorReady())
                yield return null;

            tButtonScript.Trainer = aTrainer;

            // Owned buttons receive only the CTrainer. The template is assigned directly only for
            // unowned ones.
            if (aTrainer == null)
                tButtonScript.TrainerTemplate = aTrainerTemplate;
        }

        private IEnumerator WaitDisplayTrainer()
        {
            // Polls every frame until a button has been chosen and reports a template. The panel
            // is not filled before that.
            while (mTrainerSelected == null || mTrainerSelected.TrainerTemplate == null)
                yield return null;

            DisplayTrainer();
        }

        private void DisplayTrainer()
        {
            // Display Trainer Skill Image
            string lTrainerSkillImg = "UI/Textures/" + mTrainerSelected.TrainerTemplate.skillImg;
            // Both images load from Resources under UI/Textures, using the template's image names.
            string lTrainerImg = "UI/Textures/" + mTrainerSelected.TrainerTemplate.conceptImg;

            // At resolution index 1 or above, the _SD variant is loaded. For example, a skillImg
            // of X becomes UI/Textures/X_SD.
            if (ResolutionManager.BestResolutionIndex >= 1)
            {
                lTrainerSkillImg += "_SD";
                lTrainerImg += "_SD";
            }

            m_ImageTrainerSkill.sprite = Resources.Load<Sprite>(lTrainerSkillImg);
            m_ImageTrainer.sprite = Resources.Load<Sprite>(lTrainerImg);

            // Only Nature is tested. Any other faction value shows the Undead banner, icon and
            // name.
            if (mTrainerSelected.TrainerTemplate.faction == (int)EFaction.Nature)
            {
                m_ImageBannerFaction.ChangeSprite("UI_IMG_FactionNature");
                m_ImageFaction.ChangeSprite("UI_ICO_FactionNature");
                m_TextFaction.text = ScriptLocalization.Get("CONTENT/FACTION/Nature_Name");
            }
            else
            {
                m_ImageBannerFaction.ChangeSprite("UI_IMG_FactionUndead");
                m_ImageFaction.ChangeSprite("UI_ICO_FactionUndead");
                m_TextFaction.text = ScriptLocalization.Get("CONTENT/FACTION/Undead_Name");
            }

            m_TextTrainerName.text = ScriptLocalization.Get(mTrainerSelected.TrainerTemplate.nameLocId);
            m_TextTrainerLore.text = ScriptLocalization.Get(mTrainerSelected.TrainerTemplate.loreLocId);
            m_TextTrainerSkillDescription.text = ScriptLocalization.Get(mTrainerSelected.TrainerTemplate.descLocId);

            float lDamage = 0;
            float lLife = 0;

            // Health and damage are computed from the player's level and the trainer's actor
            // template.
            Actor.GetBasedStats(
                mPlayerLevel,
                DataManager.Instance.GetActorTemplate(mTrainerSelected.TrainerTemplate.actorTemplateId),
                out lLife,
                out lDamage);

            m_TextTrainerHealth.text = lLife.ToString();
            m_TextTrainerDamage.text = lDamage.ToString();

            // Owned trainers show the select panel. Locked ones show the buy panel with the
            // template's hard-currency price.
            if (mTrainerSelected.Trainer != null)
            {
                m_SelectButtonPanel.SetActive(true);
                m_BuyButtonPanel.SetActive(false);
            }
            else
            {
                m_SelectButtonPanel.SetActive(false);
                m_BuyButtonPanel.SetActive(true);
                m_TextBuyButton.text = mTrainerSelected.TrainerTemplate.hardCurrencyPrice.ToString();
            }

            mTrainerSelected.Select();
        }
        /// <summary>
        /// Returns null for anything that is neither a CTrainer nor a TTrainer.
        /// </summary>
        private TTrainer GetTrainerFromObject(object aObj)
        {
            if (aObj is CTrainer)
                return (aObj as CTrainer).TTrainer;
            else if (aObj is TTrainer)
                return aObj as TTrainer;

            return null;
        }

        /// <summary>
        /// Owned trainers are added first, so IsContainTemplate skips their templates. For example,
        /// with templates A, B and C and B owned, the list holds owned B plus templates A and C.
        /// Hideout entries are left out from both sources, and the result is sorted by each
        /// template's order field.
        /// </summary>
        private List<STrainerInfo> GetValidTrainerList()
        {
            List<STrainerInfo> lReturn = new List<STrainerInfo>();

            List<TTrainer> lTrainerTemplateList = DataManager.Instance.GetAllTrainerTemplates();
            List<CTrainer> lUnlockedTrainerList = DataManager.Instance.GetAllTrainers();

            for (int i = 0; i < lUnlockedTrainerList.Count; i++)
            {
                if (!lUnlockedTrainerList[i].IsAHideout)
                    lReturn.Add(new STrainerInfo(lUnlockedTrainerList[i], true));
            }

            for (int i = 0; i < lTrainerTemplateList.Count; i++)
            {
                if (!lTrainerTemplateList[i].isAHideout && !IsContainTemplate(lReturn, lTrainerTemplateList[i].Id))
                    lReturn.Add(new STrainerInfo(lTrainerTemplateList[i], true));
            }

            lReturn.Sort((STrainerInfo aObjA, STrainerInfo aObjB) =>
            {
                TTrainer tTTrainerA = GetTrainerFromObject(aObjA.mTrainerObj);
                TTrainer tTTrainerB = GetTrainerFromObject(aObjB.mTrainerObj);
                return tTTrainerA.order.CompareTo(tTTrainerB.order);
            });

            return lReturn;
        }

        /// <summary>
        /// Matches by template Id, so an owned trainer and a template with the same Id count as the
        /// same trainer.
        /// </summary>
        private bool IsContainTemplate(List<STrainerInfo> aList, string aTemplateId)
        {
            for (int i = 0; i < aList.Count; i++)
            {
                TTrainer tTTrainerValueA = GetTrainerFromObject(aList[i].mTrainerObj);

                if (tTTrainerValueA != null && tTTrainerValueA.Id == aTemplateId)
                    return true;
            }

            return false;
        }

        private void OnTrainerSelected(TrainerButton aTrainerButton)
        {
            // Clicking the button of the already selected template plays no sound and does not
            // redraw.
            if (string.Compare(aTrainerButton.TrainerTemplate.Id, mTrainerSelected.TrainerTemplate.Id) != 0)
            {
                AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
                mTrainerSelected = aTrainerButton;
                DisplayTrainer();
            }
        }
    }
}
