/*
 * Unity component that exposes a DCurrency data part through properties. Scripts read and write
 * currency values on the GameObject through these properties.
 */
using com.garrarel.entitysystem.attribute;
using System;
using UnityEngine;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.currency.component.data;

namespace com.garrarel.snowstorm.toa.module.currency.component
{
	[Serializable]
	[AddComponentMenu("SnowStorm/CCurrency")]
	public class CCurrency : MonoBehaviour
	{
		/// <summary>
		/// Every property reads or writes this object directly, so each access throws
		/// NullReferenceException if it is null.
		/// </summary>
		[DataComponentPart]
		public DCurrency dCurrency;

		public int Type
		{
			get
			{
				return dCurrency.type;
			}

			set
			{
				dCurrency.type = value;
			}
		}

		/// <summary>
		/// The quantity properties are long, matching DCurrency, while Type stays int.
		/// </summary>
		public long Quantity
		{
			get
			{
				return dCurrency.quantity;
			}

			set
			{
				dCurrency.quantity = value;
			}
		}

		public long PremiumQuantity
		{
			get
			{
				return dCurrency.premiumQuantity;
			}

			set
			{
				dCurrency.premiumQuantity = value;
			}
		}

		public long AllTimeQuantity
		{
			get
			{
				return dCurrency.allTimeQuantity;
			}

			set
			{
				dCurrency.allTimeQuantity = value;
			}
		}
	}
}
