/*
 * Tab button that changes state only on press and release, leaving its click, enter and exit
 * handlers empty. Pointer down from Normal or Highlighted moves it to Pressed. Pointer up inside
 * its rect, tested with the UI camera, selects the tab and reports its index through OnClicked;
 * otherwise it returns to Normal. Reset, Normal and Select let an owner drive the state, each
 * firing the matching animator trigger when one is set.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace toa
{
    public class TabButton : AnimatedButton
    {
		/// <summary>
		/// Called with the tab's own index on a release inside the tab. The owner assigns it.
		/// </summary>
		public Action<int> OnClicked;
        private int mIndex;


        [SerializeField]
        private RectTransform m_RectTransform;
        [SerializeField]
        private Camera m_UICamera;

        public int Index
        {
            get { return mIndex; }
        }

        public bool IsVisible
        {
            get { return gameObject.activeSelf; }
        }

		public override void OnPointerClick(PointerEventData eventData)
        {
        }
		public override void OnPointerDown(PointerEventData eventData)
		{
			if (mState == EButtonState.Highlighted || mState == EButtonState.Normal)
			{
				if (!string.IsNullOrEmpty(m_PressedTrigger))
					m_Animator.SetTrigger(m_PressedTrigger);

				mState = EButtonState.Pressed;
			}
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
		}

		public override void OnPointerUp(PointerEventData eventData)
        {
			if (mState == EButtonState.Pressed)
			{
				// With no UI camera, every release counts as outside, so the tab returns to Normal
				// and OnClicked is not raised.
				if (null != m_UICamera && RectTransformUtility.RectangleContainsScreenPoint(m_RectTransform, eventData.position, m_UICamera))
				{
					if (!string.IsNullOrEmpty(m_SelectedTrigger))
						m_Animator.SetTrigger(m_SelectedTrigger);
	
					if (OnClicked != null)
						OnClicked(Index);

					mState = EButtonState.Selected;
				}
				else
				{
					if (!string.IsNullOrEmpty(m_NormalTrigger))
						m_Animator.SetTrigger(m_NormalTrigger);

					mState = EButtonState.Normal;
				}
			}
        }

		/// <summary>
		/// Only a selected tab is reset, so pressed or normal tabs keep their state.
		/// </summary>
		public void Reset()
        {
			if (mState == EButtonState.Selected)
			{
				if (!string.IsNullOrEmpty(m_NormalTrigger))
					m_Animator.SetTrigger(m_NormalTrigger);
	
				mState = EButtonState.Normal;
			}
        }

		/// <summary>
		/// Unlike Reset, this forces Normal from any state.
		/// </summary>
		public void Normal()
		{
			if (!string.IsNullOrEmpty(m_NormalTrigger))
				m_Animator.SetTrigger(m_NormalTrigger);
	
			mState = EButtonState.Normal;
		}

		public void Select()
		{

			// Only a tab in the Normal state is selected, so a pressed or highlighted tab is left
			// as it is.
			if (mState == EButtonState.Normal)
			{
				if (!string.IsNullOrEmpty(m_SelectedTrigger))
					m_Animator.SetTrigger(m_SelectedTrigger);
	
				mState = EButtonState.Selected;
			}
		}

        public void SetIndex(int aIndex)
        {
            mIndex = aIndex;
        }

		public void Show(bool aIsShow)
		{
			gameObject.SetActive (aIsShow);
		}
    }
}
