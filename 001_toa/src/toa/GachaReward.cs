/*
 * Builds an ordered list of rewards from a game reward and walks it like an enumerator. The
 * constructor appends soft currency amounts, then hard currency amounts, then cards sorted by
 * rarity. It leaves the index before the first item, so MoveNext must succeed before GetCurrent is
 * called. Randomize shuffles the list in place.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.pvp.messaging;

namespace toa
{
	public class GachaReward
	{
		public List<TCard> CardList { get; private set; }

		int mIndex = 0;
		List<SReward> mRewardList;

		public GachaReward(GameReward aReward)
		{
			mRewardList = new List<SReward>();
			CardList = new List<TCard>();

			// Card templates are resolved in the order they were won, and CardList keeps that
			// order.
			for (int i = 0; i < aReward.cardTemplateIdListWon.Count; i++)
			{
				CardList.Add(DataManager.Instance.GetCardTemplate(aReward.cardTemplateIdListWon[i]));
			}

			FillCardFromList(aReward.softCurrency, ERewardType.CURRENCY_SOFT);
			FillCardFromList(aReward.hardCurrency, ERewardType.CURRENCY_HARD);

			FillCardFromList(CardList);

			mIndex = -1;
		}

		public SReward GetCurrent()
		{
			if (mIndex < mRewardList.Count)
			{
				return mRewardList[mIndex];
			}

			throw new Exception("End of list reached!");
		}

		/// <summary>
		/// Advances only if another item exists; at the end it returns false and the index stays on
		/// the last item.
		/// </summary>
		public bool MoveNext()
		{
			if (mIndex + 1 < mRewardList.Count)
			{
				mIndex++;
				return true;
			}

			return false;
		}

		public void Randomize()
		{
			// Moves each item to a randomly drawn slot from those remaining, producing a shuffle.
			// The current index is not reset.
			List<SReward> aNewList = new List<SReward>();

			aNewList.AddRange(mRewardList);
			mRewardList.Clear();

			System.Random aRand = new System.Random(DateTime.Now.Millisecond);
			int aIndex;

			while (aNewList.Count != 0)
			{
				aIndex = aRand.Next(aNewList.Count);

				mRewardList.Add(aNewList[aIndex]);
				aNewList.RemoveAt(aIndex);
			}
		}

		private void FillCardFromList(List<TCard> aCardTemplateList)
		{
			List<SReward> aRewardList = new List<SReward>();

			for (int i = 0; i < aCardTemplateList.Count; i++)
			{
				SReward aReward = new SReward();

				aReward.mCard = aCardTemplateList[i];
				aReward.mType = ERewardType.CARD;

				aReward.mCurrencyQuantity = 0;

				aRewardList.Add(aReward);
			}

			// Orders by ascending weight, so common cards come first. A name outside the four
			// known ones weighs -1 and sorts before them. List.Sort is not stable, so cards of
			// equal rarity may change order.
			aRewardList.Sort(
				delegate (SReward aRewardA, SReward aRewardB)
				{
					CardRarity aRarityA = DataManager.Instance.GetCardRarity(aRewardA.mCard.rarity);
					CardRarity aRarityB = DataManager.Instance.GetCardRarity(aRewardB.mCard.rarity);

					int aWeightA = GetRarityValue(aRarityA.Name);
					int aWeightB = GetRarityValue(aRarityB.Name);

					if (aWeightA > aWeightB ) return 1;
					if (aWeightA < aWeightB ) return -1;
					return 0;
				}
			);

			mRewardList.AddRange(aRewardList);
		}

		private void FillCardFromList(List<int> aCardList, ERewardType aType)
		{
			// Sorts the caller's list in place by ascending amount, and that order carries into
			// the reward list.
			aCardList.Sort();

			for (int i = 0; i < aCardList.Count; i++)
			{
				SReward aReward = new SReward();

				aReward.mCard = null;
				aReward.mType = aType;

				aReward.mCurrencyQuantity = aCardList[i];

				mRewardList.Add(aReward);
			}
		}

		private int GetRarityValue(string aName)
		{
			switch (aName.ToLower())
			{
				case "common": return 0;
				case "rare": return 1;
				case "epic": return 2;
				case "legendary": return 3;
			}

			return -1;
		}
	}
}
