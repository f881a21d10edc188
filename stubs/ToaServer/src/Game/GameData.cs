// Stand-in for the game's server: its game data (the census built from the template folder, the templates loaded
// through the project's own loaders, and typed look-ups for the rules).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.currency.configuration;
using com.garrarel.snowstorm.toa.module.deck.configuration;
using com.garrarel.snowstorm.toa.module.energy.configuration;
using com.garrarel.snowstorm.toa.module.gacha.configuration;
using com.garrarel.snowstorm.toa.module.game.configuration;
using com.garrarel.snowstorm.toa.module.inventory.configuration;
using com.garrarel.snowstorm.toa.module.player.configuration;
using com.garrarel.snowstorm.toa.module.pvp.configuration;
using com.garrarel.snowstorm.toa.module.tutorial.configuration;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;

namespace ToaServer.Game
{
    /// <summary>Reads CDN files from the data folder, calling back at once.</summary>
    public class FileJsonLoader : JSONLoader
    {
        public FileJsonLoader(string basePath) : base(basePath)
        {
        }

        /// <summary>A path answered with <see cref="OverrideText" /> instead of the file (the census just built).</summary>
        public string Override;
        public string OverrideText;

        public override void Load(string relativePath, Action<string> onLoaded)
        {
            if (Override != null && relativePath == Override)
            {
                onLoaded(OverrideText);
                return;
            }
            var file = Resolve(relativePath);
            onLoaded(File.Exists(file) ? File.ReadAllText(file) : null);
        }
    }

    /// <summary>
    /// The server's view of the game data: `cdn/templates/&lt;Full.Class.Name&gt;/&lt;id&gt;.json` files, listed in a
    /// census written at start to `cdn/versioning/V&lt;version&gt;/&lt;censusName&gt;`, and loaded into the shared
    /// TemplateManager with CensusLoadingUtils and TemplateLoader (what the client does over HTTP).
    /// </summary>
    public class GameData
    {
        public int TemplateCount { get; private set; }

        /// <summary>Templates that failed to load (bad JSON or unknown class), by census id.</summary>
        public readonly List<string> Failed = new List<string>();

        /// <summary>Builds and writes the census, then loads every template it names.</summary>
        public static GameData Load(string dataPath, DataSettings settings, Action<string> log)
        {
            var data = new GameData();
            var cdn = Path.Combine(dataPath, "cdn");
            var censusRelative = "versioning/V" + settings.Version + "/" + settings.CensusName;
            var census = BuildCensus(cdn, settings.Version);
            var censusFile = Path.Combine(cdn, censusRelative);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(censusFile));
                if (!File.Exists(censusFile) || File.ReadAllText(censusFile) != census)
                {
                    File.WriteAllText(censusFile, census);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                log(string.Format("Game data: the census could not be written to '{0}' ({1}); clients will not find it.", censusFile, e.Message));
            }

            var loader = new FileJsonLoader(cdn) { Override = censusRelative, OverrideText = census };
            bool censusLoaded = false;
            CensusLoadingUtils.Load(censusRelative, settings.Version, loader, ok => censusLoaded = ok);
            if (!censusLoaded)
            {
                throw new InvalidOperationException("The census built from '" + cdn + "' could not be read.");
            }
            List<CensusItem> items;
            lock (CensusCache.Instance.Cache)
            {
                items = CensusCache.Instance.Cache.Values.Where(i => i.CensusItemType == "TEMPLATE").ToList();
            }
            new TemplateLoader(1, true).Load(items, loader, ok => { }, (item, template) =>
            {
                if (template == null)
                {
                    data.Failed.Add(item.Id);
                }
                else
                {
                    data.TemplateCount++;
                }
            });
            log(string.Format("Game data: {0} templates loaded, {1} failed{2}", data.TemplateCount, data.Failed.Count,
                data.Failed.Count > 0 ? " (" + string.Join(", ", data.Failed) + ")" : string.Empty));
            return data;
        }

