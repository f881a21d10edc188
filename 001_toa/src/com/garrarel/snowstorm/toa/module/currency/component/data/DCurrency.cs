/*
 * Serializable data component holding one currency's int type code and three long counters.
 * Because the counters are long, values beyond int range fit.
 */
using com.garrarel.entitysystem.attribute;
using System;

namespace com.garrarel.snowstorm.toa.module.currency.component.data
{
	[Serializable]
	[DataComponent]
	public class DCurrency
	{
		public int type;
		public long quantity;
		public long premiumQuantity;
		public long allTimeQuantity;

		public override string ToString ()
		{
			return "[DCurrency type=\"" + type + "\", quantity=\"" + quantity +"\", premiumQuantity=\"" + premiumQuantity +"\", allTimeQuantity=\"" + allTimeQuantity +"\"]";
		}
	}
}
