/*
 * A UI blocker that, when the pointer is released over it, hides a configured screen through the
 * scene manager and then invokes an optional UnityEvent. On Awake it adds a trigger BoxCollider2D
 * sized to the Image's rect, makes the Image a raycast target and pushes the object back along
 * local z: by 5 for a full blocker and by 2.5 otherwise. The screen and the event can be swapped
 * at runtime, and the new values apply to the next release.
 */
using FrimaEngine;
using UnityEngine;
using toa;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomBlocker : UnityBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public enum EBlockerType
    {
        FULL_BLOCKER = 0,
        UI_BLOCKER
    }

    [SerializeField]
    private EBlockerType m_BlockerType = EBlockerType.FULL_BLOCKER;

    [SerializeField]
    private EScreen m_ScreenToClose = EScreen.NONE;

    public UnityEvent m_OnCloseEvent;

    private BoxCollider2D mCollider;

    public void Awake()
    {
        // Setup runs only while no collider is held, so it is skipped if mCollider is already set.
        if (mCollider == null)
        {
            mCollider = gameObject.AddComponent<BoxCollider2D>();

            Image lImage = gameObject.GetComponent<Image>();

            // The collider takes the rect size at Awake time; later layout changes to the Image do
            // not resize it.
            mCollider.size = new Vector2(lImage.rectTransform.rect.width, lImage.rectTransform.rect.height);

            Vector3 localPosition = mCollider.transform.localPosition;

            lImage.raycastTarget = true;

            // The z offset differs by blocker type, so a full blocker sits 5 units back and a UI
            // blocker 2.5 units back from its authored position.
            if (m_BlockerType == EBlockerType.FULL_BLOCKER)
            {
                localPosition.z += 5;
            }
            else
            {
                localPosition.z += 2.5f;
            }

            mCollider.transform.localPosition = localPosition;
            mCollider.isTrigger = true;
        }
    }

    public void ChangeScreenToClose(EScreen aScreen)
    {
        m_ScreenToClose = aScreen;
    }

    public void ChangeUnityEvent(UnityEvent aEvent)
    {
        m_OnCloseEvent = aEvent;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // EScreen.NONE means no screen is hidden, and only the event runs.
        if (m_ScreenToClose != EScreen.NONE)
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(m_ScreenToClose);
        }

        if (m_OnCloseEvent != null)
        {
            m_OnCloseEvent.Invoke();
        }
    }

    /// <summary>
    /// This is left empty, but Unity's event system delivers OnPointerUp only to objects that also
    /// handle pointer down.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
