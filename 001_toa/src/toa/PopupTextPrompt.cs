/*
 * A configurable modal message box. Callers set the caption, message and button labels, pick one
 * of four button layouts with SetStyle, and register a callback that receives an EDialogResult.
 * SetStyle turns on the buttons the style needs, moves them under the center, left or right
 * anchor, and fills any label that is still empty with a localized default. That works because
 * Awake blanks every label first. The two click handlers turn the click into a result based on the
 * stored style, call the callback if one is set, and then hide the screen through ScreenManager.
 */
using System;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace toa
{
    public class PopupTextPrompt : UIScreen
    {    
        [SerializeField] private RectTransform m_AnchorCenter;
        [SerializeField] private RectTransform m_AnchorLeft;
        [SerializeField] private RectTransform m_AnchorRight;
        [SerializeField] private Button m_CancelButton;
        [SerializeField] private Button m_RedConfirmButton;
        [SerializeField] private TextMeshProUGUI m_RedConfirmButtonLabel;
        [SerializeField] private Button m_RedCancelButton;
        [SerializeField] private TextMeshProUGUI m_RedCancelButtonLabel;
        [SerializeField] private TextMeshProUGUI m_CancelButtonLabel;
        [SerializeField] private TextMeshProUGUI m_Caption;
        [SerializeField] private Button m_ConfirmButton;
        [SerializeField] private TextMeshProUGUI m_ConfirmButtonLabel;
        [SerializeField] private TextMeshProUGUI m_Message;
        [SerializeField] private Vector2 m_MinSize = Vector2.zero;
        [SerializeField] private RectTransform m_PanelTransform;

        /// <summary>
        /// Receives the result when a button is clicked. When this is null, clicks only hide the
        /// screen. OnOutsideClick never invokes it.
        /// </summary>
        private Action<EDialogResult> mCallback;
        private bool mCloseOnOutsideClick = true;
        /// <summary>
        /// The click handlers read this to choose the reported result. It stays at the enum
        /// default, Ok, until SetStyle runs.
        /// </summary>
        private EPopupStyle mStyle;

        #region UIScreen
        /// <summary>
        /// Blanking every label lets SetStyle tell caller-supplied text from unset text. Any text
        /// assigned before Awake runs is wiped here.
        /// </summary>
        public void Awake()
        {
            m_ConfirmButtonLabel.text = string.Empty;
            m_CancelButtonLabel.text = string.Empty;
            m_RedConfirmButtonLabel.text = string.Empty;
            m_RedCancelButtonLabel.text = string.Empty;
        }

        public void Start()
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_MessagePopUpOpen.ToString());
        }

        public void OnClickCancel()
        {
            if (mCallback != null)
            {
                // The Ok style has only one button, so even the cancel path reports Ok there. All
                // three two-button styles report No.
                switch (mStyle)
                {
                    case EPopupStyle.Ok:
                        mCallback(EDialogResult.Ok);
                        break;
                    case EPopupStyle.Yes_No:
                        mCallback(EDialogResult.No);
                        break;
                    case EPopupStyle.Red_Cancel:
                        mCallback(EDialogResult.No);
                        break;
                    case EPopupStyle.Red_Confirm:
                        mCallback(EDialogResult.No);
                        break;
                }
            }

            // The screen hides after the callback returns, and it hides whether or not a callback
            // was set.
            ScreenManager.Instance.HideScreen(this);
        }

        public void OnClickConfirm()
        {
            if (mCallback != null)
            {
                // Confirm reports Ok for the single-button style and Yes for the other three,
                // mirroring OnClickCancel.
                switch (mStyle)
                {
                    case EPopupStyle.Ok:
                        mCallback(EDialogResult.Ok);
                        break;
                    case EPopupStyle.Yes_No:
                        mCallback(EDialogResult.Yes);
                        break;
                    case EPopupStyle.Red_Cancel:
                        mCallback(EDialogResult.Yes);
                        break;
                    case EPopupStyle.Red_Confirm:
                        mCallback(EDialogResult.Yes);
                        break;
                }
            }

            ScreenManager.Instance.HideScreen(this);
        }
        #endregion

        #region Public Methods

        public void SetCaption(string aCaption)
        {
            m_Caption.text = aCaption;
        }

        public void SetMessage(string aMessage)
        {
            m_Message.text = aMessage;
        }

        /// <summary>
        /// Only the confirm labels are set. The cancel labels stay blank, so SetStyle gives them
        /// the localized No text.
        /// </summary>
        public void SetButtonText(string aYesButtonText)
        {
            m_ConfirmButtonLabel.text = aYesButtonText;
            m_RedConfirmButtonLabel.text = aYesButtonText;
        }

        /// <summary>
        /// Both the normal and red variants get the text, because which one is visible depends on
        /// the style chosen later.
        /// </summary>
        public void SetButtonText(string aYesButtonText, string aNoButtonText)
        {
            m_CancelButtonLabel.text = aNoButtonText;
            m_RedCancelButtonLabel.text = aNoButtonText;
            m_RedConfirmButtonLabel.text = aYesButtonText;
            m_ConfirmButtonLabel.text = aYesButtonText;
        }

        public void SetPreferredSize(Vector2 aPreferredSize)
        {
            // Width may equal the minimum, but height must exceed it. With a minimum of (400,
            // 300), a request of (400, 301) is applied. Requests of (400, 300) or (399, 500) leave
            // the panel size unchanged.
            if (aPreferredSize.x >= m_MinSize.x && aPreferredSize.y > m_MinSize.y)
                m_PanelTransform.sizeDelta = aPreferredSize;
        }

        public void SetResultCallback(Action<EDialogResult> aCallback)
        {
            mCallback = aCallback;
        }

        public void SetCloseOnOutsideClick(bool aValue)
        {
            mCloseOnOutsideClick = aValue;
        }

        /// <summary>
        /// Closes without calling mCallback, so a caller waiting for a result gets none when the
        /// popup is dismissed this way.
        /// </summary>
        public void OnOutsideClick()
        {
            if (mCloseOnOutsideClick)
            {
                ScreenManager.Instance.HideScreen(this);
            }
        }

        public void SetStyle(EPopupStyle aStyle)
        {
            mStyle = aStyle;

            // Ok shows one button and every other style shows two. A red button replaces its
            // normal counterpart on the same side.
            switch (aStyle)
            {
                case EPopupStyle.Ok:
                    m_ConfirmButton.gameObject.SetActive(true);
                    m_CancelButton.gameObject.SetActive(false);
                    m_RedConfirmButton.gameObject.SetActive(false);
                    m_RedCancelButton.gameObject.SetActive(false);

                    // Reparenting keeps the old local offset, so anchoredPosition is zeroed to
                    // snap the button onto the new anchor.
                    m_ConfirmButton.transform.SetParent(m_AnchorCenter.transform);
                    m_ConfirmButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                    // Only an empty label gets the localized default, so text from SetButtonText
                    // survives whichever order the calls come in.
                    if (string.IsNullOrEmpty(m_ConfirmButtonLabel.text))
                        m_ConfirmButtonLabel.text = ScriptLocalization.Get("UI/POPUP/CONFIRM_LABEL");

                    break;
                case EPopupStyle.Yes_No:
                    m_ConfirmButton.gameObject.SetActive(true);
                    m_CancelButton.gameObject.SetActive(true);
                    m_RedConfirmButton.gameObject.SetActive(false);
                    m_RedCancelButton.gameObject.SetActive(false);

                    m_ConfirmButton.transform.SetParent(m_AnchorLeft.transform);
                    m_CancelButton.transform.SetParent(m_AnchorRight.transform);
                    m_ConfirmButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    m_CancelButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                    if (string.IsNullOrEmpty(m_ConfirmButtonLabel.text))
                        m_ConfirmButtonLabel.text = ScriptLocalization.Get("UI/POPUP/YES_LABEL");
                    if (string.IsNullOrEmpty(m_CancelButtonLabel.text))
                        m_CancelButtonLabel.text = ScriptLocalization.Get("UI/POPUP/NO_LABEL");

                    break;
                case EPopupStyle.Red_Confirm:
                    m_ConfirmButton.gameObject.SetActive(false);
                    m_CancelButton.gameObject.SetActive(true);
                    m_RedConfirmButton.gameObject.SetActive(true);
                    m_RedCancelButton.gameObject.SetActive(false);

                    // Red_Confirm puts the red confirm button on the left and the normal cancel
                    // button on the right.
                    m_RedConfirmButton.transform.SetParent(m_AnchorLeft.transform);
                    m_CancelButton.transform.SetParent(m_AnchorRight.transform);
                    m_RedConfirmButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    m_CancelButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                    if (string.IsNullOrEmpty(m_RedConfirmButtonLabel.text))
                        m_RedConfirmButtonLabel.text = ScriptLocalization.Get("UI/POPUP/YES_LABEL");
                    if (string.IsNullOrEmpty(m_CancelButtonLabel.text))
                        m_CancelButtonLabel.text = ScriptLocalization.Get("UI/POPUP/NO_LABEL");

                    break;
                case EPopupStyle.Red_Cancel:
                    m_ConfirmButton.gameObject.SetActive(true);
                    m_CancelButton.gameObject.SetActive(false);
                    m_RedConfirmButton.gameObject.SetActive(false);
                    m_RedCancelButton.gameObject.SetActive(true);

                    // Red_Cancel keeps the normal confirm button on the left and puts the red
                    // cancel button on the right.
                    m_ConfirmButton.transform.SetParent(m_AnchorLeft.transform);
                    m_RedCancelButton.transform.SetParent(m_AnchorRight.transform);
                    m_ConfirmButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                    m_RedCancelButton.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                    if (string.IsNullOrEmpty(m_ConfirmButtonLabel.text))
                        m_ConfirmButtonLabel.text = ScriptLocalization.Get("UI/POPUP/YES_LABEL");
                    if (string.IsNullOrEmpty(m_RedCancelButtonLabel.text))
                        m_RedCancelButtonLabel.text = ScriptLocalization.Get("UI/POPUP/NO_LABEL");

                    break;
            }
        }
        #endregion
    }
}
