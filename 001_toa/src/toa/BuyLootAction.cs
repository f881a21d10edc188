/*
 * Queued action capturing a loot purchase: it keeps the purchase method plus the loot template id,
 * cost and currency type. ProcessAction calls that method with the three values in the same order.
 */
using System;

namespace toa {
using com.garrarel.snowstorm.toa.module.shop;

internal class BuyLootAction : BaseToaAction {

    readonly Action<string, int, int> mAction;
    readonly string mLootTemplateId;
    readonly int mCost;
    readonly int mCurrencyType;

    public BuyLootAction(Action<string, int, int> aAction, string aLootTemplateId, int aCost, int aCurrencyType) {
            mAction = aAction;
            mLootTemplateId = aLootTemplateId;
            mCost = aCost;
            mCurrencyType = aCurrencyType;
    }
    public override void ProcessAction() {
        mAction(mLootTemplateId, mCost, mCurrencyType);
    }
}
}
