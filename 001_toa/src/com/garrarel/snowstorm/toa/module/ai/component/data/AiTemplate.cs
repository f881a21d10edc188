/*
 * Serializable template that groups five AiInfo values with five integer settings; its ToString
 * embeds each AiInfo through that type's own ToString.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.ai.component.data
{
	[Serializable]
	public class AiTemplate : Template
	{
		public AiInfo start;
		public AiInfo noInfo;
		public AiInfo panicked;
		public AiInfo confident;
		public AiInfo informed;
		public int essenceBalance;
		public int drawBalance;
		public int low;
		public int mid;
		public int hi;

		/// <summary>
		/// A null AiInfo field concatenates as an empty string, giving start="" rather than
		/// throwing.
		/// </summary>
		public override string ToString ()
		{
			return "[AiTemplate" +
			" start=\"" + start + "\"," +
			" noInfo=\"" + noInfo + "\"," +
			" panicked=\"" + panicked + "\"," +
			" confident=\"" + confident + "\"," +
			" informed=\"" + informed + "\"," +
			" essenceBalance=\"" + essenceBalance + "\"," +
			" drawBalance=\"" + drawBalance + "\"," +
			" low=\"" + low + "\"," +
			" mid=\"" + mid + "\"," +
			" hi=\"" + hi + "\"]";
		}
	}
}
