/*
 * Queued action that stores a shop item template id. When processed, it passes that id to the
 * stored method, such as ShopModule.BuyItem.
 */
using System;

namespace toa {
	using com.garrarel.snowstorm.toa.module.shop;

internal class BuyItemAction : BaseToaAction {

    readonly Action<string> mAction;
    readonly string mShopItemTemplateId;

	public BuyItemAction(Action<string> aAction, string aShopItemTemplateId) {
	        mAction = aAction;
	        mShopItemTemplateId = aShopItemTemplateId;
	}
    public override void ProcessAction() {
        mAction(mShopItemTemplateId);
    }
}
}
