using System;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
	/// <summary>
	/// Makes a ScrollRect stop on whole positions of a grid of equal pages (columns by rows): once
	/// the player lets go, the content glides to the nearest position; SelectPosition glides to a
	/// given one. OnPositionChanged receives the new column and row each time the position changes,
	/// and the starting ones when Initialize sets them (the tutorial's carousel reads its pool so).
	/// </summary>
	public class ScrollRectSnap : MonoBehaviour
	{
		[SerializeField]
		private ScrollRect m_ScrollRect;
		/// <summary>
		/// Rows of the grid; 1 for a horizontal carousel.
		/// </summary>
		[SerializeField]
		private int m_VerticalCount = 1;
		/// <summary>
		/// How fast the content glides to its position: the part of the way left covered per second.
		/// </summary>
		[SerializeField]
		private float m_SnapSpeed = 10.0f;

		public Action<int, int> OnPositionChanged;

		private int mHorizontalCount = 1;
		private int mVerticalCount = 1;
		private int mHorizontalPosition;
		private int mVerticalPosition;
		private bool mIsInteractable = true;
		private bool mIsInitialized;
		/// <summary>
		/// The scroll position this component last set; any other position was made by the player.
		/// </summary>
		private Vector2 mLastPosition;

		/// <summary>
		/// Sets the number of columns and the starting column and row, and puts the content there
		/// at once. aIsLocked starts with the player's scrolling turned off.
		/// </summary>
		public void Initialize(int aHorizontalCount, int aHorizontalPosition, int aVerticalPosition, bool aIsLocked)
		{
			mHorizontalCount = Mathf.Max(1, aHorizontalCount);
			mVerticalCount = Mathf.Max(1, m_VerticalCount);
			mHorizontalPosition = Mathf.Clamp(aHorizontalPosition, 0, mHorizontalCount - 1);
			mVerticalPosition = Mathf.Clamp(aVerticalPosition, 0, mVerticalCount - 1);
			mIsInitialized = true;

			EnableInteraction(!aIsLocked);

			mLastPosition = GetNormalizedPosition(mHorizontalPosition, mVerticalPosition);
			m_ScrollRect.normalizedPosition = mLastPosition;
			if (OnPositionChanged != null)
			{
				OnPositionChanged(mHorizontalPosition, mVerticalPosition);
			}
		}

		/// <summary>
		/// Glides to the column and row given, kept inside the grid.
		/// </summary>
		public void SelectPosition(int aHorizontalPosition, int aVerticalPosition)
		{
			m_ScrollRect.StopMovement();
			ChangePosition(Mathf.Clamp(aHorizontalPosition, 0, mHorizontalCount - 1), Mathf.Clamp(aVerticalPosition, 0, mVerticalCount - 1));
		}

		/// <summary>
		/// Turns the player's scrolling on or off; SelectPosition still moves the content.
		/// </summary>
		public void EnableInteraction(bool aIsEnabled)
		{
			mIsInteractable = aIsEnabled;
			m_ScrollRect.enabled = aIsEnabled;
			if (!aIsEnabled)
			{
				m_ScrollRect.StopMovement();
			}
		}

		private void Update()
		{
			if (!mIsInitialized)
			{
				return;
			}

			// The content follows the player while the touch lasts.
			if (mIsInteractable && Input.GetMouseButton(0))
			{
				return;
			}

			Vector2 lCurrent = m_ScrollRect.normalizedPosition;
			if (lCurrent != mLastPosition)
			{
				m_ScrollRect.StopMovement();
				ChangePosition(GetNearestIndex(lCurrent.x, mHorizontalCount), GetNearestIndex(1.0f - lCurrent.y, mVerticalCount));
			}

			Vector2 lTarget = GetNormalizedPosition(mHorizontalPosition, mVerticalPosition);
			if (lCurrent != lTarget)
			{
				Vector2 lNext = lCurrent + (lTarget - lCurrent) * Mathf.Clamp01(m_SnapSpeed * Time.deltaTime);
				if ((lTarget - lNext).magnitude < 0.001f)
				{
					lNext = lTarget;
				}
				mLastPosition = lNext;
				m_ScrollRect.normalizedPosition = lNext;
			}
			else
			{
				mLastPosition = lCurrent;
			}
		}

		private void ChangePosition(int aHorizontalPosition, int aVerticalPosition)
		{
			if (aHorizontalPosition == mHorizontalPosition && aVerticalPosition == mVerticalPosition)
			{
				return;
			}

			mHorizontalPosition = aHorizontalPosition;
			mVerticalPosition = aVerticalPosition;
			if (OnPositionChanged != null)
			{
				OnPositionChanged(mHorizontalPosition, mVerticalPosition);
			}
		}

		/// <summary>
		/// Column 0 is at the left (x = 0) and row 0 at the top (y = 1), as ScrollRect counts them.
		/// </summary>
		private Vector2 GetNormalizedPosition(int aHorizontalPosition, int aVerticalPosition)
		{
			float lX = mHorizontalCount > 1 ? (float)aHorizontalPosition / (mHorizontalCount - 1) : 0.0f;
			float lY = mVerticalCount > 1 ? 1.0f - (float)aVerticalPosition / (mVerticalCount - 1) : 1.0f;
			return new Vector2(lX, lY);
		}

		private static int GetNearestIndex(float aNormalized, int aCount)
		{
			if (aCount <= 1)
			{
				return 0;
			}
			return Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(aNormalized) * (aCount - 1)), 0, aCount - 1);
		}
	}
}
