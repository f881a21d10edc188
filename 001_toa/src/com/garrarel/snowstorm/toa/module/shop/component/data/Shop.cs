namespace com.garrarel.snowstorm.toa.module.shop.component.data {
	using System.Collections.Generic;
	using com.garrarel.snowstorm.template;

	/// <summary>
	/// Groups shop items; groupChance is a float, unlike the int loot weights.
	/// </summary>
	[System.Serializable]
	public class Shop : Template {

		/// <summary>
		/// The group chance
		/// </summary>
		public float groupChance;

		/// <summary>
		/// The shop item ids.
		/// </summary>
		public List<string> shopItemIdList;

		public override string ToString() {
			return "[Shop groupChance=\"" + groupChance + "\", shopItemIdList=\"" + shopItemIdList + "\"]";
		}
	}

}
