/*
 * Serializable data component for a deck: a name, a name id, an ordered list of card EntityIds, a
 * trainer EntityId and a long creation value, with a ToString for logs.
 */
using com.garrarel.entitysystem.attribute;
using System;
using System.Collections.Generic;
using com.garrarel.entitysystem.entity;

namespace com.garrarel.snowstorm.toa.module.deck.component.data
{
	[Serializable]
	[DataComponent]
	public class DDeck
	{
		public string name;
		public string nameId;
		/// <summary>
		/// ToString prints this list's type name, not the ids it contains.
		/// </summary>
		public List<EntityId> cardList;
		public EntityId trainerId;
		public long creationDate;

		public override string ToString ()
		{
			return "[DDeck name=\"" + name + "\", nameId=\"" + nameId +"\", cardList=\"" + cardList +"\", trainerId=\"" + trainerId +"\", creationDate=\"" + creationDate +"\"]";
		}
	}
}
