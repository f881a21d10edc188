using UnityEngine;
using FrimaEngine;

namespace toa {
	/// <summary>
	/// Shoots its target: each hit cue fires one projectile from the owner's "projectile" anchor,
	/// and the projectile deals the damage, area damage included, when it lands. Walks like a
	/// melee unit and may target any actor the brain allows.
	/// </summary>
	public class StrategyRanged : BaseStrategy {

		/// <summary>
		/// Anchor the shot leaves from; without it the shot leaves from the owner's position.
		/// </summary>
		public const string ANCHOR_PROJECTILE = "projectile";

		public StrategyRanged() {}

		public override EBrainState AttackUpdate( Actor aOwner, Actor aTarget ) {
			// The attack sound plays even when the target is null or dead, as for melee units.
			AudioManager.Instance.PlaySound( SfxUtil.ValidateSfxName( aOwner.Info.sfxAttack ), 1f, 0f, 0f );
			if( aTarget != null && !aTarget.Health.IsDead ) {
				Shoot( aOwner, aTarget );
				return EBrainState.Attack;
			}
			return GetDefaultState();
		}

		/// <summary>
		/// Nothing here: the projectile applies the area damage where it lands.
		/// </summary>
		public override void AOEDamage( Actor aOwner, Vector3 aPosition, Actor aTarget ) { }

		public override EBrainState GetDefaultState() {
			return EBrainState.Wander;
		}

		public override bool IsValidTarget( Actor aTarget ) {
			return true;
		}

		public override EBrainState ReachEnter( Actor aOwner ) {
			return EBrainState.Reach;
		}

		/// <summary>
		/// The projectile flies at the owner's projectileSpeed with its projectileLob height and
		/// carries the rounded damage and the owner's area range. An owner with no projectile hits
		/// at once.
		/// </summary>
		protected void Shoot( Actor aOwner, Actor aTarget ) {
			float lDamage = aOwner.Damage.GetRoundedValue();
			if( string.IsNullOrEmpty( aOwner.Info.projectileName ) ) {
				CommandFacade.Instance.DamageCommand( aTarget, lDamage );
				return;
			}

			Vector3 lOrigin = aOwner.GetPosition( ECoordSpace.Global );
			if( aOwner.UMCAnimation.IsAnchorExist( ANCHOR_PROJECTILE ) ) {
				lOrigin = aOwner.UMCAnimation.GetAnchorPosition( ANCHOR_PROJECTILE );
			}

			GameController.MGRProjectile.Spawn(
				aOwner.Info.projectileName,
				lOrigin,
				aTarget,
				lDamage,
				aOwner.Info.areaRange,
				aOwner.Info.projectileSpeed,
				aOwner.Info.projectileLob,
				aOwner.PlayerSide,
				aOwner );
		}

	} // ~StrategyRanged
} // ~namespace toa
