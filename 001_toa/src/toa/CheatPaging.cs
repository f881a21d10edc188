/*
 * Shows the cheat manager's named cheats on a fixed set of buttons, one page at a time, using the
 * Paging base class. InitCheatPaging fetches the list and shows the first page. The base class
 * then calls DisplayElement or HideElement for each slot, and GetCheat maps a slot back to its
 * cheat through the current page.
 */
using System;
using System.Collections.Generic;
using FrimaEngine;
using TMPro;
using UnityEngine;

namespace toa
{
	public class CheatPaging : Paging
	{
        [SerializeField]
        private ButtonIgloo[] m_ButtonArray;
        [SerializeField]
        private TextMeshProUGUI[] m_ButtonTextArray;

		private List<KeyValuePair<string, Action>> mCheatList = new List<KeyValuePair<string, Action>>();
		
		public KeyValuePair<string, Action> GetCheat(int aOrderPosition)
		{
			// The result is the slot index plus the page offset. For example, slot 2 on page 1
			// with 6 per page is entry 8.
			return mCheatList [aOrderPosition + mCurrentPage * m_NumberElementsPerPage];
        }

		public void InitCheatPaging()
		{
			mCheatList = MonoSingleton<TOACheatManager>.Instance.GetAllCheats();

            InitializeDisplay (mCheatList.Count, true);
        }

        protected override void DisplayElement(int aPositionIndex, int aElementIndex)
        {
            m_ButtonArray[aPositionIndex].interactable = true;
			// Only the cheat's name is shown here. The action is looked up later through GetCheat.
			m_ButtonTextArray [aPositionIndex].text = mCheatList [aElementIndex].Key;
        }

		protected override void HideElement(int aPositionIndex)
        {
            m_ButtonArray[aPositionIndex].interactable = false;
			m_ButtonTextArray[aPositionIndex].text = string.Empty;
        }

        public void OnNextPressed()
        {
            DisplayNextPage();
        }

        public void OnPreviousPressed()
        {
            DisplayPreviousPage();
        }
	}
}
