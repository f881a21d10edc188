namespace toa {
	/// <summary>
	/// A ranged trainer shoots like a ranged unit but holds its post: it stands on the lookout and
	/// never walks to a target out of range. In a last stand it walks and reaches like a ranged
	/// unit.
	/// </summary>
	public class StrategyTrainerRanged : StrategyRanged {

		public StrategyTrainerRanged() {}

		public override EBrainState GetDefaultState() {
			return IsInLastStand() ? EBrainState.Wander : EBrainState.Lookout;
		}

		public override EBrainState ReachEnter( Actor aOwner ) {
			return IsInLastStand() ? EBrainState.Reach : EBrainState.Lookout;
		}

		private bool IsInLastStand() {
			Trainer lTrainer = mOwner as Trainer;
			return lTrainer != null && lTrainer.IsInLastStand;
		}

	} // ~StrategyTrainerRanged
} // ~namespace toa
