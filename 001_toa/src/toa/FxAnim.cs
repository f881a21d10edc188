/*
 * Plays a pooled effect animation through the required UMCAnimation, which Start builds from a
 * RuntimeMovieClip. When the clip is ready, Init applies the sorting settings, hooks the
 * completion, start and frame callbacks, and deactivates the object if it is pooled. Playback runs
 * "in", then "idle" if the clip has one, or else the effect is stopped and returned to the FX
 * pool; completing "out" also ends in that return. Each callback is re-raised as a public event
 * carrying this component and the animation name.
 */
using UnityEngine;
using FrimaEngine;

namespace toa
{
	[RequireComponent(typeof(UMCAnimation))]
	public class FxAnim : UnityBehaviour
	{
		[SerializeField]
		private string m_SortingLayerName = string.Empty;
	
		[SerializeField]
		private int m_SortingOrder;

		[SerializeField]
		private EFxAnim m_FxAnimType = EFxAnim.None;

		public delegate void FxAnimEvent(FxAnim aFxAnim);
		public delegate void FxAnimNameEvent(FxAnim aFxAnim, string aName);
		public event FxAnimNameEvent OnAnimCompleted;
		public event FxAnimEvent OnAnimDestroyed;
		public event FxAnimNameEvent OnAnimStarted;
		public event FxAnimNameEvent OnFrameEvent;

		private UMCAnimation mAnimation;
		private string mCurrentAnimName = string.Empty;
		private Renderer mRenderer;
        /// <summary>
        /// Defaults to true, so the object is deactivated once it is ready unless UseInPool(false)
        /// is called before Init runs.
        /// </summary>
        private bool mUseInPool = true;

		public string CurrentAnimName
		{
			get { return mCurrentAnimName; }
		}

		public float CurrentDuration
		{
			get { return mAnimation.CurrentDuration; }
		}

		public EFxAnim FxAnimType
		{
			get { return m_FxAnimType; }
		}

        public void Awake()
        {
            mAnimation = GetComponent<UMCAnimation>();
        }

		public void PlayEndAnim()
		{
			Play("out");
		}

		public void PlayStartAnim()
		{
			Play("in");
		}

        public void Start()
		{
			mAnimation.Create(GetComponent<RuntimeMovieClip>(), Init);
			
		}

        private void Init(MovieClipSkeleton aSender)
        {
            mRenderer = GetComponent<Renderer>();
            // Handlers and the pooled deactivation are set up only when a Renderer is present;
            // without one, completion never triggers the idle or pool-return steps.
            if (mRenderer != null)
            {
                mRenderer.sortingLayerName = m_SortingLayerName;
                mRenderer.sortingOrder = m_SortingOrder;

                mAnimation.AddCompletedEventHandler(OnCompleted);
                mAnimation.AddStartEventHandler(OnStarted);
                mAnimation.AddFrameEventHandler(OnFrame);

                gameObject.SetActive(!mUseInPool);
            }
        }

		public void UseInPool(bool aUseInPool)
		{
			mUseInPool = aUseInPool;
		}

		public void Show(bool aShow)
		{
            // Relies on Unity's object-to-bool conversion: the branch runs only when the renderer
            // exists and has not been destroyed.
            if ((!mRenderer) == false)
			{
				if (aShow)
				{
					if (!mRenderer.isVisible)
					{
						mRenderer.enabled = true;
					}
				}
				else
				{
					if (mRenderer.isVisible)
					{
						mRenderer.enabled = false;
					}
				}
			}
		}

		public void SetTintColor(Color aColor)
		{
			if (mAnimation.CustomShader == null)
			{
				// The custom material property is created on the first tint, and later calls reuse
				// it.
				mAnimation.AddUMCMaterialProperty();
			}
			mAnimation.CustomShader.SetTint(aColor);
		}

		public void DestroyAnimation()
		{
			mAnimation.Stop();

			if (OnAnimDestroyed != null)
			{
				OnAnimDestroyed(this);
			}

            // The object is handed back to the FX pool instead of being destroyed, so the same
            // instance may play again.
            GameController.MGRFx.SetInFxAnimPool(gameObject);
		}

		private void OnCompleted(MovieClipSkeleton aSender)
		{
			string lName = mAnimation.GetAnimNameById(aSender.animDataId);

			if (OnAnimCompleted != null)
			{
				OnAnimCompleted(this, lName);
			}

			// Only "in" and "out" are handled; completion of any other clip, such as "idle",
			// raises the event but starts nothing.
			switch (lName)
			{
				case "in":
					if (mAnimation.ContainAnimation("idle"))
					{
						Play("idle");
					}
					else
					{
						DestroyAnimation();
					}
					break;
				case "out":
					DestroyAnimation();
					break;
			}
		}

		private void OnFrame(MovieClipSkeleton aSender, string aEventName)
		{
			if (OnFrameEvent != null)
			{
				OnFrameEvent(this, aEventName);
			}
		}

		private void OnStarted(MovieClipSkeleton aSender)
		{
			string lName = mAnimation.GetAnimNameById(aSender.animDataId);

			if (OnAnimStarted != null)
			{
				OnAnimStarted(this, lName);
			}
		}

		private void Play(string aAnimName)
		{
			// The name is stored before playback starts, so it is already set when any callback
			// from this playback reads it.
			mCurrentAnimName = aAnimName;
			mAnimation.PlayFromStart(aAnimName);
		}

		private void OnDestroy()
		{
			if(mAnimation.CustomShader != null)
			{
				mAnimation.CustomShader.SetTint(Color.white);
			}

			// Removes the three handlers added in Init so the animation keeps no references to
			// this destroyed component.
			mAnimation.RemoveCompletedEventHandler(OnCompleted);
			mAnimation.RemoveStartEventHandler(OnStarted);
			mAnimation.RemoveFrameEventHandler(OnFrame);
		}
	}
}