        /// <summary>
        /// The census of `cdn/templates/&lt;class&gt;/&lt;id&gt;.json`: one TEMPLATE item per file, id = the file's "Id"
        /// when it has one, else its name without .json.
        /// </summary>
        public static string BuildCensus(string cdnPath, int version)
        {
            var items = new JsonArray();
            var templates = Path.Combine(cdnPath, "templates");
            if (Directory.Exists(templates))
            {
                foreach (var classFolder in Directory.GetDirectories(templates).OrderBy(d => d, StringComparer.Ordinal))
                {
                    var className = Path.GetFileName(classFolder);
                    foreach (var file in Directory.GetFiles(classFolder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var id = Path.GetFileNameWithoutExtension(file);
                        try
                        {
                            var node = JsonNode.Parse(File.ReadAllText(file)) as JsonObject;
                            JsonNode idNode;
                            if (node != null && node.TryGetPropertyValue("Id", out idNode) && idNode != null && idNode.GetValueKind() == JsonValueKind.String)
                            {
                                id = idNode.GetValue<string>();
                            }
                        }
                        catch (JsonException)
                        {
                            // Listed anyway: the loader reports the bad file.
                        }
                        items.Add(new JsonObject
                        {
                            ["id"] = id,
                            ["version"] = version,
                            ["censusItemType"] = "TEMPLATE",
                            ["className"] = className,
                            ["path"] = "templates/" + className + "/" + Path.GetFileName(file),
                            ["archived"] = false
                        });
                    }
                }
            }
            var census = new JsonObject { ["version"] = version, ["items"] = items };
            return census.ToJsonString(new JsonSerializerOptions { WriteIndented = true }) + "\n";
        }

        // Typed look-ups; configurations are the first template of their type (as ParameterManager reads them).

        public static T Get<T>(string id) where T : Template
        {
            return TemplateManager.Instance.GetTemplate<T>(id);
        }

        public static List<T> All<T>() where T : Template
        {
            return TemplateManager.Instance.TemplateCache.GetByType<T>().OrderBy(t => t.Id, StringComparer.Ordinal).ToList();
        }

        public static T Config<T>() where T : Template, new()
        {
            var all = All<T>();
            return all.Count > 0 ? all[0] : new T();
        }

        public static PlayerConfiguration Player { get { return Config<PlayerConfiguration>(); } }
        public static CurrencyConfiguration Currency { get { return Config<CurrencyConfiguration>(); } }
        public static EnergyConfiguration Energy { get { return Config<EnergyConfiguration>(); } }
        public static DeckConfiguration Deck { get { return Config<DeckConfiguration>(); } }
        public static PvpConfiguration Pvp { get { return Config<PvpConfiguration>(); } }
        public static GachaConfiguration Gacha { get { return Config<GachaConfiguration>(); } }
        public static InventoryConfiguration Inventory { get { return Config<InventoryConfiguration>(); } }
        public static TutorialConfiguration Tutorial { get { return Config<TutorialConfiguration>(); } }
        public static SpinConfiguration Spin { get { return Config<SpinConfiguration>(); } }

        /// <summary>xpToReachNextLevel of that level; 0 at or past maxLevel or when no entry has it (as ParameterManager).</summary>
        public static long XpToNextLevel(int level)
        {
            var config = Player;
            if (level >= config.maxLevel || config.playerLevelList == null)
            {
                return 0;
            }
            var entry = config.playerLevelList.FirstOrDefault(l => l != null && l.level == level);
            return entry != null ? entry.xpToReachNextLevel : 0;
        }

        /// <summary>The ranks of PvpConfiguration.eloRankList that exist, lowest scoreToReach first.</summary>
        public static List<EloRank> Ranks()
        {
            var list = Pvp.eloRankList ?? new List<string>();
            return list.Select(Get<EloRank>).Where(r => r != null).OrderBy(r => r.scoreToReach).ToList();
        }

        /// <summary>The first listed EloRank of that rank number (as ParameterManager.GetPvpRank), or null.</summary>
        public static EloRank Rank(int rank)
        {
            return (Pvp.eloRankList ?? new List<string>()).Select(Get<EloRank>).FirstOrDefault(r => r != null && r.rank == rank);
        }

        /// <summary>The CardRarity of a card (TCard.rarity holds its id, or its name).</summary>
        public static CardRarity RarityOf(TCard card)
        {
            if (card == null)
            {
                return null;
            }
            return Get<CardRarity>(card.rarity) ?? All<CardRarity>().FirstOrDefault(r => string.Equals(r.Name, card.rarity, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>ERarity value of a card: its CardRarity's Name read as STARTER/COMMON/RARE/EPIC/LEGENDARY (else COMMON).</summary>
        public static int RarityValue(TCard card)
        {
            var rarity = RarityOf(card);
            ERarity value;
            if (rarity != null && !string.IsNullOrEmpty(rarity.Name) && Enum.TryParse(rarity.Name.Trim(), true, out value))
            {
                return (int)value;
            }
            return (int)ERarity.COMMON;
        }
    }
}
