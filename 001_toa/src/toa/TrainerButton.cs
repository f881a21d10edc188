using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace toa
{
	/// <summary>
	/// One trainer of the trainer selection popup: shows the trainer's art and name, and its
	/// hard-currency price while not owned. A click dispatches OnTrainerSelected with the button;
	/// Select marks it as the chosen one and unmarks the one chosen before.
	/// </summary>
	public class TrainerButton : UIBehaviour, IPointerClickHandler
	{
		private const string SELECTED_BOOL = "Selected";

		/// <summary>
		/// The button shown as selected, at most one at a time.
		/// </summary>
		private static TrainerButton sSelected;

		[SerializeField]
		private Animator m_Animator;
		[SerializeField]
		private Image m_TrainerImage;
		[SerializeField]
		private TextMeshProUGUI m_TrainerName;
		[SerializeField]
		private GameObject m_PricePanel;
		[SerializeField]
		private TextMeshProUGUI m_PriceText;

		private CTrainer mTrainer;
		private TTrainer mTrainerTemplate;

		/// <summary>
		/// The owned trainer, or null when the trainer is not owned yet. Setting an owned trainer
		/// also sets its template.
		/// </summary>
		public CTrainer Trainer
		{
			get
			{
				return mTrainer;
			}
			set
			{
				mTrainer = value;
				if (mTrainer != null)
				{
					mTrainerTemplate = mTrainer.TTrainer;
				}
				Refresh();
			}
		}

		public TTrainer TrainerTemplate
		{
			get
			{
				return mTrainerTemplate;
			}
			set
			{
				mTrainerTemplate = value;
				Refresh();
			}
		}

		public bool IsAnimatorReady()
		{
			return m_Animator.isInitialized;
		}

		public void Select()
		{
			if (sSelected != null && sSelected != this)
			{
				sSelected.SetSelected(false);
			}
			sSelected = this;
			SetSelected(true);
		}

		/// <summary>
		/// Ignored until the button has a trainer.
		/// </summary>
		public void OnPointerClick(PointerEventData aEventData)
		{
			if (mTrainerTemplate != null)
			{
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTrainerSelected, this);
			}
		}

		private void OnDestroy()
		{
			if (sSelected == this)
			{
				sSelected = null;
			}
		}

		private void SetSelected(bool aIsSelected)
		{
			if (m_Animator.isInitialized)
			{
				m_Animator.SetBool(SELECTED_BOOL, aIsSelected);
			}
		}

		private void Refresh()
		{
			if (mTrainerTemplate == null)
			{
				return;
			}

			// Index 1 and above load the "_SD" variant of the trainer art, as the deck buttons do.
			string lImagePath = "UI/Textures/" + mTrainerTemplate.deckImg;
			if (ResolutionManager.BestResolutionIndex >= 1)
			{
				lImagePath += "_SD";
			}
			m_TrainerImage.sprite = Resources.Load<Sprite>(lImagePath);
			m_TrainerName.text = ScriptLocalization.Get(mTrainerTemplate.nameLocId);

			// The price shows only while the trainer is not owned.
			bool lIsOwned = mTrainer != null;
			m_PricePanel.SetActive(!lIsOwned);
			if (!lIsOwned)
			{
				m_PriceText.text = mTrainerTemplate.hardCurrencyPrice.ToString();
			}
		}
	}
}
