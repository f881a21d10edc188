namespace com.garrarel.snowstorm.toa.module.shop.component.data {
	using com.garrarel.snowstorm.template;

	/// <summary>
	/// The currencyType values listed below are the same codes BuyLoot sends.
	/// </summary>
	[System.Serializable]
	public class ShopItem : Template {

		/// <summary>
		/// The type of currency to use.
		/// 
		/// 0 = SOFT
		/// 1 = HARD
		/// 2 = SNOW
		/// 3 = ENERGY
		///	4 = ARTIFACT ENERGY
		/// </summary>
		public int currencyType;

		/// <summary>
		/// The cost of the item in selected currency.
		/// </summary>
		public float currencyCost;


		/// <summary>
		/// The template id associated to the item type
		/// </summary>
		public int itemType;

		/// <summary>
		/// The id of the item.
		/// </summary>
		public string itemId;

		/// <summary>
		/// The quantity of item to give to the player when bought
		/// </summary>
		public int quantity;

		/// <summary>
		/// The doobers quantity to give to the player when bought
		/// </summary>
		public int doobersQuantity;
		
		/// <summary>
		/// The in app product id.
		/// </summary>
		public string productId;

		public override string ToString() {
			return "[ShopItem currencyType=\"" + currencyType + "\", currencyCost=\"" + currencyCost + "\", itemType=\"" + itemType + "\", itemId=\"" + itemId + "\", quantity=\"" + quantity + "\", doobersQuantity=\"" + doobersQuantity + "\", productId=\"" + productId + "\"]";
		}
	}

}
