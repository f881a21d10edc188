/*
 * Builds each kind of buff for a target actor. Every method constructs the buff with its values,
 * sets its timer and binds the target, then returns it without activating it. Activation happens
 * only when the caller hands the buff to BuffSystem.Add. The stun, frost, slow and poison buffs
 * receive the caller's duration as the first timer value. The others are given zero for both timer
 * values.
 */
using UnityEngine;
using toa;

public static class FactoryBuff
{
	/// <summary>
	/// The optional flag selects percentage mode and is passed straight into the buff, as in the
	/// other percentage-capable factories.
	/// </summary>
	public static Buff CreateBlizzardSlow(Actor aTarget, float aValue, bool aPercentage = false)
	{
		Buff buff = new BuffBlizzardSlow(aValue, aPercentage);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	public static Buff CreatePoisonBuff(Actor aTarget, float aDuration, float aTotalDamage)
	{
		Buff buff = new BuffPoison(aTotalDamage);
		// Poison is the only buff here given a nonzero second timer value. That value, 0.5,
		// matches BuffPoison's mTicks, which feeds its per-tick damage split.
		buff.SetTimer(aDuration, 0.5f);
		buff.SetTarget(aTarget);
		return buff;
	}

	public static Buff CreateCurseBuff(Actor aTarget, float aDamageModifier, bool aPercentage = false)
	{
		Buff buff = new BuffCurse(aDamageModifier, aPercentage);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	public static Buff CreateFrostBuff(Actor aTarget, float aDuration)
	{
		Buff buff = new BuffFrost();
		buff.SetTimer(aDuration, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	public static Buff CreateHaste(Actor aTarget, float aValue, bool aPercentage = false)
	{
		Buff buff = new BuffHaste(aValue, aPercentage);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	public static Buff CreateProtect(Actor aTarget, float aDamageModifier, bool aPercentage = false)
	{
		Buff buff = new BuffProtect(aDamageModifier, aPercentage);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	public static Buff CreateStun(Actor aTarget, float aDuration)
	{
		Buff buff = new BuffStun();
		buff.SetTimer(aDuration, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	/// <summary>
	/// Unlike CreateHaste, slow also takes a duration and passes it as the first timer value.
	/// </summary>
	public static Buff CreateSlow(Actor aTarget, float aDuration, float aValue, bool aPercentage = false)
	{
		Buff buff = new BuffSlow(aValue, aPercentage);
		buff.SetTimer(aDuration, 0);
		buff.SetTarget(aTarget);
		return buff;
	}
	
	public static Buff CreateFamilyDamageBoost(Actor aTarget, float aTotalDamage)
	{
		Buff buff = new BuffFamilyBoostDamage(aTotalDamage);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}

	/// <summary>
	/// aType decides whether BuffFamilyBoostDamageReduction applies aDamageReduction as a flat
	/// amount or as a percentage.
	/// </summary>
	public static Buff CreateFamilyDamageReductionBoost(Actor aTarget, EStatType aType, float aDamageReduction)
	{
		Buff buff = new BuffFamilyBoostDamageReduction(aType, aDamageReduction);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}
	
	public static Buff CreateFamilyAttackSpeedBoost(Actor aTarget, float aAttackSpeed)
	{
		Buff buff = new BuffFamilyBoostAttackSpeed(aAttackSpeed);
		buff.SetTimer(0, 0);
		buff.SetTarget(aTarget);
		return buff;
	}
}
