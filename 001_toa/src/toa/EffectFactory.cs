/*
 * Builds the trigger for an effect from its name. mEffectLookup maps each known name to a trigger
 * class, which is created through its parameterless constructor, given its owner and initialised.
 * The family boost and reduction classes also get their family from mFamilyLookup. Several names
 * share one class and differ only in their effect data or family. Names missing from the map
 * return null, so callers must handle effects that have no trigger.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
namespace toa {
    public class EffectFactory {
        /// <summary>
        /// Two keys come from their classes' NAME constants, so the registration follows those
        /// constants.
        /// </summary>
        private static Dictionary<string, Type> mEffectLookup = new Dictionary<string, Type>() 
        { { "Effect_Selrofen_Infantry_03_IgnoreMelee", typeof(IgnoreMeleeTrigger) }, 
          { "Effect_Selrofen_Infantry_04_Kamikaze", typeof(KamikazeTrigger) }, 
          { SelrofenInfantry05DoubleDamageTrigger.NAME, typeof(SelrofenInfantry05DoubleDamageTrigger) },
          { "Effect_Selrofen_Flying_01_PrimateDamageBoost", typeof(FamilyDamageBoost) }, 
          { "Effect_Selrofen_Flying_02_IgnoreCreature", typeof(IgnoreMinionTrigger) }, 
          { "Effect_Selrofen_Ranged_03_Stun", typeof(StunTrigger) }, 
          { "Effect_Selrofen_Tank_03_PrimateDamageReduction", typeof(FamilyDamageReduction) }, 
          { "Effect_Hideout_Breakdown", typeof(HideoutBreakdownTrigger) },
          { "Effect_Nature_Infantry_04_BirdHitRateBoost", typeof(FamilyAttackSpeedBoost) }, 
          { "Effect_Nature_Infantry_05_HealOnDamage", typeof(HealOnDamageTrigger) }, 
          { "Effect_Nature_Ranged_03_MushroomDamageReduction", typeof(FamilyDamageReduction) }, 
          { "Effect_Nature_Tank_02_DeathAreaDamage", typeof(DeathAreaDamage) }, 
          { "Effect_Nature_Tank_02_DeathAreaPoison", typeof(DeathAreaPoison) }, 
          { "Effect_Nature_Tank_03_DeathPetrify", typeof(DeathPetrifyTrigger) }, 
          { "Effect_Undead_Flying_02_Slow", typeof(SlowTrigger) },
          { "Effect_Undead_Infantry_03_Kamikaze", typeof(UdIInf3KamikazeTrigger) }, 
          { DeathFreeze.NAME, typeof(DeathFreeze) }, 
          { "Effect_Undead_Ranged_02_DeepSeaDamageBoost", typeof(FamilyDamageBoost) }, 
          { "Effect_Undead_Ranged_03_BirdHitRateBoost", typeof(FamilyAttackSpeedBoost) }, 
          { "Effect_Undead_Ranged_04_SpawnSkeleton", typeof(UdRan4SpawnSkeletonTrigger) },
          { "Effect_Undead_Tank_03_DeathSpawnSkeleton", typeof(DeathSpawnSkeletonTrigger) }, 
          { "Effect_Undead_Trainer_Necromancer", typeof(SpawnSkeletonTrigger) }
		};

		/// <summary>
		/// Every name mapped to FamilyDamageBoost, FamilyDamageReduction or FamilyAttackSpeedBoost
		/// needs an entry here, or the indexer in CreateEffect throws. Each of the six such names
		/// has one.
		/// </summary>
		private static Dictionary<string, EFamily> mFamilyLookup = new Dictionary<string, EFamily>() 
		{ { "Effect_Selrofen_Flying_01_PrimateDamageBoost", EFamily.PRIMATES }, 
		  { "Effect_Selrofen_Tank_03_PrimateDamageReduction", EFamily.PRIMATES }, 
		  { "Effect_Undead_Ranged_02_DeepSeaDamageBoost", EFamily.DEEP_SEAS }, 
		  { "Effect_Undead_Ranged_03_BirdHitRateBoost", EFamily.BIRDS }, 
		  { "Effect_Nature_Ranged_03_MushroomDamageReduction", EFamily.MUSHROOMS }, 
		  { "Effect_Nature_Infantry_04_BirdHitRateBoost", EFamily.BIRDS }, 
		};

        public static EffectTrigger CreateEffect(Actor aOwner, Effect aEffectInfo) {
            EffectTrigger lEffect = null;

            if (mEffectLookup.ContainsKey(aEffectInfo.Name)) {
                lEffect = Activator.CreateInstance(mEffectLookup[aEffectInfo.Name]) as EffectTrigger;
                // The owner is set before Init because the Init methods subscribe to the owner's
                // events.
                lEffect.SetOwner(aOwner);

                if (lEffect != null) {
                    // Init runs before SetFamily, so a family trigger can use its family only in
                    // later callbacks, as FamilyAttackSpeedBoost does in OnActorReady.
                    lEffect.Init(aEffectInfo);
					// only for trigger that need extra information when created
					if (lEffect is FamilyDamageBoost) {
						((FamilyDamageBoost) lEffect).SetFamily(mFamilyLookup [aEffectInfo.Name]);
					}
					else if (lEffect is FamilyDamageReduction) {
						((FamilyDamageReduction) lEffect).SetFamily(mFamilyLookup [aEffectInfo.Name]);
					}
					else if (lEffect is FamilyAttackSpeedBoost) {
						((FamilyAttackSpeedBoost) lEffect).SetFamily(mFamilyLookup [aEffectInfo.Name]);
					}
                }
            }

            return lEffect;
        }
    }
}
