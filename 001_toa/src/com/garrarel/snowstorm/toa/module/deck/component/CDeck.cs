/*
 * Unity component that exposes a DDeck data part through properties for name, name id, card ids,
 * trainer id and creation value. Each property is a direct read or write of the data object.
 */
using com.garrarel.entitysystem.attribute;
using System;
using UnityEngine;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.deck.component
{
	[Serializable]
	[AddComponentMenu("SnowStorm/CDeck")]
	public class CDeck : MonoBehaviour
	{
		[DataComponentPart]
		public DDeck dDeck;

		public string Name
		{
			get
			{
				return dDeck.name;
			}

			set
			{
				dDeck.name = value;
			}
		}

		public string NameId
		{
			get
			{
				return dDeck.nameId;
			}

			set
			{
				dDeck.nameId = value;
			}
		}

		/// <summary>
		/// Returns the list instance itself, so changes made through it alter DDeck without going
		/// through the setter.
		/// </summary>
		public List<EntityId> CardList
		{
			get
			{
				return dDeck.cardList;
			}

			set
			{
				dDeck.cardList = value;
			}
		}

		public EntityId TrainerId
		{
			get
			{
				return dDeck.trainerId;
			}

			set
			{
				dDeck.trainerId = value;
			}
		}

		public long CreationDate
		{
			get
			{
				return dDeck.creationDate;
			}

			set
			{
				dDeck.creationDate = value;
			}
		}
	}
}
