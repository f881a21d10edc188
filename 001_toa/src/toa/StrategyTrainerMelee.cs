namespace toa {
	/// <summary>
	/// A melee trainer strikes like a melee unit but holds its post: it stands on the lookout and
	/// never walks to a target out of reach. It may strike any actor the brain allows, flyers
	/// included. In a last stand it walks and reaches like a melee unit.
	/// </summary>
	public class StrategyTrainerMelee : StrategyMelee {

		public StrategyTrainerMelee() {}

		public override EBrainState AttackUpdate( Actor aOwner, Actor aTarget ) {
			EBrainState lState = base.AttackUpdate( aOwner, aTarget );
			// The melee fallback is Wander; a trainer on its post goes back to the lookout.
			return lState == EBrainState.Attack ? lState : GetDefaultState();
		}

		public override EBrainState GetDefaultState() {
			return IsInLastStand() ? EBrainState.Wander : EBrainState.Lookout;
		}

		public override bool IsValidTarget( Actor aTarget ) {
			return true;
		}

		public override EBrainState ReachEnter( Actor aOwner ) {
			return IsInLastStand() ? EBrainState.Reach : EBrainState.Lookout;
		}

		private bool IsInLastStand() {
			Trainer lTrainer = mOwner as Trainer;
			return lTrainer != null && lTrainer.IsInLastStand;
		}

	} // ~StrategyTrainerMelee
} // ~namespace toa
