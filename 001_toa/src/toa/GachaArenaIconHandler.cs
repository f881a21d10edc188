/*
 * Plays rank-specific icon animations. Start builds the icon clip and raises OnAnimationReady once
 * it is created. SetPlayerRank stores the rank, and each Play method prefixes the clip name with
 * that rank's name, such as "gold_idle".
 */
using UnityEngine;
using allalor.common.patterns;
using FrimaEngine;
using System;

namespace toa
{
	public class GachaArenaIconHandler : UnityBehaviour
	{
		[SerializeField]
		private UMCAnimation m_IconAnimation;

		public Action OnAnimationReady;

		ERankType mRankType;

		private void Start()
		{
			m_IconAnimation.Create(m_IconAnimation.GetComponent<RuntimeMovieClip>(), OnCreated);
		}

		private void OnCreated(MovieClipSkeleton aMovieClip)
		{
			if (OnAnimationReady != null)
			{
				OnAnimationReady();
			}
		}

		public void SetPlayerRank(ERankType aRankType)
		{
			mRankType = aRankType;
		}

		public void PlayIdle()
		{
			m_IconAnimation.Play(GetAnimNamePrefixByRankType(mRankType) + "_idle", true);
		}

		public void PlayOpeningIdle()
		{
			m_IconAnimation.Play(GetAnimNamePrefixByRankType(mRankType) + "_openning_idle", true);
		}

		public void PlayOpenningOut()
		{
			m_IconAnimation.Play(GetAnimNamePrefixByRankType(mRankType) + "_openning_out", true);
		}

		/// <summary>
		/// Switches on the stored mRankType; every caller here passes that same field. A rank not
		/// listed yields an empty prefix, giving names such as "_idle".
		/// </summary>
		private string GetAnimNamePrefixByRankType(ERankType aRankType)
		{
			switch (mRankType)
			{
				case ERankType.NOVICE:
					return "begginer";
				case ERankType.BRONZE:
					return "bronze";
				case ERankType.SILVER:
					return "silver";
				case ERankType.GOLD:
					return "gold";
				case ERankType.PLATINUM:
					return "platinum";
				case ERankType.SELROFEN:
					return "selrofen";
			}

			return string.Empty;
		}
	}
}
