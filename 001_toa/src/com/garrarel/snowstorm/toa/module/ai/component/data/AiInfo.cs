/*
 * Serializable template holding eight integer values, with a ToString that writes each field as
 * name="value" inside one bracketed line.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.ai.component.data
{
	[Serializable]
	public class AiInfo : Template
	{
		public int counter;
		public int combo;
		public int spell;
		public int draw;
		public int upgrade;
		public int low;
		public int mid;
		public int hi;

		/// <summary>
		/// Fields are joined in declaration order, e.g. counter 1 and hi 3 give [AiInfo
		/// counter="1", ... hi="3"].
		/// </summary>
		public override string ToString ()
		{
			return "[AiInfo" +
			" counter=\"" + counter + "\"," +
			" combo=\"" + combo + "\"," +
			" spell=\"" + spell + "\"," +
			" draw=\"" + draw + "\"," +
			" upgrade=\"" + upgrade + "\"," +
			" low=\"" + low + "\"," +
			" mid=\"" + mid + "\"," +
			" hi=\"" + hi + "\"]";
		}
	}
}
