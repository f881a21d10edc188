using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace toa
{
	/// <summary>
	/// On/off button of the settings and pause popups. A click flips IsOn; every change of IsOn,
	/// from a click or from code, shows the matching state and raises m_OnValueChanged with the
	/// new value (the popups read IsOn back in their handlers).
	/// </summary>
	public class ToggleButton : UIBehaviour, IPointerClickHandler
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private const string ON_BOOL = "IsOn";

		[SerializeField]
		private bool m_IsOn = true;
		[SerializeField]
		private bool m_Interactable = true;
		[SerializeField]
		private Animator m_Animator;
		[SerializeField]
		private GameObject m_OnState;
		[SerializeField]
		private GameObject m_OffState;
		[SerializeField]
		private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public bool IsOn
		{
			get
			{
				return m_IsOn;
			}
			set
			{
				if (m_IsOn != value)
				{
					m_IsOn = value;
					UpdateVisual();
					m_OnValueChanged.Invoke(m_IsOn);
				}
			}
		}

		private void Start()
		{
			UpdateVisual();
		}

		public void OnPointerClick(PointerEventData aEventData)
		{
			if (m_Interactable && isActiveAndEnabled)
			{
				IsOn = !IsOn;
			}
		}

		private void UpdateVisual()
		{
			if (m_OnState != null)
			{
				m_OnState.SetActive(m_IsOn);
			}
			if (m_OffState != null)
			{
				m_OffState.SetActive(!m_IsOn);
			}
			if (m_Animator != null && m_Animator.isInitialized)
			{
				m_Animator.SetBool(ON_BOOL, m_IsOn);
			}
		}
	}
}
