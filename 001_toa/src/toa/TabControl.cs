/*
 * Keeps one selected tab among its TabButtons and notifies this GameObject and its children when
 * the selection or visibility changes. Start numbers each tab and routes its click to SelectTab,
 * which resets the previous tab and broadcasts OnTabChanged. SelectIndex selects from code without
 * broadcasting. ShowIndex shows or hides the listed tabs but skips the current one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class TabControl : MonoBehaviour
    {
        [SerializeField]
        protected TabButton[] m_Tabs;

		private int mCurrentIndex = -1;

		public void SelectIndex(int aIndex)
        {
            // Every other tab is reset, which only changes tabs that are in the Selected state.
            for (int i = 0; i < m_Tabs.Length; ++i)
            {
				if (aIndex == i)
				{
					m_Tabs[i].Select ();
					mCurrentIndex = i;
				}
				else
				{
					m_Tabs[i].Reset ();
				}
            }
        }

		public void Normal(int aIndex)
		{
			m_Tabs[aIndex].Normal ();
		}

		public void ShowIndex(List<int> aIndexList, bool aIsShow)
		{
            for (int i = 0; i < aIndexList.Count; ++i)
            {
				if (IsValidIndex (aIndexList[i]))
				{
					m_Tabs[aIndexList[i]].Show(aIsShow);

					// One broadcast goes out per listed tab, even when its visibility did not
					// change.
					gameObject.BroadcastMessage ("OnTabVisibilityChanged", aIndexList[i], SendMessageOptions.DontRequireReceiver);
				}
            }
		}

		public bool IsTabButtonVisible(int aIndex)
		{
			return IsValidIndex (aIndex) && m_Tabs[aIndex].IsVisible;
        }

        private bool IsValidIndex(int aIndex)
        {
			// True for an index below the tab count that is not the current tab. As a result,
			// ShowIndex never hides the selected tab, and IsTabButtonVisible returns false for it.
			return m_Tabs.Length > aIndex && !(mCurrentIndex == aIndex);
        }

		public void Start()
        {
			if (null != m_Tabs && m_Tabs.Length > 0)
			{
				for (int i = 0; i < m_Tabs.Length; i++)
	            {
	                m_Tabs[i].SetIndex(i);
		            m_Tabs[i].OnClicked = OnTabClicked;
	            }

				mCurrentIndex = -1;
			}
        }

        private void OnTabClicked(int aIndex)
        {
            SelectTab(aIndex);
        }

        private void SelectTab(int aIndex)
        {
			// Clicking the tab that is already current does nothing and sends no broadcast.
			if (mCurrentIndex != aIndex)
			{
				if( mCurrentIndex >= 0) // if a tab is selected, unselect it.
					m_Tabs[mCurrentIndex].Reset ();
				mCurrentIndex = aIndex;

				gameObject.BroadcastMessage ("OnTabChanged", aIndex, SendMessageOptions.DontRequireReceiver);
			}
        }
    }
}
