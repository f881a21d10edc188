/*
 * Filters a card list by selected types, rarities, essence costs and levels. Each selection is a
 * set, held as a dictionary where the presence of a key means selected. Essence-cost and level
 * buttons each cover a range read from ParameterManager, and toggling one adds or removes every
 * integer in that range from the cost or level set. ApplyFilterOnList keeps the cards that pass
 * every category, and an empty category lets every card through. The constructor reads
 * ParameterManager, so that singleton must be ready first.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.template;
using FrimaEngine;
using toa;
using UnityEngine;

/// <summary>
/// One range button: Range.x is the lowest value, Range.y the highest, and a negative y means
/// open-ended up to Maximum.
/// </summary>
public class FilterInfo
{
    private bool mIsOn;

    private int mMaximum;

    private Vector2 mRange = Vector2.zero;

    public FilterInfo(Vector2 aRange, int aMaximum)
    {
        mRange = aRange;
        mMaximum = aMaximum;
    }

    public Vector2 Range
    {
        get { return mRange; }
    }

    public bool IsOn
    {
        get { return mIsOn; }
        set { mIsOn = value; }
    }

    public int Maximum
    {
        get { return mMaximum; }
    }
}

public class ToaFilter
{
    /// <summary>
    /// Keyed by button index from 0 to the essence filter length minus 1; the level dictionary uses
    /// the same scheme.
    /// </summary>
    private Dictionary<int, FilterInfo> mEssenceBtnInfo;
    /// <summary>
    /// Values are always true, and only key presence matters to the validity checks.
    /// </summary>
    private Dictionary<int, bool> mFilterCostDict;
    private Dictionary<int, bool> mFilterLevelDict;
    private Dictionary<ERarity, bool> mFilterRarityDict;
    private Dictionary<EIcon, bool> mFilterTypeDict;
    private Dictionary<int, FilterInfo> mLevelBtnInfo;
    
    public ToaFilter()
    {
        mFilterTypeDict = new Dictionary<EIcon, bool>();
        mFilterRarityDict = new Dictionary<ERarity, bool>();
        mFilterCostDict = new Dictionary<int, bool>();
        mFilterLevelDict = new Dictionary<int, bool>();

        // Button counts and ranges are read once here, so later parameter changes are not picked
        // up.
        var lLengthEssenceFilter = MonoSingleton<ParameterManager>.Instance.GetEssenceFilterLength();
        var lLengthLevelFilter = MonoSingleton<ParameterManager>.Instance.GetLevelFilterLength();
        mEssenceBtnInfo = new Dictionary<int, FilterInfo>();
        for (var i = 0; i < lLengthEssenceFilter; ++i)
        {
            var lEssence = new FilterInfo(MonoSingleton<ParameterManager>.Instance.GetMinMaxEssenceFilter(i),
                MonoSingleton<ParameterManager>.Instance.GetFilterEssenceMax());
            mEssenceBtnInfo.Add(i, lEssence);
        }

        mLevelBtnInfo = new Dictionary<int, FilterInfo>();
        for (var i = 0; i < lLengthLevelFilter; ++i)
        {
            var lLevel = new FilterInfo(MonoSingleton<ParameterManager>.Instance.GetMinMaxLevelFilter(i), MonoSingleton<ParameterManager>.Instance.GetFilterCardLevelMax());
            mLevelBtnInfo.Add(i, lLevel);
        }
    }

    public void ApplyFilterOnList(List<CardData> aCardList, ref List<CardData> aCardListFiltered, bool aFilterStarter)
    {
        // A null or empty input returns early without clearing aCardListFiltered, so its previous
        // contents remain.
        if (aCardList != null && aCardList.Count > 0)
        {
            aCardListFiltered.Clear();

            for (int i = 0; i < aCardList.Count; i++)
            {
                if (HaveValidType(aCardList[i].Template) == false)
                {
                    continue;
                }

                if (HaveValidRarity(aCardList[i].Template) == false)
                {
                    continue;
                }

                if (HaveValidCost(aCardList[i].Template.cost) == false)
                {
                    continue;
                }

                if (HaveValidLevel(aCardList[i].Level) == false)
                {
                    continue;
                }

                // With aFilterStarter, cards whose rarity template has a dismantleXp of 0 are
                // dropped even if every other filter passes.
                if (aFilterStarter)
                {
                    CardRarity lRarity = allalor.common.patterns.Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(aCardList[i].Template.rarity);
                    if (lRarity.dismantleXp == 0)
                    {
                        continue;
                    }
                }

                aCardListFiltered.Add(aCardList[i]);
            }
        }
    }

    /// <summary>
    /// Type and rarity report set membership, while cost and level report the button's own IsOn
    /// flag rather than the value sets.
    /// </summary>
    public bool GetFilterState(EFilter aFilter, int aIndex)
    {
        switch (aFilter)
        {
            case EFilter.TYPE:
                return mFilterTypeDict.ContainsKey((EIcon) aIndex);

            case EFilter.RARITY:
                return mFilterRarityDict.ContainsKey((ERarity) aIndex);

            case EFilter.ESSENCE_COST:
                return mEssenceBtnInfo.ContainsKey(aIndex) && mEssenceBtnInfo[aIndex].IsOn;

            case EFilter.CARD_LEVEL:
                return mLevelBtnInfo.ContainsKey(aIndex) && mLevelBtnInfo[aIndex].IsOn;

            default:
                return false;
        }
    }

    public bool IsFiltering()
    {
        return mFilterTypeDict.Count > 0 || mFilterRarityDict.Count > 0 || mFilterCostDict.Count > 0 || mFilterLevelDict.Count > 0;
    }

    /// <summary>
    /// The sets are already empty by the time the loops run, so toggling every button off here only
    /// clears their IsOn flags.
    /// </summary>
    public void Reset()
    {
        mFilterTypeDict.Clear();
        mFilterRarityDict.Clear();
        mFilterCostDict.Clear();
        mFilterLevelDict.Clear();

        for (int i = 0; i < mEssenceBtnInfo.Count; ++i)
        {
            ToggleFilter(EFilter.ESSENCE_COST, i, false);
        }

        for (int i = 0; i < mLevelBtnInfo.Count; ++i)
        {
            ToggleFilter(EFilter.CARD_LEVEL, i, false);
        }
    }

    public void ToggleFilter(EFilter aFilter, int aIndex, bool aIsOn)
    {
        switch (aFilter)
        {
            case EFilter.TYPE:
                Filter(mFilterTypeDict, (EIcon) aIndex, aIsOn);
                break;

            case EFilter.RARITY:
                Filter(mFilterRarityDict, (ERarity) aIndex, aIsOn);
                break;

            // Unknown button indices are ignored, and IsOn is stored after the range is applied.
            case EFilter.ESSENCE_COST:
                if (mEssenceBtnInfo.ContainsKey(aIndex))
                {
                    FilterRange(mEssenceBtnInfo[aIndex], mFilterCostDict, aIsOn);
                    mEssenceBtnInfo[aIndex].IsOn = aIsOn;
                }
                break;

            case EFilter.CARD_LEVEL:
                if (mLevelBtnInfo.ContainsKey(aIndex))
                {
                    FilterRange(mLevelBtnInfo[aIndex], mFilterLevelDict, aIsOn);
                    mLevelBtnInfo[aIndex].IsOn = aIsOn;
                }
                break;
        }
    }

    /// <summary>
    /// Adding or removing is idempotent: turning on an existing key or turning off a missing one
    /// does nothing.
    /// </summary>
    private void Filter<T>(Dictionary<T, bool> aDictionary, T aIndex, bool aIsOn)
    {
        if (aDictionary.ContainsKey(aIndex))
        {
            if (!aIsOn)
            {
                aDictionary.Remove(aIndex);
            }
        }
        else if (aIsOn)
        {
            aDictionary.Add(aIndex, true);
        }
    }

    private void FilterRange(FilterInfo aInfo, Dictionary<int, bool> aFilterDict, bool aIsOn)
    {
        // Example: a Range of (3,5) adds 3, 4 and 5; a Range of (2,2) adds only 2; a Range of
        // (7,-1) with Maximum 10 adds 7 through 10.
        if (aInfo.Range.y >= 0)
        {
            if (aInfo.Range.x == aInfo.Range.y)
            {
                Filter(aFilterDict, (int)aInfo.Range.x, aIsOn);
            }
            else
            {
                for (var i = (int)aInfo.Range.x; i <= aInfo.Range.y; ++i)
                {
                    Filter(aFilterDict, i, aIsOn);
                }
            }
        }
        else
        {
            // The open-ended case adds nothing unless Maximum is above Range.x; for example,
            // Range.x 10 with Maximum 10 adds nothing.
            if (aInfo.Maximum > (int)aInfo.Range.x)
            {
                for (var i = (int)aInfo.Range.x; i <= aInfo.Maximum; ++i)
                {
                    Filter(aFilterDict, i, aIsOn);
                }
            }
        }
    }

    /// <summary>
    /// With nothing selected, any cost passes; the level check follows the same rule.
    /// </summary>
    private bool HaveValidCost(int aCost)
    {
        return mFilterCostDict.Count <= 0 || mFilterCostDict.ContainsKey(aCost);
    }

    private bool HaveValidLevel(int aLevel)
    {
        return mFilterLevelDict.Count <= 0 || mFilterLevelDict.ContainsKey(aLevel);
    }

    private bool HaveValidRarity(TCard aCard)
    {
        if (mFilterRarityDict.Count > 0)
        {
            var lRarity = MonoSingleton<DataManager>.Instance.GetRarity(aCard);
            switch (lRarity)
            {
                // Starter cards count as common, so they pass only when COMMON is selected.
                case ERarity.STARTER:
                    return mFilterRarityDict.ContainsKey(ERarity.COMMON);

                case ERarity.COMMON:
                case ERarity.RARE:
                case ERarity.EPIC:
                case ERarity.LEGENDARY:
                    return mFilterRarityDict.ContainsKey(lRarity);
            }
        }
        // Rarities not listed above, and an empty rarity set, always pass.
        return true;
    }

    private bool HaveValidType(TCard aCard)
    {
        return mFilterTypeDict.Count <= 0 || mFilterTypeDict.ContainsKey((EIcon)aCard.icon);
    }
}
