using System.Collections.Generic;
using FrimaEngine;

namespace toa
{
	/// <summary>
	/// Sound bank of each SoundBank, with the sound category its sounds play in.
	/// Resources paths: every bank is "Audio/SoundBanks/&lt;SoundBank name&gt;" (for example
	/// "Audio/SoundBanks/MainMusic"). MainMusic holds the Music category, SFX the Sfx category.
	/// </summary>
	public static class ESoundBankMap
	{
		private const string PATH = "Audio/SoundBanks/";

		private static readonly Dictionary<SoundBank, RDataAndEnum<SoundCategory>> sValues = new Dictionary<SoundBank, RDataAndEnum<SoundCategory>>();

		public static RDataAndEnum<SoundCategory> GetValue(SoundBank aSoundBank)
		{
			RDataAndEnum<SoundCategory> lBank;
			if (!sValues.TryGetValue(aSoundBank, out lBank))
			{
				SoundCategory lCategory = aSoundBank == SoundBank.MainMusic ? SoundCategory.Music : SoundCategory.Sfx;
				lBank = new RDataAndEnum<SoundCategory>(PATH + aSoundBank.ToString(), lCategory);
				sValues.Add(aSoundBank, lBank);
			}
			return lBank;
		}
	}
}
