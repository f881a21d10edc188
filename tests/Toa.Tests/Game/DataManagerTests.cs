/*
 * Builds the scene DataManager needs and checks that its Load sends each module's RPC and calls
 * back exactly once, after every reply has arrived. The static constructor writes a view census
 * and one prefab per row of Prefabs into a temporary folder. It also puts the card template that
 * Card entities name into TemplateManager's cache. Each test's constructor points Resources at
 * that folder, unloads any census already loaded, registers DataManager's assembly and marks the
 * ConnectionManager connected. It then creates the LoopbackDriver before registering the modules,
 * and Dispose restores the root and unloads the census again. Replies are matched to requests by
 * sequence id, so a test may answer in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using allalor.common.typeregistry;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.collection;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.currency.component;
using com.garrarel.snowstorm.toa.module.currency.component.collection;
using com.garrarel.snowstorm.toa.module.currency.component.data;
using com.garrarel.snowstorm.toa.module.energy.component;
using com.garrarel.snowstorm.toa.module.energy.component.collection;
using com.garrarel.snowstorm.toa.module.energy.component.data;
using com.garrarel.snowstorm.toa.module.pvp.component;
using com.garrarel.snowstorm.toa.module.pvp.component.collection;
using com.garrarel.snowstorm.toa.module.pvp.component.data;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.tutorial.component;
using com.garrarel.snowstorm.toa.module.tutorial.component.collection;
using com.garrarel.snowstorm.toa.module.tutorial.component.data;
using com.garrarel.snowstorm.unity.component;
using UnityEngine;
using UnityEngine.Snowstorm;
using Xunit;

namespace Toa.Tests.Game
{
    /// <summary>
    /// DataManager on the Unity stand-in, joined as the game joins it: the modules it registers send
    /// their RPCs to a LoopbackDriver, and the entities come from prefab descriptions through the
    /// PrefabManager.
    /// </summary>
    [Collection("MainDriver")]
    public class DataManagerTests : IDisposable
    {
        /// <summary>
        /// A GUID suffix keeps the folder unique to each run.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "toa-game-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Prefab name, entity component, collection of the entities the tests build.
        /// </summary>
        private static readonly (string, Type, Type)[] Prefabs =
        {
            ("Card", typeof(CCard), typeof(CardCollection)),
            ("Currency", typeof(CCurrency), typeof(CurrencyCollection)),
            ("Energy", typeof(CEnergy), typeof(EnergyCollection)),
            ("Tutorial", typeof(CTutorial), typeof(TutorialCollection)),
            ("PvpStats", typeof(CPvpStats), typeof(PvpCollection)),
        };

        private readonly string mPreviousRoot;
        private readonly LoopbackDriver mDriver;

        static DataManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(Root, "Prefabs"));
            // Keys and values are built from the same array in the same order, so each name sits
            // at the index of its path; for "Card" the key is "Card" and the value "Prefabs/Card".
            File.WriteAllText(Path.Combine(Root, "SnowstormViewCensus.json"),
                "{\"type\":\"UnityEngine.Snowstorm.SnowstormViewCensus\",\"fields\":{\"keys\":[" +
                string.Join(",", Prefabs.Select(p => "\"" + p.Item1 + "\"")) + "],\"values\":[" +
                string.Join(",", Prefabs.Select(p => "\"Prefabs/" + p.Item1 + "\"")) + "]}}");
            foreach ((string name, Type component, Type collection) in Prefabs)
            {
                // Each prefab holds a SnowstormView naming its collection class and prefab name,
                // plus the entity component; for Card these are CardCollection's full name and a
                // CCard.
                File.WriteAllText(Path.Combine(Root, "Prefabs", name + ".json"),
                    "{\"name\":\"" + name + "\",\"components\":[{\"type\":\"UnityEngine.SnowstormView\",\"fields\":{\"collectionCName\":\"" +
                    collection.FullName + "\",\"prefabName\":\"" + name + "\"}},{\"type\":\"" + component.FullName + "\"}]}");
            }

            TemplateCache templates = TemplateManager.Instance.TemplateCache;
            // "card.wolf" is the templateId that Card() sets on every card entity it builds.
            templates.Put(new TCard { Id = "card.wolf", Name = "Wolf", rarity = "rarity.rare" });
        }

        /// <summary>
        /// A clean scene on this class's Resources, the Snowstorm engine, a connected
        /// ConnectionManager (as after its handshake) with the LoopbackDriver as main driver, and
        /// DataManager's modules registered.
        /// </summary>
        public DataManagerTests()
        {
            mPreviousRoot = Resources.RootPath;
            Resources.RootPath = Root;
            HostLoop.Reset();
            // Run before anything reads the census, so this class's census file is loaded rather
            // than one kept from an earlier root.
            ForgetCensus();
            TypeRegistry.RegisterAssembly(typeof(DataManager).Assembly);
            new GameObject("Snowstorm").AddComponent<SnowstormUpdater>();

            GameObject connection = new GameObject("ConnectionManager");
            connection.AddComponent<CommunicationUpdaterScript>();
            connection.AddComponent<CommunicationAFKHandler>();
            toa.ConnectionHandler handler = connection.AddComponent<ConnectionManager>().ConnectionHandler;
            // No handshake is run: the connection is marked up as OnConnectionSuccessEvent does.
            typeof(toa.ConnectionHandler).GetField("mConnected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(handler, true);

            // Created before RegisterModules, so it is in place when the modules' RPCs go out
            // during Load.
            mDriver = new LoopbackDriver();
            DataManager.Instance.RegisterModules();
        }

        public void Dispose()
        {
            HostLoop.Reset();
            ForgetCensus();
            Resources.RootPath = mPreviousRoot;
        }

        [Fact]
        public void LoadCallsBackOnceOnlyWhenTheLastModuleReportsLoaded()
        {
            int calls = 0;
            // Load sends its requests before it returns: they are read from mDriver.Sent right
            // after, with no frame stepped.
            DataManager.Instance.Load(() => calls++);

            Dictionary<string, object> replies = new Dictionary<string, object>
            {
                { "LoadCardList", new List<TransportEntity> { Card(2, 1) } },
                { "LoadDeckList", new List<TransportEntity>() },
                { "LoadCurrencyList", new List<TransportEntity> { Currency(ECurrency.SOFT, 100) } },
                { "LoadEnergy", Entity("Energy", EnergyCollection.Instance, new DEnergy { quantity = 5 }) },
                { "LoadTrainerList", new List<TransportEntity>() },
                { "GetTutorialProgression", Entity("Tutorial", TutorialCollection.Instance, new DTutorial { currentStep = 3 }) },
                { "LoadPvpStats", Entity("PvpStats", PvpCollection.Instance, new DPvpStats { rank = 2 }) },
                { "CheckExistingGame", new GameReward() },
            };
            // Pairs each request's procedure name with its sequence id, which Reply needs to route
            // a response back to it.
            var sent = mDriver.Sent.Select(m => (Name: ((RemoteProcedureRequest)m.Request).procedureName, m.SequenceId)).ToList();
            // Compared as sorted sequences, so send order does not matter, but each expected
            // procedure must be sent exactly once and nothing else.
            Assert.Equal(replies.Keys.OrderBy(k => k), sent.Select(m => m.Name).OrderBy(k => k));

            // Last sent first, so the last reply is the first module's.
            foreach (var request in Enumerable.Reverse(sent))
            {
                HostLoop.Step(0.1f);
                // Checked before each reply, so the callback must not have fired after any earlier
                // reply.
                Assert.Equal(0, calls);
                mDriver.Reply(new RemoteProcedureResponse { result = replies[request.Name] }, request.SequenceId);
            }
            // Two more frames after the last reply, after which the callback is expected to have
            // fired exactly once.
            HostLoop.Step(0.1f);
            HostLoop.Step(0.1f);

            Assert.Equal(1, calls);
            // The card reply held one entity with quantity 2, and Single also checks that no other
            // card was added.
            Assert.Equal(2, Assert.Single(DataManager.Instance.GetAllCards()).Quantity);
            Assert.Equal(100, DataManager.Instance.GetCurrencyAmount(ECurrency.SOFT));
            Assert.Equal(5, DataManager.Instance.GetEnergyAmount());
            Assert.Equal(3, DataManager.Instance.GetTutorialStep());
        }

        private static TransportEntity Card(int quantity, int level)
        {
            // An empty deckList leaves the card in no deck.
            TransportEntity card = Entity("Card", CardCollection.Instance, new DCard { quantity = quantity, level = level, deckList = new List<EntityId>() });
            card.templateId = "card.wolf";
            return card;
        }

        private static TransportEntity Currency(ECurrency type, long quantity)
        {
            // allTimeQuantity is given the same value as quantity.
            return Entity("Currency", CurrencyCollection.Instance, new DCurrency { type = (int)type, quantity = quantity, allTimeQuantity = quantity });
        }

        private static TransportEntity Entity(string prefabName, IDatabaseCollection collection, object data)
        {
            // The id is created for the given collection, and prefabName picks the prefab written
            // above, whose SnowstormView names the same collection.
            return new TransportEntity { id = new EntityId(collection), prefabName = prefabName, dataComponents = new List<object> { data } };
        }

        /// <summary>
        /// The census asset is kept once loaded: unload it so the next use reads the current
        /// Resources root's.
        /// </summary>
        private static void ForgetCensus()
        {
            // DestroyImmediate acts at once rather than at frame end, so the asset is gone before
            // the constructor's next steps run.
            UnityEngine.Object.DestroyImmediate(SnowstormViewCensus.Instance);
        }
    }
}
