/*
 * Popup of toggles that edit the shared filter in DefaultScreenController.Filter. Each toggle
 * handler reads its toggle's isOn, writes it into the filter under a category (essence cost, card
 * level, rarity or type) and an index, then dispatches OnUpdateFilter so listeners can re-filter.
 * RefreshFilterBtnState does the reverse and copies the filter onto the toggles; it runs at Start
 * and after a reset. Awake labels the essence and level buttons from ranges that ParameterManager
 * gives per button index. List positions, the int sent by the UI event and the filter index must
 * line up for each category.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupFilter : ToaUIScreen
    {
        /// <summary>
        /// Pairs a toggle with the label that shows its range.
        /// </summary>
        [Serializable]
        private struct SButtonUI
        {
            public ToggleIgloo m_Button;
            public TextMeshProUGUI m_Text;
        }

        /// <summary>
        /// Positions in m_BtnType. They are separate from EIcon values, and OnBtnFilterType maps
        /// one to the other.
        /// </summary>
        private enum EBtnType
        {
            BTN_TANK,
            BTN_INFANTRY,
            BTN_RANGED,
            BTN_FLYING,
            BTN_SPELL
        }

        /// <summary>
        /// Positions in m_BtnRarity. OnBtnFilterRarity uses the literals 0 to 3 for the same slots.
        /// </summary>
        private enum EBtnRarity
        {
            BTN_COMMON,
            BTN_RARE,
            BTN_EPIC,
            BTN_LEGENDARY
        }

        [SerializeField]
        private List<ToggleIgloo> m_BtnRarity;

        [SerializeField]
        private List<ToggleIgloo> m_BtnType;

        /// <summary>
        /// Entry i uses index i both in the filter and in ParameterManager.GetMinMaxLevelFilter.
        /// </summary>
        [SerializeField]
        private List<SButtonUI> m_CardLevel;

        /// <summary>
        /// Entry i uses index i both in the filter and in ParameterManager.GetMinMaxEssenceFilter.
        /// </summary>
        [SerializeField]
        private List<SButtonUI> m_Essence;

        public void Awake()
        {
            InitEssenceButtonText();
            InitLevelButtonText();
        }

        public void OnBtnFilterEssenceCost(int aBtnIndex)
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            // aBtnIndex is both the list position and the filter index. A value outside m_Essence
            // throws before the filter is touched.
            DefaultScreenController.Filter.ToggleFilter(EFilter.ESSENCE_COST, aBtnIndex, m_Essence[aBtnIndex].m_Button.isOn);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnUpdateFilter, new object[0]);
        }

        public void OnBtnFilterLevel(int aBtnIndex)
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            DefaultScreenController.Filter.ToggleFilter(EFilter.CARD_LEVEL, aBtnIndex, m_CardLevel[aBtnIndex].m_Button.isOn);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnUpdateFilter, new object[0]);
        }

        public void OnBtnFilterRarity(int aRarity)
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            // The int is cast to ERarity. A value matching none of the four cases changes nothing,
            // but OnUpdateFilter is still dispatched.
            switch ((ERarity)aRarity)
            {
                case ERarity.COMMON:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.RARITY, aRarity, m_BtnRarity[0].isOn);
                    break;

                case ERarity.RARE:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.RARITY, aRarity, m_BtnRarity[1].isOn);
                    break;

                case ERarity.EPIC:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.RARITY, aRarity, m_BtnRarity[2].isOn);
                    break;

                case ERarity.LEGENDARY:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.RARITY, aRarity, m_BtnRarity[3].isOn);
                    break;
            }

            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnUpdateFilter, new object[0]);
        }

        public void OnBtnFilterType(int aIcon)
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            // aIcon is an EIcon value, not a list position. For example, EIcon.SPELL reads
            // m_BtnType[4], the BTN_SPELL slot. Unknown icons change nothing but still dispatch.
            switch (aIcon)
            {
                case (int)EIcon.SPELL:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.TYPE, aIcon, m_BtnType[(int)EBtnType.BTN_SPELL].isOn);
                    break;

                case (int)EIcon.TANK:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.TYPE, aIcon, m_BtnType[(int)EBtnType.BTN_TANK].isOn);
                    break;

                case (int)EIcon.INFANTRY:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.TYPE, aIcon, m_BtnType[(int)EBtnType.BTN_INFANTRY].isOn);
                    break;

                case (int)EIcon.RANGED:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.TYPE, aIcon, m_BtnType[(int)EBtnType.BTN_RANGED].isOn);
                    break;

                case (int)EIcon.FLYING:
                    DefaultScreenController.Filter.ToggleFilter(EFilter.TYPE, aIcon, m_BtnType[(int)EBtnType.BTN_FLYING].isOn);
                    break;
            }

            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnUpdateFilter, new object[0]);
        }

        public void OnClearFilter()
        {
            MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            // No OnUpdateFilter is sent here; each toggle brought back in line with the reset
            // filter runs its handler, which sends it.
            DefaultScreenController.Filter.Reset();
            RefreshFilterBtnState();
        }

        /// <summary>
        /// Sets each toggle from the filter's stored state. Type and rarity use fixed slots, while
        /// essence and level go by list index.
        /// </summary>
        public void RefreshFilterBtnState()
        {
            m_BtnType[(int)EBtnType.BTN_TANK].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.TYPE, (int)EIcon.TANK);
            m_BtnType[(int)EBtnType.BTN_INFANTRY].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.TYPE, (int)EIcon.INFANTRY);
            m_BtnType[(int)EBtnType.BTN_RANGED].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.TYPE, (int)EIcon.RANGED);
            m_BtnType[(int)EBtnType.BTN_FLYING].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.TYPE, (int)EIcon.FLYING);
            m_BtnType[(int)EBtnType.BTN_SPELL].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.TYPE, (int)EIcon.SPELL);
            m_BtnRarity[(int)EBtnRarity.BTN_COMMON].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.RARITY, (int)ERarity.COMMON);
            m_BtnRarity[(int)EBtnRarity.BTN_RARE].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.RARITY, (int)ERarity.RARE);
            m_BtnRarity[(int)EBtnRarity.BTN_EPIC].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.RARITY, (int)ERarity.EPIC);
            m_BtnRarity[(int)EBtnRarity.BTN_LEGENDARY].isOn = DefaultScreenController.Filter.GetFilterState(EFilter.RARITY, (int)ERarity.LEGENDARY);
            for (int i = 0; i < m_Essence.Count; i++)
            {
                // sbuttonUI is a copy of the struct, but m_Button is a reference, so setting isOn
                // on the copy still reaches the real toggle.
                SButtonUI sbuttonUI = m_Essence[i];
                sbuttonUI.m_Button.isOn = DefaultScreenController.Filter.GetFilterState(EFilter.ESSENCE_COST, i);
            }

            for (int i = 0; i < m_CardLevel.Count; i++)
            {
                m_CardLevel[i].m_Button.isOn = DefaultScreenController.Filter.GetFilterState(EFilter.CARD_LEVEL, i);
            }
        }

        protected override void Start()
        {
            // Runs after base.Start so the toggles show the filter state, which outlives this
            // popup.
            base.Start();
            RefreshFilterBtnState();
        }

        private void InitEssenceButtonText()
        {
            for (int i = 0; i < m_Essence.Count; i++)
            {
                // x is the lower bound and y the upper bound; a negative y means no upper bound.
                // For example, (3, 5) gives "3-5" and (7, -1) gives "7+".
                Vector2 minMaxEssenceFilter = MonoSingleton<ParameterManager>.Instance.GetMinMaxEssenceFilter(i);
                string text = minMaxEssenceFilter.x.ToString();
                if (minMaxEssenceFilter.y >= 0f)
                {
                    text = text + "-" + minMaxEssenceFilter.y.ToString();
                }
                else
                {
                    text += "+";
                }

                m_Essence[i].m_Text.text = text;
            }
        }

        private void InitLevelButtonText()
        {
            for (int i = 0; i < m_CardLevel.Count; i++)
            {
                Vector2 minMaxLevelFilter = MonoSingleton<ParameterManager>.Instance.GetMinMaxLevelFilter(i);
                string text = minMaxLevelFilter.x.ToString();
                // Unlike the essence labels, a range with equal bounds shows one number: (2, 2)
                // gives "2", (1, 3) gives "1-3" and (10, -1) gives "10+".
                if (minMaxLevelFilter.x != minMaxLevelFilter.y)
                {
                    if (minMaxLevelFilter.y >= 0f)
                    {
                        text = text + "-" + minMaxLevelFilter.y.ToString();
                    }
                    else
                    {
                        text += "+";
                    }
                }

                m_CardLevel[i].m_Text.text = text;
            }
        }
    }
}
