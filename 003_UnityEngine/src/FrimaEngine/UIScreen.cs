using UnityEngine;

namespace FrimaEngine
{
    /// <summary>
    /// A screen or popup shown by ScreenManager. InitInfos receives the show request's info
    /// before Start. Escape (Android back) calls OnBackPressed on the top screen until a
    /// subclass sets BackPressed.
    /// </summary>
    public class UIScreen : UnityBehaviour
    {
        /// <summary>Set by a screen whose back action is under way; further back presses are ignored.</summary>
        public bool BackPressed;

        [SerializeField]
        protected Camera[] m_ScreenCameras;

        /// <summary>Receives the info object passed to ScreenManager.ShowAndGetScreen.</summary>
        public virtual void InitInfos(object aInfos)
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void Update()
        {
            if (!BackPressed && Input.GetKeyDown(KeyCode.Escape) && ScreenManager.IsInstantiated && ScreenManager.Instance.IsTopScreen(this))
            {
                OnBackPressed();
            }
        }

        /// <summary>The back key was pressed while this screen was on top.</summary>
        protected virtual void OnBackPressed()
        {
        }

        protected override void OnDestroy()
        {
            if (ScreenManager.IsInstantiated)
            {
                ScreenManager.Instance.Forget(this);
            }
            base.OnDestroy();
        }
    }

    /// <summary>Holds the screen's Animator (show/hide states).</summary>
    public class UIScreenAnimator : UnityBehaviour
    {
        public Animator m_Animator;

        private void Awake()
        {
            if (m_Animator == null)
            {
                m_Animator = GetComponent<Animator>();
            }
        }
    }
}
