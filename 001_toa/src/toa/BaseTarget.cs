/*
 * Abstract base for targets that set their color, position and size and update an actor selection,
 * with a serialized manual target for subclasses.
 */
using UnityEngine;
using System.Collections.Generic;
using FrimaEngine;

namespace toa
{
	public abstract class BaseTarget : UnityBehaviour
	{
		[SerializeField]
		protected ManualTarget m_ManualTarget;
		
		public abstract void SetColor(ETargetColor aColor);
		public abstract void UpdateSelection(ref List<Actor> aActorSelected, ref Actor aValidSelection);
		public abstract void SetPosition(Vector3 aPos);
		public abstract void SetSize(float aSize);
	}	
}
