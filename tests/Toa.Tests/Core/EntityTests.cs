/*
 * Checks that the prefab manager's Reconstruct returns and updates an entity already in the entity
 * cache, on a first and on a repeated call with the same id, and that TransportEntity.Instantiate
 * turns the entity back into transport form. The cache and prefab manager are shared singletons,
 * and the cache Put must come before Reconstruct for the same instance to be returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.entitysystem.entity.collection;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.prefab;
using Xunit;

namespace Toa.Tests.Core
{
    [DataComponent]
    public class DWallet
    {
        public int gold;
    }

    public class CWallet
    {
        [DataComponentPart]
        public DWallet dWallet;
    }

    /// <summary>A bare entity holding one component, for what the entity system does with any entity.</summary>
    public class WalletEntity : IEntity
    {
        public readonly CWallet Wallet = new CWallet();
        public EntityId Id { get; set; }
        public EntityId OwnerId { get; set; }
        public EntityId ParentId { get; set; }
        public string TemplateId { get; set; }
        public string PrefabName { get; set; }
        /// <summary>
        /// A new list on each get, but it always holds the same Wallet, so changes made through it
        /// reach this entity.
        /// </summary>
        public List<object> Components { get { return new List<object> { Wallet }; } }
        public void OnSerialization() { }
        public T GetComponentByType<T>() where T : class { return Components.OfType<T>().FirstOrDefault(); }
        public bool HasComponent(Type type, bool strictType) { return Components.Any(type.IsInstanceOfType); }
    }

    /// <summary>
    /// xUnit runs tests of one collection one after another, which matters with the shared
    /// singleton instances used here.
    /// </summary>
    [Collection("MainDriver")]
    public class EntityTests
    {
        [Fact]
        public void SecondReconstructOfTheSameEntityUpdatesIt()
        {
            var entity = new WalletEntity { Id = new EntityId(DefaultCollection.Instance) };
            EntityCache.Instance.Put(entity);
            var sent = new TransportEntity { id = entity.Id, templateId = "wallet", prefabName = "Wallet", dataComponents = new List<object> { new DWallet { gold = 5 } } };

            Assert.Same(entity, PrefabManager.Instance.Reconstruct(sent));
            Assert.Equal(5, entity.Wallet.dWallet.gold);
            Assert.Equal("wallet", entity.TemplateId);

            // Same id, new gold value: the second call must update the cached entity's component.
            sent.dataComponents = new List<object> { new DWallet { gold = 12 } };
            Assert.Same(entity, PrefabManager.Instance.Reconstruct(sent));
            Assert.Equal(12, entity.Wallet.dWallet.gold);
            Assert.Same(entity, EntityCache.Instance.Get(sent.id));

            var back = TransportEntity.Instantiate(entity);
            Assert.Equal(entity.Id, back.id);
            Assert.Equal(12, Assert.IsType<DWallet>(Assert.Single(back.dataComponents)).gold);
        }
    }
}
