using com.garrarel.snowstorm.toa.module.card.component.data;

namespace toa
{
    /// <summary>
    /// One reward entry (gacha or PvE loot): a card, whose template is mCard, or a currency
    /// amount in mCurrencyQuantity.
    /// </summary>
    public struct SReward
    {
        public ERewardType mType;
        public TCard mCard;
        public int mCurrencyQuantity;
    }
}
