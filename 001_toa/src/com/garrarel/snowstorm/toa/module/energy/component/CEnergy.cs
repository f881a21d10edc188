/*
 * Unity component that exposes the quantity and last refill time held in its DEnergy data part.
 * Both properties read and write straight through to that object, so they need dEnergy to be set.
 */
using com.garrarel.entitysystem.attribute;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.energy.component.data;
using FrimaEngine;
using System;
using UnityEngine;

namespace com.garrarel.snowstorm.toa.module.energy.component
{
	[AddComponentMenu("SnowStorm/CEnergy"), Serializable]
	public class CEnergy : MonoBehaviour
	{
		[DataComponentPart]
		public DEnergy dEnergy;

		public int Quantity
		{
			get
			{
				return this.dEnergy.quantity;
			}
			set
			{
				this.dEnergy.quantity = value;
			}
		}

		public long LastRefillTime
		{
			get
			{
				return this.dEnergy.lastRefillTime;
			}
			set
			{
				this.dEnergy.lastRefillTime = value;
			}
		}
	}
}
