/*
 * Plays a pooled card-flip effect at this object's position and tints it with the color last
 * passed to SetTintColor.
 */
using UnityEngine;
using FrimaEngine;

namespace toa {
    public class CardFlipAnimation : UnityBehaviour {

        FxAnim mFxAnim;
        Color mTintColor;

        public void OnCardFlipped() {

            mFxAnim = GameController.MGRFx.GetFromFxAnimPool(EFxAnim.CardFlipped);
            mFxAnim.transform.position = transform.position;
            mFxAnim.PlayStartAnim();
            // Without an earlier SetTintColor call, this applies the default all-zero Color.
            mFxAnim.SetTintColor(mTintColor);
        }

        public void SetTintColor(Color aColor) {
            mTintColor = aColor;
        }
    }
}
