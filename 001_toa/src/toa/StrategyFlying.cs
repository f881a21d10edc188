/*
 * A ranged strategy variant that lifts the owner to a fixed height above the ground collider's top
 * at init. It accepts only targets in front of the owner.
 */
using UnityEngine;

namespace toa {
	public class StrategyFlying : StrategyRanged {

		public StrategyFlying() {}

		public static float FLYING_HEIGHT = 2.8f;
		/// <summary>
		/// Example: a ground collider centred at y=0 and 1 unit tall has its top at 0.5, so the
		/// actor sits at y=3.3.
		/// </summary>
		public override void Init( Actor aOwner ) {
			base.Init( aOwner );
			Vector3 lGroundPos = Battleground.Instance.GroundCollider.transform.position;
			float lGroundTop = lGroundPos.y + ( Battleground.Instance.GroundCollider.bounds.size.y * 0.5f );
			Vector3 lPosition = aOwner.transform.position;
			lPosition.y = lGroundTop + FLYING_HEIGHT;
			aOwner.transform.position = lPosition;
		}

		public override bool IsValidTarget( Actor aTarget ) {
			return aTarget.IsInFrontOf( mOwner );
		}

	} // ~StrategyFlying
} // ~namespace toa
