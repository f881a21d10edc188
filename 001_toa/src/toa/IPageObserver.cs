namespace toa
{
	/// <summary>
	/// Receives the paging of a UIPaging: each slot of the shown page either displays an element
	/// of the full list or is hidden.
	/// </summary>
	public interface IPageObserver
	{
		/// <summary>
		/// Shows the element at aElementIndex of the full list in slot aPositionIndex of the page.
		/// </summary>
		void DisplayElement(int aPositionIndex, int aElementIndex);

		/// <summary>
		/// Empties slot aPositionIndex of the page; the page has no element for it.
		/// </summary>
		void HideElement(int aPositionIndex);
	}
}
