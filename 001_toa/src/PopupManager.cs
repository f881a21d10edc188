/*
 * Keeps the open popups in a list with the newest at index 0, and when Escape is released closes
 * only that newest one. Init creates the list, so it must run before any Push, Pop or Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupManager : FrimaEngine.MonoSingleton<PopupManager>
{
    #region Inspector Fields

    #endregion

    #region Fields

    private List<PopupHandler> mPopupQueue;

    #endregion

    public bool HavePopupOpen()
    {
        return (mPopupQueue.Count > 0);
    }

    public void Pop(PopupHandler aPopup)
    {
        if (mPopupQueue.Count > 0)
        {
            mPopupQueue.Remove(aPopup);
        }
    }

    public void Push(PopupHandler aPopup)
    {
        // Inserting at 0 keeps the most recently started popup at the front, which is the one
        // Update closes.
        mPopupQueue.Insert(0, aPopup);
    }


    #region Methods

    public void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (mPopupQueue.Count > 0)
            {
                mPopupQueue[0].Close();
            }
        }
    }

    /// <summary>
    /// Custom Initialization
    /// </summary>
    protected override void Init()
    {
        mPopupQueue = new List<PopupHandler>();
    }

    public void ClearPopup()
    {
        // Hides the screens of flushable popups but leaves the list untouched. Entries leave the
        // list only through Pop, when each handler is destroyed.
        for(int i=0;i< mPopupQueue.Count; i ++)
        {
            if(mPopupQueue[i].IsFlushable)
            {
                SceneManager.Instance.HideScreen(mPopupQueue[i].ScreenToClose);
            }
        }
    }

    #endregion
}
