/*
 * Holds the deck, graveyard, hand and mulligan anchors and runs the card tutorial steps. Start
 * subscribes to the card and starting-hand tutorial events and aligns the hand with a guide placed
 * under the first screen camera. The starting-hand handler replaces its own listener with a
 * card-removed one, which then lifts the blocker and points a tap finger at the tutorial anchor.
 * Update shows or hides the drag finger during the first in-game tutorial step.
 */
using UnityEngine;

namespace toa
{
    public class ScreenCards : FrimaEngine.UIScreen
    {
        public Transform m_Deck;
        public Transform m_Graveyard;
        public Transform m_Hand;
        public Transform m_Mulligan;

        [SerializeField]
        private TutorialBlockerCanvas m_CardBlocker;
        [SerializeField]
        private GameObject m_TutorialHandAnchorPoint;
		[SerializeField]
		private RectTransform m_HandReferenceGuide;


        public void Start()
        {
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnCardTutorial, OnCardTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnStartingHandTutorial, OnStartingHandTutorial);

			// Moves the guide under the first screen camera and copies only its local Y onto the
			// hand. The hand's X and Z stay unchanged.
			m_HandReferenceGuide.transform.SetParent (m_ScreenCameras [0].transform);

			Vector3 hPos = m_Hand.transform.localPosition;
			hPos.y = m_HandReferenceGuide.transform.localPosition.y;
			m_Hand.transform.localPosition = hPos;

        }

        private void OnCardTutorial(bool aIsStart)
        {
            // Pairs with ScreenBattleHud's handler for the same event: here the card blocker
            // follows aIsStart, and the finger is shown or the drag finger hidden.
            m_CardBlocker.EnableTutorial(aIsStart);

            if (aIsStart)
            {
                Player.CurrentPlayer.ShowTutorialFinger(true);
            }
            else
            {
                TutorialManager.Instance.HideDragFinger();
            }
        }

        private void OnStartingHandTutorial()
        {
            // Runs once: it unsubscribes itself and arms OnCardRemovedTutorial, which also
            // unsubscribes itself.
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnStartingHandTutorial, OnStartingHandTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnCardRemovedTutorial, OnCardRemovedTutorial);

            m_CardBlocker.EnableTutorial(true);
            Player.CurrentPlayer.ShowTutorialStartingHand(true);
        }

        private void OnCardRemovedTutorial()
        {
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCardRemovedTutorial, OnCardRemovedTutorial);
            m_CardBlocker.DisableTutorial();
            Player.CurrentPlayer.ShowTutorialStartingHand(false);

            TutorialManager.Instance.PlayTapFinger(m_TutorialHandAnchorPoint, Vector3.one, Vector3.zero, 0f);
        }

        public void Update()
        {
            // With a full tank and cards in hand it calls ShowTutorialFinger(false). A tank that
            // is not full hides the drag finger.
            if (TutorialManager.Instance.Step == TutorialManager.ETutorialStep.STEP_STAGE_01_IN_GAME)
            {
                if (Player.CurrentPlayer.EssenceTank.IsFull)
                {
                    if (!Player.CurrentPlayer.IsHandEmpty)
                    {
                        Player.CurrentPlayer.ShowTutorialFinger(false);
                    }
                }
                else
                {
                    TutorialManager.Instance.HideDragFinger();
                }
            }
        }

        protected void OnDestroy()
        {
            base.OnDestroy();

            // Removing both one-shot tutorial handlers again also covers a screen destroyed before
            // they ran.
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCardRemovedTutorial, OnCardRemovedTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnCardTutorial, OnCardTutorial);
            FrimaEngine.MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnStartingHandTutorial, OnStartingHandTutorial);
        }
    }
}
