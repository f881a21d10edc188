/*
 * Base drop zone for dragged cards. Subclasses override the virtual hooks to accept, refuse or
 * react to cards and stacks. The defaults allow every drag and every take, play a drag sound when
 * a drag starts, and otherwise do nothing. Init must supply the stack manager before IsInside is
 * called.
 */
using UnityEngine;
using FrimaEngine;

namespace toa
{
	public class CardListener : UnityBehaviour
	{
        protected CardStackManager mStackManagerRef = null;

        public virtual bool CanDrag(CardItem aCard)
        {
            return true;
        }

        public virtual bool CanTakeCard(CardItem aCard)
        {
            return true;
        }

        public virtual void CardRemoved(CardItem aCard)
        {
        }

        public virtual void Drag(CardItem aCard, Vector3 aPosition)
        {
        }

        public virtual void DragCancelled(CardItem aCard)
        {
        }

        public void Init(CardStackManager aStackManagerRef)
        {
            mStackManagerRef = aStackManagerRef;
        }

        public virtual void InitDrag(CardItem aCard)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardDrag.ToString(), 1f, 0f, 0f);
        }

        public virtual void EndDrag(CardItem aCard)
        {
        }

        public bool IsInside(Vector3 aPosition)
        {
            // Tests the screen point against the serialized rectangle using the stack manager's UI
            // camera, so this throws if Init was never called.
            return RectTransformUtility.RectangleContainsScreenPoint(m_RectZone, aPosition, mStackManagerRef.UICamera);
        }

        public virtual void TakeCard(CardItem aCard)
        {
        }

        public virtual void TakeStack(CardStack aStack)
        {
        }

        public virtual void Clear()
        {
        }

        [SerializeField]
        private RectTransform m_RectZone = null;
	}
}
