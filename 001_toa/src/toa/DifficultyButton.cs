/*
 * A difficulty-select button. Initialize stores an id, writes the level and localized title texts,
 * and picks the flag and number sprites for ids 0 to 4. Pointer events drive Animator triggers,
 * and a click reports the stored id through OnClickedAction. Lock, Unlock and Select drive further
 * Animator states for the owner.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace toa
{
    public class DifficultyButton : UIBehaviour,IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// These strings must match trigger parameter names on the Animator controller.
        /// </summary>
        private const String m_HighlightedTrigger = "Highlighted";
        private const String m_LockedTrigger = "Locked";
        private const String m_NormalTrigger = "Normal";
        private const String m_PressedTrigger = "Pressed";
        private const String m_UnlockedTrigger = "Unlocking";

        /// <summary>
        /// Receives m_Id on click; if it is null, clicks are ignored.
        /// </summary>
        public Action<int> OnClickedAction;

        [SerializeField]
        private Animator m_Animator;

        [SerializeField]
        private TextMeshProUGUI m_LevelText;

        [SerializeField]
        private ImageIgloo m_BackImage;
        [SerializeField]
        private ImageIgloo m_DifficultyImage;
        [SerializeField]
        private TextMeshProUGUI m_TitleText;
        [SerializeField]
        private TextMeshProUGUI m_TitleTextShadow;

        /// <summary>
        /// Set only by Initialize, and used both as the click payload and to choose the sprites.
        /// </summary>
        private int m_Id;

        public void Initialize(int aId,string aLevel, String aTitle)
        {
            m_Id = aId;

            // aLevel is inserted as given and the word "Level" is not localized, so "5" becomes
            // "Level 5+".
            m_LevelText.text = "Level " + aLevel + "+";
            // The title key is aTitle prefixed with "UI/", and the same localized string fills
            // both the text and its shadow.
            m_TitleText.text = ScriptLocalization.Get("UI/" + aTitle);
            m_TitleTextShadow.text = ScriptLocalization.Get("UI/" + aTitle);
            SetBackImage();
            SetDifficultyImage();
        }

        private void SetBackImage()
        {
            // Ids outside 0 to 4 leave this name empty, and the empty name is still assigned to
            // SpriteName.
            string lBackImageName = String.Empty;
             
            switch (m_Id)
            {
                case 0:
                    lBackImageName = "UI_IMG_DifficultyFlag_Beginner";
                    break;
                case 1:
                    lBackImageName = "UI_IMG_DifficultyFlag_Easy";
                    break;
                case 2:
                    lBackImageName = "UI_IMG_DifficultyFlag_Medium";
                    break;
                case 3:
                    lBackImageName = "UI_IMG_DifficultyFlag_Hard";
                    break;
                case 4:
                    lBackImageName = "UI_IMG_DifficultyFlag_Expert";
                    break;
            }

            this.m_BackImage.SpriteName = lBackImageName;
        }

        private void SetDifficultyImage()
        {
            string lDifficultyImageName = String.Empty;

            // Uses the same id-to-difficulty order as SetBackImage, so flag and number always
            // agree.
            switch (m_Id)
            {
                case 0:
                    lDifficultyImageName = "UI_IMG_DifficultyNumber_Beginner";
                    break;
                case 1:
                    lDifficultyImageName = "UI_IMG_DifficultyNumber_Easy";
                    break;
                case 2:
                    lDifficultyImageName = "UI_IMG_DifficultyNumber_Medium";
                    break;
                case 3:
                    lDifficultyImageName = "UI_IMG_DifficultyNumber_Hard";
                    break;
                case 4:
                    lDifficultyImageName = "UI_IMG_DifficultyNumber_Expert";
                    break;
            }

            this.m_DifficultyImage.SpriteName = lDifficultyImageName;
        }

        public void Lock()
        {
            m_Animator.SetTrigger(m_LockedTrigger);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnClickedAction != null)
            {
                OnClickedAction(m_Id);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_Animator.SetTrigger(m_PressedTrigger);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_Animator.SetTrigger(m_HighlightedTrigger);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Both exit and release return the button to Normal.
            m_Animator.SetTrigger(m_NormalTrigger);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            m_Animator.SetTrigger(m_NormalTrigger);
        }

        public void Select(bool aSelected)
        {
            // Selected is a bool parameter, so unlike the triggers it persists until it is changed
            // again.
            m_Animator.SetBool("Selected", aSelected);
        }

        public void Unlock()
        {
            // Unlock fires the "Unlocking" trigger.
            m_Animator.SetTrigger(m_UnlockedTrigger);
        }
    }
}
