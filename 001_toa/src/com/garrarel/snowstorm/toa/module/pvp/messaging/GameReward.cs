/*
 * Message describing a game's outcome as before-and-after pairs for xp, level, rating and rank,
 * plus currency totals and per-item currency lists, won card template ids, and created or updated
 * TransportEntity values.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.snowstorm.toa.module.pvp.messaging
{
    public class GameReward
    {
        public long xpBefore;
        public long xpAfter;
        public int levelBefore;
        public int levelAfter;
        public double ratingBefore;
        public double ratingAfter;
        public int rankBefore;
        public int rankAfter;
        public int newBestRankObtained;
        public long selrofenRankBefore;
        public long selrofenRankAfter;
        public long hardCurrencyWonFromDailyQuest;
        public long hardCurrencyWonFromNewBestRank;
        public List<int> hardCurrency;
        public long softCurrencyWon;
        public List<int> softCurrency;
        public List<string> lootIdList;
        public List<string> cardTemplateIdListWon;
        public List<TransportEntity> cardListCreated;
        public List<TransportEntity> otherEntitiesUpdated;
    }
}
