/*
 * Message holding four card attributes, each packed into a single string.
 */
namespace com.garrarel.snowstorm.toa.module.card.messaging
{
	public class AnalyticCardData
	{
		public string CardIds;
		public string CardLevels;
		public string CardCounts;
		public string CardXps;
	}
}
