/*
 * Paging state without a Unity component, which tracks the current page of a list and redraws
 * every slot through an IPageObserver. Update must be called first: it sets the observer, total
 * and page size, then shows the first page, the last page, or the current page again. Next and
 * Previous move one page when they can, and each redraw shows element page*size+slot or hides a
 * slot whose index is past the total.
 */
namespace toa
{
	public class UIPaging
	{
		public enum EUpdatePageMode
		{
			First,
			Last,
			Refresh
		}
		#region Members

		/// <summary>
		/// Zero-based, and kept between 0 and Count by Next and Previous.
		/// </summary>
		private	int mCurrentPage;
		private int mNumberElementsPerPage;
		private IPageObserver mObserver;
		private	int mTotalNumberOfElement;

		#endregion

		#region Public methods

		public int CurrentPage
		{
			get { return mCurrentPage; }
		}

		/// <summary>
		/// This is the index of the last page, not the number of pages: the total divided by the
		/// size, less one when the division is exact and nonzero. For example, 30 at 10 gives 2,
		/// and 0 gives 0. A page size of 0 throws DivideByZeroException.
		/// </summary>
		public int Count
		{
			get
			{
				var pageCount = mTotalNumberOfElement / mNumberElementsPerPage;

				if (pageCount > 0 && mTotalNumberOfElement % mNumberElementsPerPage == 0)
					pageCount--;

				return pageCount;
			}
		}

		/// <summary>
		/// With no elements, both IsLast and IsFirst are true.
		/// </summary>
		public bool IsLast
		{
			get { return mCurrentPage == Count; }
		}

        public bool IsFirst
        {
            get { return mCurrentPage == 0; }
        }

		public void Last()
		{
            mCurrentPage = Count;

            var index = mNumberElementsPerPage * mCurrentPage;
            for (var i = index; i < index + mNumberElementsPerPage; ++i)
			{
				if (i < mTotalNumberOfElement)
                    mObserver.DisplayElement(i - index, i);
				else
                    mObserver.HideElement(i - index);
			}
		}

		/// <summary>
		/// Keeps the current page even if the total has shrunk. If the page now starts past the
		/// end, every slot is hidden; for example, page 2 at 10 per page with 15 elements hides all
		/// of them.
		/// </summary>
		public void Refresh()
		{
			var index = mNumberElementsPerPage * mCurrentPage;
			for (var i = index; i < index + mNumberElementsPerPage; ++i)
			{
				if (i < mTotalNumberOfElement)
					mObserver.DisplayElement(i - index, i);
				else
					mObserver.HideElement(i - index);
			}
		}

		public void First()
		{
			mCurrentPage = 0;
			for (var i = 0; i < mNumberElementsPerPage; ++i)
			{
				if (i < mTotalNumberOfElement)
                    mObserver.DisplayElement(i, i);
				else
                    mObserver.HideElement(i);
			}
		}

		public void Next()
		{
			if (mCurrentPage < Count)
			{
				++mCurrentPage;

				int index = mNumberElementsPerPage * mCurrentPage;
				for (int i = index; i < index + mNumberElementsPerPage; ++i)
				{
					if (i < mTotalNumberOfElement)
						mObserver.DisplayElement(i - index, i);
					else
						mObserver.HideElement(i - index);
				}
			}
		}

		public void Previous()
		{
			if (mCurrentPage > 0)
			{
				--mCurrentPage;

				var index = mNumberElementsPerPage * mCurrentPage;
				for (var i = index; i < index + mNumberElementsPerPage; ++i)
				{
					if (i < mTotalNumberOfElement)
						mObserver.DisplayElement(i - index, i);
					else
						mObserver.HideElement(i - index);
				}
			}
		}

		/// <summary>
		/// The observer, total and size are replaced on every call, so later page moves work on the
		/// new list.
		/// </summary>
		public void Update(IPageObserver aObserver, int aTotalNumberOfElement, int aNumberOfElementPerPage, EUpdatePageMode aUpdateMode)
		{
			mObserver = aObserver;
			mTotalNumberOfElement = aTotalNumberOfElement;
			mNumberElementsPerPage = aNumberOfElementPerPage;

			switch (aUpdateMode)
			{
				case EUpdatePageMode.First:
					First();
					break;
				case EUpdatePageMode.Last:
					Last();
					break;
				case EUpdatePageMode.Refresh:
					Refresh();
					break;
			}
		}

		#endregion
	}
}
