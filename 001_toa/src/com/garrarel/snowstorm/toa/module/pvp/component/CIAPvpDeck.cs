/*
 * Unity component that exposes an IA deck's data through properties. Mutable values such as Elo,
 * game counts and names are read and written on the serializable DIAPvpDeck part. Fixed values
 * such as deck id, starting Elo, validity, name pool and behaviour are read from the TIAPvpDeck
 * template.
 */
namespace com.garrarel.snowstorm.toa.module.pvp.component {
	using System.Collections.Generic;
	using UnityEngine;
	using allalor.common.patterns;
	using com.garrarel.entitysystem.attribute;
	using com.garrarel.snowstorm.template;
	using com.garrarel.snowstorm.toa.module.pvp.component.data;

	/// <summary>
	/// CIA pvp deck.
	/// Component that hold the infomation of an IA Deck
	/// </summary>
	[System.Serializable]
	[AddComponentMenu("SnowStorm/CIAPvpDeck")]
	public class CIAPvpDeck : MonoBehaviour {

		#region Fields

		/// <summary>
		/// Data part holding the per-deck values. Every setter writes straight into it, so it must
		/// be assigned before any of those properties is used.
		/// </summary>
		[DataComponentPart]
		public DIAPvpDeck dIAPvpDeck;

		#endregion

		#region Accessors

		/// <summary>
		/// Looked up again on every read, using the TemplateId of the SnowstormView on the same
		/// GameObject. Each template-backed property below calls this, so those properties need
		/// that view to be present.
		/// </summary>
		public TIAPvpDeck TIAPvpDeck {
			get {
				SnowstormView lSnowstormView = GetComponent<SnowstormView>();
				return Singleton<TemplateManager>.Instance.TemplateCache.Get<TIAPvpDeck>(lSnowstormView.TemplateId);
			}
		}

		public double OriginalElo {
			get {
				return dIAPvpDeck.originalElo;
			}
			set {
				dIAPvpDeck.originalElo = value;
			}
		}

		public double EloRating {
			get {
				return dIAPvpDeck.eloRating;
			}
			set {
				dIAPvpDeck.eloRating = value;
			}
		}

		public long NumberOfGamesPlayed {
			get {
				return dIAPvpDeck.numberOfGamesPlayed;
			}
			set {
				dIAPvpDeck.numberOfGamesPlayed = value;
			}
		}

		public long AllTimeWinCount {
			get {
				return dIAPvpDeck.allTimeWinCount;
			}
			set {
				dIAPvpDeck.allTimeWinCount = value;
			}
		}

		public long AllTimeLossCount {
			get {
				return dIAPvpDeck.allTimeLossCount;
			}
			set {
				dIAPvpDeck.allTimeLossCount = value;
			}
		}

		public string IaDeckTemplateId {
			get {
				return dIAPvpDeck.iaDeckTemplateId;
			}
			set {
				dIAPvpDeck.iaDeckTemplateId = value;
			}
		}

		public string TemplateName {
			get {
				return dIAPvpDeck.templateName;
			}
			set {
				dIAPvpDeck.templateName = value;
			}
		}

		public string IaDeckId {
			get {
				return TIAPvpDeck.iaDeckId;
			}
		}

		public double StartingElo {
			get {
				return TIAPvpDeck.startingElo;
			}
		}

		public bool IsValid {
			get {
				return TIAPvpDeck.isValid;
			}
		}

		public List<string> PlayerNames {
			get {
				return TIAPvpDeck.playerNames;
			}
		}

		public string IaBehavior {
			get {
				return TIAPvpDeck.iaBehavior;
			}
		}

		#endregion

	}

}
