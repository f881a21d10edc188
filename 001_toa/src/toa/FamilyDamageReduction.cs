/*
 * Gives a damage-reduction buff to same-side actors that carry a family tag while the owning actor
 * is in play. Init stores the stat and its type and marks the owner with a trigger tag. Once the
 * owner is ready, current family members are buffed, and a global spawn listener buffs later
 * arrivals. On the owner's death the listeners and the tag are dropped, and buffs are withdrawn
 * according to how many other trigger carriers remain on that side. SetFamily has to run before
 * the owner is ready, since both searches filter on the tag it sets.
 */
using FrimaEngine;

namespace toa
{
	public class FamilyDamageReduction : EffectTrigger
	{
		private float             mDamageReduction;
		private EStatType         mType;
		private string            mFamilyTag;

		public FamilyDamageReduction()
		{

		}

		public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
		{
			mType = (EStatType)aEffectInfo.statType;
			mDamageReduction = aEffectInfo.stat;
			mOwner.Tag.AddTag(Tags.TriggerDamageReductionBoost);
			mOwner.OnReady += OnActorReady;
			mOwner.Health.OnAfterDeath += OnActorDeath;
		}

		public void SetFamily(EFamily aFamily)
		{
			mFamilyTag = aFamily.ToString();
		}

		private void OnActorDeath()
		{
			MonoSingleton<EventManager>.Instance.RemoveListener<Actor>(EGlobalEvent.OnSpawnActor, OnNewActorSpawn);
			mOwner.OnReady -= OnActorReady;
			mOwner.Health.OnAfterDeath -= OnActorDeath;
			mOwner.Tag.RemoveTag(Tags.TriggerDamageReductionBoost);
		
			// The owner's trigger tag was removed just above, so this finds only the other actors
			// still carrying it.
			System.Collections.Generic.List<Actor> tTriggers = MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, Tags.TriggerDamageReductionBoost);
			// With no other source left, every actor tagged with the buff except the owner loses
			// it.
			if (tTriggers.Count == 0)
			{
				System.Collections.Generic.List<Actor> tBuffed = MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, Tags.FamilyDamageReductionBuff);
				for (int i = 0; i < tBuffed.Count; ++i)
				{
					if (tBuffed[i] != mOwner)
					{
						RemoveDamageReductionBuff(tBuffed[i]);	
					}
				}
			}
			else if (tTriggers.Count == 1)
			{
				// With exactly one other carrier, only that carrier loses a buff; with more, the
				// owner's own buff is removed instead.
				RemoveDamageReductionBuff(tTriggers[0]);
			}
			else
			{
				RemoveDamageReductionBuff(mOwner);
			}
		}

		private void OnActorReady()
		{
			MonoSingleton<EventManager>.Instance.AddListener<Actor>(EGlobalEvent.OnSpawnActor, OnNewActorSpawn);
			System.Collections.Generic.List<Actor> tActors = MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, mFamilyTag);
			for (int i = 0; i < tActors.Count; ++i)
			{
				if (tActors[i] != mOwner)
				{
					AddDamageReductionBuff(tActors[i]);
				}
			}
		}

		private void OnNewActorSpawn(Actor aActor)
		{
			if (aActor.PlayerSide == mOwner.PlayerSide && aActor.Tag.HasTag(mFamilyTag) && aActor != mOwner)
			{
				AddDamageReductionBuff(aActor);
			}
		}


		private void AddDamageReductionBuff(Actor aActor)
		{
			if (aActor != null)
			{
				Buff tBuff = FactoryBuff.CreateFamilyDamageReductionBoost(aActor, mType, mDamageReduction);
				aActor.Buffs.Add(tBuff);
			}
		}

		private void RemoveDamageReductionBuff(Actor aActor)
		{
			if (aActor != null)
			{
				aActor.Buffs.Remove(BuffFamilyBoostDamageReduction.BuffID);
			}
		}


		/// <summary>
		/// Only the spawn listener is dropped here; the ready and death handlers stay attached.
		/// </summary>
		public override void Clean()
		{
			MonoSingleton<EventManager>.Instance.RemoveListener<Actor>(EGlobalEvent.OnSpawnActor, OnNewActorSpawn);
		}
	}
}
