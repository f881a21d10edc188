/*
 * Loads a two-item census and its templates through an in-memory JSON loader. It then checks that
 * the template it finds is filled in, nested list and enum values included, and registered with
 * TemplateManager. MemoryJsonLoader answers each request at once from its Files map and passes
 * null for any key it lacks, so the asserts can follow the load calls without stepping a frame.
 * The census item that has no path is expected to come back null and to make the overall load
 * report false, while the other item still loads.
 */
using System;
using System.Collections.Generic;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using Xunit;

namespace Toa.Tests.Core
{
    public enum Faction { Nature, Undead }

    [Serializable]
    public class DeckUnlock : Template
    {
        public int level;
        public Faction faction;
    }

    [Serializable]
    public class DeckSettings : Template
    {
        public int maxCards;
        public List<DeckUnlock> unlocks;
    }

    public class MemoryJsonLoader : JSONLoader
    {
        /// <summary>
        /// Keys are full resolved paths. The test writes them with the "cdn/" prefix that it
        /// expects Resolve to add to the relative paths requested, given the base passed to the
        /// constructor.
        /// </summary>
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        public MemoryJsonLoader() : base("cdn")
        {
        }

        public override void Load(string relativePath, Action<string> onLoaded)
        {
            string text;
            // The callback runs synchronously inside Load, and an absent key yields null rather
            // than an exception.
            onLoaded(Files.TryGetValue(Resolve(relativePath), out text) ? text : null);
        }
    }

    [Collection("MainDriver")]
    public class TemplateTests
    {
        [Fact]
        public void CensusTemplatesAreLoadedOntoTheirClassesWithNestedLists()
        {
            // Registers this assembly's types so the census className
            // "Toa.Tests.Core.DeckSettings" can be resolved to DeckSettings.
            TypeRegistry.RegisterAssembly(typeof(TemplateTests).Assembly);
            var loader = new MemoryJsonLoader();
            loader.Files["cdn/versioning/V3/census.json"] =
                "{\"version\":3,\"items\":[{\"id\":\"deck\",\"version\":3,\"censusItemType\":\"TEMPLATE\",\"className\":\"Toa.Tests.Core.DeckSettings\",\"path\":\"templates/deck.json\"}," +
                "{\"id\":\"missing\",\"version\":1,\"censusItemType\":\"TEMPLATE\",\"className\":\"Toa.Tests.Core.DeckSettings\"}]}";
            // The second unlock gives its faction as the number 0, which maps to Faction.Nature,
            // the enum's first member; the first unlock gives it by the name "Undead".
            loader.Files["cdn/templates/deck.json"] =
                "{\"Name\":\"Deck\",\"maxCards\":30,\"unlocks\":[{\"Id\":\"u1\",\"level\":2,\"faction\":\"Undead\"},{\"Id\":\"u2\",\"level\":5,\"faction\":0}]}";

            bool? censusLoaded = null, allLoaded = null;
            var perItem = new Dictionary<string, Template>();
            CensusLoadingUtils.Load("versioning/V3/census.json", 3, loader, ok => censusLoaded = ok);
            // Loads every item now held by CensusCache, so the census load above must already have
            // completed. The last callback records each item's template under its id, null
            // included.
            new TemplateLoader(5, false).Load(CensusCache.Instance.Cache.Values, loader, ok => allLoaded = ok, (item, t) => perItem[item.Id] = t);

            Assert.True(censusLoaded);
            Assert.False(allLoaded);
            // "missing" has no path in the census JSON, and its entry is expected to hold no
            // template.
            Assert.Null(perItem["missing"]);
            var deck = TemplateManager.Instance.GetTemplate<DeckSettings>("deck");
            // The manager returns the very object the per-item callback received.
            Assert.Same(deck, perItem["deck"]);
            Assert.Equal(30, deck.maxCards);
            Assert.Equal("Deck", deck.Name);
            Assert.Equal(new[] { 2, 5 }, deck.unlocks.ConvertAll(u => u.level));
            Assert.Equal(new[] { Faction.Undead, Faction.Nature }, deck.unlocks.ConvertAll(u => u.faction));
            Assert.Contains(deck, TemplateManager.Instance.TemplateCache.GetByType<DeckSettings>());
        }
    }
}
