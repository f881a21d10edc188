/*
 * Shows a card's XP progress during a fusion. SetLevel must run first: it stores the starting
 * level and XP and loads the rarity template. The XP needed at level L is expA·L²+expB·L+expC, and
 * SetLevel fills the base bar from it. AddXp and RemoveXp then move a running level and XP across
 * level boundaries and fill the fusion bar, which stays full once any level is gained. SetNormal
 * shows the total gain, counting each gained level as 100 percent.
 */
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.card.component.data;
using allalor.common.patterns;
using UnityEngine;

namespace toa
{
	public class FusionXpBar : MonoBehaviour
	{
		[SerializeField]
		ImageIgloo m_ProgressFusionXp;

		[SerializeField]
		TMPro.TextMeshProUGUI m_ProgressPercentText;

		[SerializeField]
		ImageIgloo m_ProgressXp;

		CardRarity mCardRarity;
		int mXpRequiredForNextLevel;
		float mPercent;

		int mInitialLevel = 1;
		int mCurrentLevel = 1;
		int mInitialXp;
		int mCurrentXp;

		int mXpWon;

		public int XpWon
		{
			get
			{
				return mXpWon;
			}
		}

		public void AddXp(int aXpWon)
		{
			mXpWon += aXpWon;

			// Example: requirement 100, current 80, gain 50. Since 130 > 100, the level is raised
			// and 30 carries over into the new requirement at XP 0. Because the test is strict,
			// landing exactly on the requirement stays at the same level with a percent of 1.
			while (aXpWon + mCurrentXp > mXpRequiredForNextLevel)
			{
				aXpWon -= mXpRequiredForNextLevel - mCurrentXp;

				mCurrentLevel++;
				mXpRequiredForNextLevel = mCardRarity.expA * (mCurrentLevel * mCurrentLevel) + (mCardRarity.expB * mCurrentLevel) + mCardRarity.expC;
				mCurrentXp = 0;
			}

			mCurrentXp += aXpWon;

			mPercent = (float)mCurrentXp / (float)mXpRequiredForNextLevel;

			if (m_ProgressFusionXp != null)
			{
				if (mCurrentLevel > mInitialLevel)
				{
					m_ProgressFusionXp.fillAmount = 1.0f;
				}
				else
				{
					m_ProgressFusionXp.fillAmount = mPercent;
				}
			}
		}

		public void Awake()
		{
			m_ProgressXp.fillAmount = 0.0f;
			m_ProgressPercentText.text = "0%";

			if (m_ProgressFusionXp != null)
			{
				m_ProgressFusionXp.fillAmount = 0.0f;
			}
		}

		public void Clear()
		{
			if (m_ProgressFusionXp != null)
				m_ProgressFusionXp.fillAmount = 0.0f;
			m_ProgressXp.fillAmount = 0.0f;
			m_ProgressPercentText.text = "0%";
			mXpWon = 0;
		}

		public void ClearXp()
		{
			mXpWon = 0;

			// Resets the bar to the starting XP over the starting level's requirement. Current level
			// and XP return to their starting values.
			if (mCurrentLevel != mInitialLevel)
			{
				mCurrentLevel = mInitialLevel;
				mXpRequiredForNextLevel = mCardRarity.expA * (mCurrentLevel * mCurrentLevel) + (mCardRarity.expB * mCurrentLevel) + mCardRarity.expC;
			}
			mCurrentXp = mInitialXp;
			mPercent = (float)mInitialXp / (float)mXpRequiredForNextLevel;

			if (m_ProgressFusionXp != null)
				m_ProgressFusionXp.fillAmount = mPercent;
			m_ProgressPercentText.text = (mPercent * 100).ToString("0") + "%";
		}

		public void RemoveXp(int aXpLost)
		{
			mXpWon -= aXpLost;

			// Example: current 10, loss 25. The level drops, current becomes the lower level's
			// full requirement, and the remaining 15 is then subtracted from it.
			while (mCurrentXp - aXpLost < 0)
			{
				aXpLost -= mCurrentXp;

				mCurrentLevel--;
				mXpRequiredForNextLevel = mCardRarity.expA * (mCurrentLevel * mCurrentLevel) + (mCardRarity.expB * mCurrentLevel) + mCardRarity.expC;
				mCurrentXp = mXpRequiredForNextLevel;
			}

			mCurrentXp -= aXpLost;

			mPercent = (float)mCurrentXp / (float)mXpRequiredForNextLevel;

			if (m_ProgressFusionXp != null)
			{
				if (mCurrentLevel > mInitialLevel)
				{
					m_ProgressFusionXp.fillAmount = 1.0f;
				}
				else
				{
					m_ProgressFusionXp.fillAmount = mPercent;
				}
			}
		}

		public void SetLevel(int aLevel, int aCurrentXp, string aCardRarityId)
		{
			mInitialLevel = aLevel;
			mCurrentLevel = aLevel;
			mInitialXp = aCurrentXp;
			mCurrentXp = aCurrentXp;

			// An empty id leaves the template unchanged and uses a requirement of 1, so the fill
			// division is defined.
			if (string.Compare(aCardRarityId, string.Empty) != 0)
			{
				mCardRarity = TemplateManager.Instance.GetTemplate<CardRarity>(aCardRarityId);
				mXpRequiredForNextLevel =  mCardRarity.expA * (mCurrentLevel * mCurrentLevel) + (mCardRarity.expB * mCurrentLevel) + mCardRarity.expC;
			}
			else
			{
				mXpRequiredForNextLevel =  1;
			}

			// A requirement of zero or below gives an empty bar instead of dividing by it.
			if (mXpRequiredForNextLevel > 0)
			{
				m_ProgressXp.fillAmount = (float)aCurrentXp / (float)mXpRequiredForNextLevel;
			}
			else
			{
				m_ProgressXp.fillAmount = 0.0f;
			}

			m_ProgressPercentText.text = (m_ProgressXp.fillAmount * 100).ToString("0") + "%";

			if (m_ProgressFusionXp != null)
			{
				m_ProgressFusionXp.fillAmount = 0.0f;
			}
		}

		public void SetMaxed(int aNeededForMax)
		{
			m_ProgressPercentText.text = "Maxed";
		}

		public void SetNormal()
		{
			// Example: starting level 3, now level 4 at 0.25 of the bar, gives 100 + 25 = 125%.
			float aTotalPercent = (100 * (mCurrentLevel - mInitialLevel)) + (mPercent * 100);
			m_ProgressPercentText.text = (aTotalPercent).ToString("0") + "%";
		}
	}
}
