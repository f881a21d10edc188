/*
 * Gives every other allied actor that carries a chosen family tag a damage buff worth the effect's
 * stat while its owner lives. Init reads the stat, tags the owner and hooks its ready and death
 * events. SetFamily must run before the owner becomes ready, since both the ready handler and the
 * spawn listener filter on that tag. The ready handler buffs current allies and then listens for
 * new spawns. The death handler undoes the hooks and removes buffs.
 */
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class FamilyDamageBoost : EffectTrigger
    {
        private List<Actor> mBoostedActors;
        private float mDamageBoost;

        private string mFamilyTag;

        public FamilyDamageBoost()
        {
            
        }

        public override void Init(Effect aEffectInfo)
        {
            mDamageBoost = aEffectInfo.stat;
            
            // This tag marks the owner as a boost source, so OnActorDeath can count the sources
            // that remain.
            mOwner.Tag.AddTag(Tags.TriggerDamageBoost);
            mOwner.OnReady += OnActorReady;
            mOwner.Health.OnAfterDeath += OnActorDeath;
        }

        public void SetFamily(EFamily aFamily)
        {
            mFamilyTag = aFamily.ToString();
        }

        private void OnActorDeath()
        {
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor>(EGlobalEvent.OnSpawnActor,
                OnNewActorSpawn);
            mOwner.OnReady -= OnActorReady;
            mOwner.Health.OnAfterDeath -= OnActorDeath;
            // The owner's tag goes before the count below, so the owner is not counted as a
            // remaining source.
            mOwner.Tag.RemoveTag(Tags.TriggerDamageBoost);
            
            List<Actor> otherActors =
                MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, Tags.TriggerDamageBoost);
            // With no source left, every buffed ally except the owner loses its buff. With one
            // source left, only that actor does. With more, only the owner does.
            if (otherActors.Count == 0)
            {
                List<Actor> buffedActors =
                     MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, Tags.FamilyDamageBuff);
                for (int i = 0; i < buffedActors.Count; i++)
                {
                    if (buffedActors[i] != mOwner)
                    {
                        RemoveDamageBuff(buffedActors[i]);
                    }
                }
                
            }
            else if(otherActors.Count == 1)
            {
                RemoveDamageBuff(otherActors[0]);
            }
            else
            {
                RemoveDamageBuff(mOwner);
            }
            
        }
        
        private void OnActorReady()
        {
            MonoSingleton<EventManager>.Instance.AddListener<Actor>(EGlobalEvent.OnSpawnActor,
                OnNewActorSpawn);
            
            List<Actor> alliedMonsters =
                MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, mFamilyTag);
            for (int i = 0; i < alliedMonsters.Count; i++)
            {
                if (alliedMonsters[i] != mOwner)
                {
                    AddDamageBuff(alliedMonsters[i]);
                }
            }
        }


        private void OnNewActorSpawn(Actor aActor)
        {
            // The owner is excluded, so it never buffs itself.
            if (aActor.PlayerSide == mOwner.PlayerSide && aActor.Tag.HasTag(mFamilyTag) && aActor != mOwner)
            {
                AddDamageBuff(aActor);
            }
        }

        private void AddDamageBuff(Actor aActor)
        {
            if (aActor != null)
            {
                // There is no check for an existing buff, so each call adds another one.
                Buff newBuff = FactoryBuff.CreateFamilyDamageBoost(aActor, mDamageBoost);
                aActor.Buffs.Add(newBuff);
            }
        }

        private void RemoveDamageBuff(Actor aActor)
        {
            if (aActor != null)
            {
                // The buff is removed by its ID rather than by instance.
                aActor.Buffs.Remove(BuffFamilyBoostDamage.BuffID);
            }
        }

        public override void Clean()
        {
            // Only the spawn listener is removed here; the owner's ready and death hooks stay
            // attached.
            MonoSingleton<EventManager>.Instance.RemoveListener<Actor>(EGlobalEvent.OnSpawnActor,
                OnNewActorSpawn);
        }
    }
}
