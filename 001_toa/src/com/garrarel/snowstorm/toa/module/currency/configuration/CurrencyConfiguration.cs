/*
 * Template holding starting hard and soft currency amounts and a hard-to-soft conversion value.
 * All three are ints, so the conversion cannot hold a fraction.
 */
using System;

namespace com.garrarel.snowstorm.toa.module.currency.configuration
{
	[Serializable]
	public class CurrencyConfiguration : snowstorm.template.Template
	{
		public int defaultHardCurrency;
		public int defaultSoftCurrency;
		public int hardToSoftCurrencyConversion;

		public override string ToString ()
		{
			return "[CurrencyConfiguration defaultHardCurrency=\"" + defaultHardCurrency + "\", defaultSoftCurrency=\"" + defaultSoftCurrency +"\", hardToSoftCurrencyConversion=\"" + hardToSoftCurrencyConversion +"\"]";
		}
	}
}
