using UnityEngine;

namespace toa
{
    /// <summary>
    /// Result a popup reports to its callback; Undefined is -1 so the named values start at zero.
    /// </summary>
    public enum EDialogResult
    {
        /// <summary>
        /// No dialog result is specified. Which should normally be treated
        /// as a 'cancel' or an error of some kind.
        /// </summary>
        Undefined = -1,
        Yes,
        No,
        Ok,
        Retry,
        Cancel,
        Restore,
        Reset,
        Copy
    }
}
