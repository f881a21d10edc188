/*
 * Sets the header background sprite by faction from an inspector-filled table, starting on Nature
 * when the object wakes.
 */
using System;
using UnityEngine;
using AllalorEngine = FrimaEngine;

namespace toa
{
    public class Header : AllalorEngine.UnityBehaviour
    {
        #region ===========================================  INNER TYPES

        [Serializable]
        public struct FactionInfo
        {
            public Color Background;
            public string BackgroundSprite;
            public EFaction Faction;
            public Color Glow;
            public string LineSprite;
        }

        #endregion ========================================  INNER TYPES

        #region ===========================================  FIELDS

        /// <summary>
        /// Entry i serves the faction whose enum value is i + 1, so the table must be ordered by
        /// enum value starting at 1.
        /// </summary>
        public FactionInfo[] m_FactionInfo;
        #endregion ========================================  FIELDS

        #region ===========================================  INSPECTOR FIELDS

        [SerializeField]
        private ImageIgloo m_HeaderBackground = null;

        #endregion ========================================  INSPECTOR FIELDS

        #region ===========================================  METHODS

        public void Awake()
        {
            SetFaction(EFaction.Nature);
        }

        public void SetFaction(EFaction aFaction)
        {
            // Only BackgroundSprite is used here; for example, enum value 2 reads entry 1.
            var lFactionInfo = m_FactionInfo[(int)(aFaction) - 1];
            m_HeaderBackground.ChangeSprite(lFactionInfo.BackgroundSprite);
        }

        public void Show(bool aIsShow)
        {
            gameObject.SetActive(aIsShow);
        }
        #endregion ========================================  METHODS
    }
}
