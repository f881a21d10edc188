/*
 * Abstract base that splits a count of elements into fixed-size pages and leaves the drawing of
 * each slot to subclasses through DisplayElement and HideElement. InitializeDisplay stores the
 * total and resets to page 0. The next, previous and last page methods set mCurrentPage and redraw
 * every slot, showing element page*size+slot or hiding the slot when that index is past the end.
 * Next and previous play a button sound first, even when the page does not move, and return
 * whether it moved.
 */
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public abstract class Paging : UnityBehaviour
    {
        [SerializeField]
        private ButtonIgloo m_ButtonNext;
        [SerializeField]
        private ButtonIgloo m_ButtonPrevious;

        /// <summary>
        /// This is the number of visible slots per page. DisplayLastPage divides by it, so a value
        /// of 0 throws DivideByZeroException.
        /// </summary>
        [SerializeField]
        protected int m_NumberElementsPerPage;

        private int mTotalNumberOfElement;
        /// <summary>
        /// Protected so that subclasses can turn a slot into an element index.
        /// </summary>
        protected int mCurrentPage;

        public void InitializeDisplay(int aTotalNumberOfElement, bool displayFirstPage)
        {
            mTotalNumberOfElement = aTotalNumberOfElement;
            mCurrentPage = 0;

            // When false, only the total and page reset; the slots keep their content until a page
            // method redraws them.
            if (displayFirstPage)
            {
                for (int i = 0; i < m_NumberElementsPerPage; ++i)
                {
                    // Slots past the total are hidden. For example, 3 elements in 5 slots hides
                    // slots 3 and 4.
                    if (i < mTotalNumberOfElement)
                        DisplayElement(i, i);

                    else
                        HideElement(i);
                }
            }
        }

        public bool DisplayNextPage()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);

            // There is no next page once this page reaches the total. For example, 20 elements at
            // 10 per page stops on page 1, because 10*2 = 20.
            if (mTotalNumberOfElement <= m_NumberElementsPerPage * (mCurrentPage + 1))
                return false;

            ++mCurrentPage;

            int count = m_NumberElementsPerPage * mCurrentPage;
            for (int i = count; i < count + m_NumberElementsPerPage; ++i)
            {
                if (i < mTotalNumberOfElement)
                    DisplayElement(i - count, i);

                else
                    HideElement(i - count);
            }

            return true;
        }

        public void DisplayLastPage()
        {
            // The last page index is total divided by page size, less one when the division is
            // exact and nonzero. Example: 25 at 10 per page gives page 2; 20 gives page 1.
            mCurrentPage = mTotalNumberOfElement / m_NumberElementsPerPage;
            if(mCurrentPage > 0 && mTotalNumberOfElement % m_NumberElementsPerPage == 0)
            {
                mCurrentPage--;
            }

            int count = m_NumberElementsPerPage * mCurrentPage;
            for (int i = count; i < count + m_NumberElementsPerPage; ++i)
            {
                if (i < mTotalNumberOfElement)
                    DisplayElement(i - count, i);

                else
                    HideElement(i - count);
            }

        }

        public bool DisplayPreviousPage()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);

            if (mCurrentPage == 0)
                return false;

            --mCurrentPage;

            // A later page is only reached when the total is above its start index, so every
            // earlier page is full and no slot needs hiding here.
            int count = m_NumberElementsPerPage * mCurrentPage;
            for (int i = count; i < count + m_NumberElementsPerPage; ++i)
            {
                DisplayElement(i - count, i);
            }

            return true;
        }

        protected abstract void DisplayElement(int aPositionIndex, int aElementIndex);

        protected abstract void HideElement(int aPositionIndex);
    }
}
