/*
 * Shows a player's PvP rank as an icon picked from the rank's image name, plus either a Selrofen
 * panel with a leaderboard position or a standard panel with a count and a progress panel.
 * DisplayRank asks ParameterManager for the best rank and for the rank entry, updates the icon
 * through UpdateRankIcon, then switches panels. The Selrofen image case replaces the icon and
 * progress bar with a stone prefab that is created once and then reused, and the Platinum case
 * undoes that.
 */
namespace toa
{
using System;
using com.garrarel.snowstorm.toa.module.pvp.configuration;
using FrimaEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankDisplay : UnityBehaviour
{
    /// <summary>
    /// Scene references set in the inspector; every method reads or writes the display through it.
    /// </summary>
    [SerializeField] private RankData m_RankData;

    /// <summary>
    /// Null until the Selrofen image is first shown; after that, the same instance is switched on
    /// and off.
    /// </summary>
    private GameObject mSelrofenRankPrefab;

    public void DisplayRank(int aRank, long aSelrofenRank)
    {
        int tHighestRankReach = MonoSingleton<ParameterManager>.Instance.GetBestPvpRank();
        var tEloRankData = MonoSingleton<ParameterManager>.Instance.GetPvpRank(aRank);

        UpdateRankIcon(tEloRankData);

        // Only when aRank equals the best rank from ParameterManager is the Selrofen value shown,
        // capped at the leaderboard limit. With a limit of 1000, a value of 1500 displays as 1000.
        if (tHighestRankReach == aRank)
        {
            aSelrofenRank = Math.Min(aSelrofenRank, MonoSingleton<ParameterManager>.Instance.GetLeaderboardLimit());
            m_RankData.m_SelrofenValue.text = aSelrofenRank.ToString();
            m_RankData.m_SelrofenValueShadow.text = aSelrofenRank.ToString();
            m_RankData.m_SelrofenPanel.SetActive(true);
            m_RankData.m_StandardPanel.SetActive(false);
            m_RankData.m_ProgressPanel.SetActive(false);
        }
        else
        {
            // Otherwise the shown number is the best rank minus aRank; for example, a best rank of
            // 10 and an aRank of 7 shows 3.
            int tNumberRankLeft = tHighestRankReach - aRank;
            m_RankData.m_StandardValue.text = tNumberRankLeft.ToString();
            m_RankData.m_StandardValueShadow.text = tNumberRankLeft.ToString();
            m_RankData.m_SelrofenPanel.SetActive(false);
            m_RankData.m_StandardPanel.SetActive(true);
            m_RankData.m_ProgressPanel.SetActive(true);
        }
    }

    /// <summary>
    /// When BestResolutionIndex is 1 or more, the _SD variant is loaded, so
    /// UI/Textures/UI_IMG_RankGold becomes UI/Textures/UI_IMG_RankGold_SD. Resources.Load returns
    /// null when no such sprite exists.
    /// </summary>
    private Sprite GetSprite(string aSpriteName)
    {
        if (ResolutionManager.BestResolutionIndex >= 1)
        {
            aSpriteName += "_SD";
        }
        return Resources.Load<Sprite>(aSpriteName);
    }

    private void UpdateRankIcon(EloRank aRank) {
        var tSpritePath = "UI/Textures/" + aRank.imageName;

        // An image name not listed here leaves the icon and panels as they were.
        switch (aRank.imageName)
        {
            case "UI_IMG_RankBeginner":
                m_RankData.m_RankIcon.sprite = GetSprite(tSpritePath);
                break;

            case "UI_IMG_RankBronze":
                m_RankData.m_RankIcon.sprite = GetSprite(tSpritePath);
                break;

            case "UI_IMG_RankSilver":
                m_RankData.m_RankIcon.sprite = GetSprite(tSpritePath);
                break;

            case "UI_IMG_RankGold":
                m_RankData.m_RankIcon.sprite = GetSprite(tSpritePath);
                break;

            case "UI_IMG_RankPlatinum":
                // Platinum hides the Selrofen stone and shows the icon and progress again, since the
                // same display may have shown Selrofen before.
                if (mSelrofenRankPrefab != null)
                {
                    mSelrofenRankPrefab.SetActive(false);
                }

                m_RankData.m_RankIcon.gameObject.SetActive(true);
                m_RankData.m_RankProgress.gameObject.SetActive(true);

                m_RankData.m_RankIcon.sprite = GetSprite(tSpritePath);
                break;

            case "UI_IMG_RankSelrofen":
                // The Selrofen stone is instantiated once and reused afterwards.
                if (mSelrofenRankPrefab == null)
                {
                    // SetAsFirstSibling puts the stone first among the panel's children, so it is
                    // drawn behind the others.
                    var tSelrofenRankResource = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.SelrofenStone));
                    mSelrofenRankPrefab = (GameObject)GameObject.Instantiate(tSelrofenRankResource);

                    mSelrofenRankPrefab.transform.SetParent(m_RankData.m_SelrofenPanel.transform);
                    mSelrofenRankPrefab.transform.SetAsFirstSibling();
                    mSelrofenRankPrefab.transform.localPosition = Vector3.zero;
                    mSelrofenRankPrefab.transform.localScale = Vector3.one;
                } else
                {
                    mSelrofenRankPrefab.SetActive(true);
                }

                m_RankData.m_RankIcon.gameObject.SetActive(false);
                m_RankData.m_RankProgress.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// The value goes to fillAmount unchanged, so scaling it into a fraction is up to the caller.
    /// </summary>
    public void UpdateRankProgress(float aValue)
    {
        m_RankData.m_RankProgress.fillAmount = aValue;
    }

    /// <summary>
    /// Drops the icon's reference to the sprite loaded from Resources.
    /// </summary>
    protected void OnDestroy()
    {
        m_RankData.m_RankIcon.sprite = null;
    }

    [Serializable]
    public struct RankData
    {
        public Image m_RankIcon;
        public ImageIgloo m_RankProgress;

        public TextMeshProUGUI m_StandardValue;
        public TextMeshProUGUI m_StandardValueShadow;

        public TextMeshProUGUI m_SelrofenValue;
        public TextMeshProUGUI m_SelrofenValueShadow;
        
        public GameObject m_StandardPanel;
        public GameObject m_SelrofenPanel;
        public GameObject m_ProgressPanel;
    }
}
}
