/*
 * Gives every ally of one family, except the owner, an attack speed buff while the owner lives.
 * When the owner is ready, it buffs the family members already present and listens for new spawns.
 * The family tag comes from SetFamily, which runs after Init. On death, it detaches and removes
 * buffs according to how many allies still carry TriggerAttackSpeedBoost.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.card.component.data;

namespace toa
{
	public class FamilyAttackSpeedBoost: EffectTrigger
	{
		private float mAttackSpeedBoost;
		private string mFamilyTag;

		public override void Init(Effect aEffectInfo) {
			// The stat is negated before it reaches the buff factory, so 0.2 becomes -0.2.
			mAttackSpeedBoost = -aEffectInfo.stat;
			mOwner.OnReady += OnActorReady;
			mOwner.Health.OnAfterDeath += OnActorDeath;
		}
		
		public void SetFamily(EFamily aFamily) {
			mFamilyTag = aFamily.ToString();
		}

		private void OnActorDeath() {
			MonoSingleton<EventManager>.Instance.RemoveListener<Actor>(EGlobalEvent.OnSpawnActor, OnNewActorSpawn);
			mOwner.OnReady -= OnActorReady;
			mOwner.Health.OnAfterDeath -= OnActorDeath;
			// remove my boost tag and remove the attack speed boost buff on other
			mOwner.Tag.RemoveTag(Tags.TriggerAttackSpeedBoost);
			List<Actor> lTriggerActors = MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, Tags.TriggerAttackSpeedBoost);
			// If no tagged ally is left, every other ally with the buff tag loses the buff. If
			// exactly one is left, only that ally loses it. If more are left, only the owner's own
			// buff is removed.
			if (lTriggerActors.Count == 0) {
				List<Actor> lTargets = MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, ETagFilter.ALL, Tags.FamilyAttackSpeedBuff);
				for (int i = 0; i < lTargets.Count; ++i) {
					if (lTargets[i] != mOwner) {
						RemoveSpeedBoostBuff(lTargets[i]);
					}
				}
			}
			else if (lTriggerActors.Count == 1) {
				RemoveSpeedBoostBuff(lTriggerActors[0]);
			}
			else {
				RemoveSpeedBoostBuff(mOwner);
			}
		}

		private void OnActorReady() {
			MonoSingleton<EventManager>.Instance.AddListener<Actor>(EGlobalEvent.OnSpawnActor, OnNewActorSpawn);
			List<Actor> lAcotrList = MonoSingleton<Battleground>.Instance.GetActors(mOwner.PlayerSide, 
				ETagFilter.ALL, mFamilyTag);
			for (int i = 0; i < lAcotrList.Count; ++i) {
				if(lAcotrList[i] != mOwner) { // don't apply it to self
					AddSpeedBoostBuff(lAcotrList[i]);
				}
			}
		}

		private void OnNewActorSpawn(Actor aActor) {
			if (aActor.PlayerSide == mOwner.PlayerSide && aActor.Tag.HasTag(mFamilyTag) && aActor != mOwner) {
				AddSpeedBoostBuff(aActor);
			}
		}

		private void AddSpeedBoostBuff(Actor aActor) {
			if (aActor != null) {
				Buff lBuff = FactoryBuff.CreateFamilyAttackSpeedBoost(aActor, mAttackSpeedBoost);
				aActor.Buffs.Add(lBuff);
			}
		}
	
		private void RemoveSpeedBoostBuff(Actor aActor) {
			if (aActor != null) {
				aActor.Buffs.Remove(BuffFamilyBoostAttackSpeed.BuffID);
			}
		}


		/// <summary>
		/// Clean removes only the spawn listener, not the owner callbacks or the buffs already
		/// given.
		/// </summary>
		public override void Clean() {
			MonoSingleton<EventManager>.Instance.RemoveListener<Actor>(EGlobalEvent.OnSpawnActor, OnNewActorSpawn);
		}

	}
}
