/*
 * Passive strategy for a hideout: it plays idle at init, rejects every target, and answers reach
 * and attack requests with Idle, so the brain never leaves Idle on its own.
 */
namespace toa {
	public class StrategyHideout : BaseStrategy {

		public StrategyHideout() {}

		public override void Init(Actor aOwner) {
			base.Init(aOwner);
			aOwner.UMCAnimation.Play( "idle", true );
		}

		public override EBrainState GetDefaultState() {
			return EBrainState.Idle;
		}

		public override bool IsValidTarget(Actor aTarget) {
			return false;
		}

		public override EBrainState ReachEnter(Actor aOwner) {
			return EBrainState.Idle;
		}

		public override EBrainState AttackUpdate(Actor aOwner, Actor aTarget) {
			return EBrainState.Idle;
		}
	} // ~StrategyHideout
} // ~namespace toa
