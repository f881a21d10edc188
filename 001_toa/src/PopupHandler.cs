/*
 * Registers each popup with the popup manager when it starts and unregisters it when destroyed, so
 * the manager can close the most recent popup. Closing a popup either fires a configured event or
 * hides a configured screen, never both.
 */
using FrimaEngine;
using UnityEngine;
using toa;
using UnityEngine.Events;


public class PopupHandler : UnityBehaviour
{
    [SerializeField]
    private EScreen m_ScreenToClose;

    [SerializeField]
    private bool m_UseCloseEvent;

    [SerializeField]
    private bool m_IsFlushable;
    public UnityEvent m_OnCloseEvent;

    public bool IsFlushable
    {
        get { return m_IsFlushable; }
    }

    /// <summary>
    /// Screen to hide when close button is pressed
    /// </summary>
    public EScreen ScreenToClose
    {
        get { return m_ScreenToClose; }
    }

    public void Start()
    {
        PopupManager.Instance.Push(this);
    }

    private void OnDestroy()
    {
        base.OnDestroy();
        PopupManager.Instance.Pop(this);
    }

    /// <summary>
    /// When m_UseCloseEvent is set, m_ScreenToClose is ignored. EScreen.NONE means there is nothing
    /// to hide.
    /// </summary>
    public void Close()
    {
        if (m_UseCloseEvent)
        {
            if (m_OnCloseEvent != null)
            {
                m_OnCloseEvent.Invoke();
            }
        }
        else
        {
            if (m_ScreenToClose != EScreen.NONE)
            {
                SceneManager.Instance.HideScreen(m_ScreenToClose);
            }
        }
    }
}
