using System.Collections.Generic;
using UnityEngine;

namespace toa
{
	/// <summary>
	/// Tutorial blocker that keeps a few elements usable: while enabled, the blocker covers the
	/// screen and catches every touch, and each displayed element is moved under m_DisplayParent,
	/// which sits above the blocker. Disabling puts every element back under its own parent, at
	/// its former place among its siblings.
	/// </summary>
	public class TutorialBlockerParenting : MonoBehaviour
	{
		private class DisplayedElement
		{
			public GameObject mElement;
			/// <summary>
			/// Parent given to AddDisplayedElement; null for the elements set in the inspector,
			/// which go back to the parent they had when the tutorial was enabled.
			/// </summary>
			public Transform mParent;
			public int mSiblingIndex;
			public bool mWorldPositionStays;
			/// <summary>
			/// Dropped from the list when the tutorial is disabled; set for the elements added at
			/// run time from a list that is rebuilt (scroller contents, buttons made on opening).
			/// </summary>
			public bool mRemoveOnDisable;
			public bool mIsFromInspector;
			public bool mIsDisplayed;
		}

		[SerializeField]
		private GameObject m_Blocker;
		[SerializeField]
		private Transform m_DisplayParent;
		/// <summary>
		/// Elements always shown above the blocker, first in the displayed list.
		/// </summary>
		[SerializeField]
		private List<GameObject> m_DisplayedElements = new List<GameObject>();

		private List<DisplayedElement> mElements;
		private bool mIsEnabled;

		private void Awake()
		{
			InitElements();
		}

		/// <summary>
		/// Adds an element shown above the blocker from the next EnableTutorial on. aParent is the
		/// element's own parent, where it goes back on DisableTutorial. aWorldPositionStays keeps
		/// its place on screen when it moves; aRemoveOnDisable drops it from the list once the
		/// tutorial is disabled.
		/// </summary>
		public void AddDisplayedElement(GameObject aElement, GameObject aParent, bool aWorldPositionStays = true, bool aRemoveOnDisable = true)
		{
			InitElements();

			DisplayedElement lElement = new DisplayedElement();
			lElement.mElement = aElement;
			lElement.mParent = aParent != null ? aParent.transform : null;
			lElement.mWorldPositionStays = aWorldPositionStays;
			lElement.mRemoveOnDisable = aRemoveOnDisable;
			mElements.Add(lElement);
		}

		/// <summary>
		/// Index in the displayed list: the inspector's elements first, then the added ones in the
		/// order they were added. Null when the index is out of the list.
		/// </summary>
		public GameObject GetDisplayedElement(int aIndex)
		{
			InitElements();

			if (aIndex < 0 || aIndex >= mElements.Count)
			{
				return null;
			}
			return mElements[aIndex].mElement;
		}

		/// <summary>
		/// Shows the blocker and moves the elements not displayed yet above it; calling it again
		/// while enabled only moves the elements added since.
		/// </summary>
		public void EnableTutorial()
		{
			InitElements();

			mIsEnabled = true;
			m_Blocker.SetActive(true);

			for (int i = 0; i < mElements.Count; i++)
			{
				DisplayedElement lElement = mElements[i];
				if (lElement.mIsDisplayed || lElement.mElement == null)
				{
					continue;
				}

				Transform lTransform = lElement.mElement.transform;
				if (lElement.mParent == null)
				{
					lElement.mParent = lTransform.parent;
				}
				lElement.mSiblingIndex = lTransform.parent == lElement.mParent ? lTransform.GetSiblingIndex() : -1;
				lTransform.SetParent(m_DisplayParent, lElement.mWorldPositionStays);
				lElement.mIsDisplayed = true;
			}
		}

		/// <summary>
		/// Hides the blocker and puts the displayed elements back; does nothing when not enabled.
		/// </summary>
		public void DisableTutorial()
		{
			if (!mIsEnabled)
			{
				return;
			}
			mIsEnabled = false;
			m_Blocker.SetActive(false);

			for (int i = mElements.Count - 1; i >= 0; i--)
			{
				DisplayedElement lElement = mElements[i];
				if (lElement.mIsDisplayed && lElement.mElement != null && lElement.mParent != null)
				{
					Transform lTransform = lElement.mElement.transform;
					lTransform.SetParent(lElement.mParent, lElement.mWorldPositionStays);
					if (lElement.mSiblingIndex >= 0)
					{
						lTransform.SetSiblingIndex(lElement.mSiblingIndex);
					}
				}
				lElement.mIsDisplayed = false;

				if (lElement.mIsFromInspector)
				{
					// Takes its parent again at the next EnableTutorial.
					lElement.mParent = null;
				}
				else if (lElement.mRemoveOnDisable || lElement.mElement == null)
				{
					mElements.RemoveAt(i);
				}
			}
		}

		private void InitElements()
		{
			if (mElements != null)
			{
				return;
			}

			mElements = new List<DisplayedElement>();
			for (int i = 0; i < m_DisplayedElements.Count; i++)
			{
				DisplayedElement lElement = new DisplayedElement();
				lElement.mElement = m_DisplayedElements[i];
				lElement.mWorldPositionStays = true;
				lElement.mIsFromInspector = true;
				mElements.Add(lElement);
			}
		}
	}
}
