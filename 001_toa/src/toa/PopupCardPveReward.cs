/*
 * Presents a CardReward given through InitInfos, driven by an Animator. The reward is moved under
 * the parent, enlarged and displayed, then the "In" animation starts a frame later. A click closes
 * the Animator, but only once the reward display has finished. Update polls the Animator state
 * each frame: it plays the rarity sound once on "Idle", and once on "Hidden" it dispatches
 * OnRewardCardPopupClosed and hides the screen.
 */
using System.Collections;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class PopupCardPveReward : ToaUIScreen
	{
		[SerializeField] private Transform m_CardRewardParent;
		[SerializeField] private Animator m_Animator;
		private CardReward mCardReward;
		private bool mCardIsHidden;
		private bool mRaritySoundPlayed;
		public override void InitInfos(object aInfos)
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardZoom.ToString(), 1f, 0f, 0f);
			this.mCardReward = (CardReward)aInfos;
		}
		public void Start()
		{ 
			StartCoroutine(this.InitializePopup());
		}
		private IEnumerator InitializePopup()
		{
			this.mCardReward.transform.SetParent(this.m_CardRewardParent);
			this.mCardReward.transform.localPosition = Vector3.zero;
			this.mCardReward.transform.localScale = new Vector3(1.8f, 1.8f, 1.8f);

			this.mCardReward.DisplayReward(null);

			// The open animation starts one frame after the reward is parented and displayed.
			yield return null;

			this.m_Animator.SetBool("isOpen", true);
			this.m_Animator.Play("In");
			
			yield return null;
			
			this.mCardIsHidden = false;
		}
		public void OnMouseDown()
		{
			// Clicks before the reward display completes are ignored.
			if (this.mCardReward.IsDisplayCompleted())
			{
				this.mCardReward.HideNewCardAnimation(null);

				this.m_Animator.SetBool("isOpen", false);
			}
		}
		protected override void Update()
		{
			AnimatorStateInfo tAnimatorState = this.m_Animator.GetCurrentAnimatorStateInfo(0);
			// Each flag lets its branch fire once; since "Idle" is checked first, only one branch
			// can act per frame.
			if (tAnimatorState.IsName("Idle") && !this.mRaritySoundPlayed)
			{
				this.mRaritySoundPlayed = true;
				this.mCardReward.PlayRaritySfx();
			}
			else if (this.m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") && !this.mCardIsHidden)
			{
				this.mCardIsHidden = true;
				MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnRewardCardPopupClosed, new object[]
				{
					this.mCardReward
				});
				MonoSingleton<SceneManager>.Instance.HideScreen(toa.EScreen.POPUP_CardPveReward);
			}
		}
	}
}
