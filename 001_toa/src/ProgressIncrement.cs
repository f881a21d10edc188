/*
 * Shows a progress value on a row of images by enabling them, clamping the value to the number of
 * images. With m_HideLower only the one image at index value minus one stays enabled; otherwise
 * every image below the value is enabled.
 */
using UnityEngine;

public class ProgressIncrement : MonoBehaviour {

    [SerializeField] ImageIgloo[] m_ImageList;
    [SerializeField] bool m_HideLower;

    int mProgress;

    public void SetProgress(int aProgress) {

        int lLength = m_ImageList.Length;
        // A value past the end, such as 9 with 5 images, is clamped to 5 both on screen and in the
        // stored progress.
        if(aProgress < lLength) {

            InternalSetProgress(aProgress);
            mProgress = aProgress;
        } else {
            InternalSetProgress(lLength);
            mProgress = lLength;
        }
    }

    void InternalSetProgress(int aValue) {
        if(m_HideLower) {
            for(int loop = 0; loop < m_ImageList.Length; loop++) {
                // With 5 images and value 3, only index 2 is enabled; a value of 0 or less enables
                // none.
                m_ImageList[loop].enabled = loop == (aValue - 1);
            }
        } else {
            for(int loop = 0; loop < m_ImageList.Length; loop++) {
                // With value 3, indices 0, 1 and 2 are enabled and the rest disabled.
                m_ImageList[loop].enabled = loop < aValue;
            }
        }
    }

    public int GetProgress() {

        return mProgress;
    }
}
