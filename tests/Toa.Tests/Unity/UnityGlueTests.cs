/*
 * Exercises the Unity-side glue of the entity and RPC layers: rebuilding a sent entity as a view
 * from its prefab, saving and reloading a profile file, and the offline request queue that saves
 * pending RPCs and resends them. The static constructor writes a view census and a Purse prefab as
 * JSON under a per-run temp root, and points persistentDataPath and Resources at it. The instance
 * constructor, run anew by xUnit before each test, resets the host loop, adds the SnowstormUpdater
 * object, and registers this assembly's types. HostLoop.Step advances frames in place of a running
 * game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.unity.component;
using allalor.common.typeregistry;
using Snowstorm.AllalorEngine;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Unity
{
    /// <summary>
    /// The data carried in a TransportEntity's dataComponents; the test sends gold = 7 and expects
    /// it on the view.
    /// </summary>
    [DataComponent]
    public class DPurse
    {
        public int gold;
    }

    /// <summary>
    /// Only CPurse implements it, so the view lookup can check that the component appears exactly
    /// once.
    /// </summary>
    public interface IPurse
    {
    }

    /// <summary>
    /// Named in the Purse prefab by its full type name; its DataComponentPart field is the one
    /// filled from the sent DPurse.
    /// </summary>
    public class CPurse : MonoBehaviour, IPurse
    {
        [DataComponentPart]
        public DPurse dPurse;
    }

    [Collection("MainDriver")]
    public class UnityGlueTests
    {
        /// <summary>
        /// A GUID in the folder name keeps each test run's files apart from earlier runs.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "toa-tests-" + Guid.NewGuid().ToString("N"));

        static UnityGlueTests()
        {
            Application.persistentDataPath = Path.Combine(Root, "data");
            Resources.RootPath = Path.Combine(Root, "Resources");
            Directory.CreateDirectory(Path.Combine(Resources.RootPath, "Prefabs"));
            // The census maps the key Purse to Prefabs/Purse; the prefab holds a SnowstormView
            // naming DefaultCollection and the prefab Purse, plus a CPurse.
            File.WriteAllText(Path.Combine(Resources.RootPath, "SnowstormViewCensus.json"),
                "{\"type\":\"UnityEngine.Snowstorm.SnowstormViewCensus\",\"fields\":{\"keys\":[\"Purse\"],\"values\":[\"Prefabs/Purse\"]}}");
            File.WriteAllText(Path.Combine(Resources.RootPath, "Prefabs", "Purse.json"),
                "{\"name\":\"Purse\",\"components\":[{\"type\":\"UnityEngine.SnowstormView\",\"fields\":{\"collectionCName\":\"" +
                typeof(DefaultCollection).FullName + "\",\"prefabName\":\"Purse\"}},{\"type\":\"" + typeof(CPurse).FullName + "\"}]}");
        }

        public UnityGlueTests()
        {
            HostLoop.Reset();
            new GameObject("Snowstorm").AddComponent<SnowstormUpdater>();
            // This lets the CPurse type name written into the prefab JSON be resolved.
            TypeRegistry.RegisterAssembly(typeof(UnityGlueTests).Assembly);
        }

        [Fact]
        public void ReconstructBuildsTheViewFromItsPrefabAndFillsItsDataComponents()
        {
            var sent = new TransportEntity
            {
                id = new EntityId(DefaultCollection.Instance), templateId = "purse", prefabName = "Purse",
                dataComponents = new List<object> { new DPurse { gold = 7 } }
            };

            var view = Assert.IsType<SnowstormView>(PrefabManager.Instance.Reconstruct(sent));

            Assert.Equal(sent.id, view.Id);
            Assert.Equal("purse", view.TemplateId);
            Assert.Equal(7, view.GetComponent<CPurse>().dPurse.gold);
            Assert.Same(view.GetComponent<CPurse>(), Assert.Single(view.GetComponents<IPurse>()));
            Assert.Same(view, EntityCache.Instance.Get(sent.id));
            // The view sits two levels below an object named SnowstormData.
            Assert.Equal("SnowstormData", view.transform.parent.parent.name);
        }

        [Fact]
        public void ProfileSaveWritesAnEncryptedUserFileAndReadsItBack()
        {
            int saved = 41, loaded = 0, resets = 0;
            // The writer closure reads saved at the time of each save, so the second save writes
            // 42, not 41.
            ProfileManager.InstanceQuick.Register("wallet", (reader, version) => loaded = reader.ReadInt32(), writer => writer.Write(saved), () => resets++, 1, true);
            ProfileManager.Instance.SelectProfile("ada");
            ProfileManager.InstanceQuick.SaveDataToFile("wallet", true);
            saved = 42;
            ProfileManager.InstanceQuick.SaveDataToFile("wallet", true);

            // Loading after two saves must yield the latest value; loaded starts at 0 so any
            // successful read changes it.
            ProfileManager.InstanceQuick.LoadDataFromFile("wallet", true);

            Assert.Equal(42, loaded);
            var userFolder = Path.Combine(Application.persistentDataPath, "User", "ada");
            var files = Directory.GetFiles(userFolder);
            Assert.Contains(files, f => f.Contains("CopySave"));
            // A freshly made ProfileManager still lists the profile chosen above.
            Assert.Contains("ada", new ProfileManager().GetProfiles);
        }

        [Fact]
        public void OfflineRequestQueueSavesQueuedRequestsAndResendsThem()
        {
            // Records each request handed to it in Sent, standing in for a real connection.
            var driver = new LoopbackDriver();
            var holder = new GameObject("Offline");
            var queue = holder.AddComponent<OfflineRequestQueue>();
            // In this mode nothing is dequeued until a custom condition is added at the step after
            // AddCustomCondition.
            queue.dequeueMode = OfflineRequestQueue.DequeueMode.CustomCondition;
            HostLoop.Step(0.1f);
            queue.SelectProfile("bob");
            RPCManager.Instance.RPCRequestQueue.Enqueue(new RemoteProcedureRequest { procedureName = "SellCard", parameters = new List<object> { "c1", 2 } });
            HostLoop.Step(0.1f);
            // The step stores the enqueued request in the profile file, so the queue is no longer
            // dirty.
            Assert.False(RPCManager.Instance.RPCRequestQueue.IsDirty);

            // Emptying the queue and reloading the file shows the request comes back from disk.
            RPCManager.Instance.RPCRequestQueue.Clear();
            ProfileManager.InstanceQuick.LoadDataFromFile(queue.fileName, true);
            HostLoop.Step(0.1f);
            Assert.Equal("SellCard", Assert.Single(RPCManager.Instance.RPCRequestQueue.ToArray()).procedureName);

            queue.AddCustomCondition(() => true);
            HostLoop.Step(0.1f);

            var resent = Assert.IsType<RemoteProcedureRequest>(Assert.Single(driver.Sent).Request);
            Assert.Equal("SellCard", resent.procedureName);
            // The int 2 returns as the double 2.0 after the save and reload, and list equality
            // compares element by element.
            Assert.Equal(new List<object> { "c1", 2.0 }, resent.parameters);
            Assert.True(RPCManager.Instance.RPCRequestQueue.IsEmpty());
        }
    }
}
