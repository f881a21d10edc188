/*
 * Instant area spell that puts a frost buff on every enemy actor within mInfo.targetScale of its
 * position that matches the Trainer and Minion tags under the ANY filter. It then plays its floor
 * and top animations and its sound. It keeps no tick or trigger state, and each buff gets the
 * rounded frost time from the card stats.
 */
using System.Collections.Generic;
using UnityEngine;
using AllalorEngine = FrimaEngine;

namespace toa
{
    public class FrostBlast : Spell
    {
        List<Actor> mActorList = new List<Actor>();
        float mFrostTime;

        public FrostBlast() { }

        public void Awake()
        {
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.FrostBlastEffect);
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.FrostBlastFloor);
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.FrostBlastTop);

			base.Awake();
        }

        protected override void Initialize()
        {
            // Example: a computed value of 2.6 becomes 3.
            mFrostTime = Mathf.Round(GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel));
            mActorList.Clear();
            // Replaces the list with the battleground's result, so actors arriving later are not
            // affected.
            mActorList = AllalorEngine.MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner, transform.position, mInfo.targetScale, ETagFilter.ANY, Tags.Trainer, Tags.Minion);

            if (mActorList.Count > 0) {
                for (int i = 0; i < mActorList.Count; ++i) {
                    Buff tBuff = FactoryBuff.CreateFrostBuff(mActorList[i], mFrostTime);

                    mActorList[i].Buffs.Add(tBuff);
                }
            }

            FxAnim tSpellAnimFloor = CreateFxAnim(EFxAnim.FrostBlastFloor, true);
            FxAnim tSpellAnimTop = CreateFxAnim(EFxAnim.FrostBlastTop, true);

            // Only the top animation is pushed forward.
            GameController.MGRFx.FxOffsetFront(tSpellAnimTop.transform);

            tSpellAnimFloor.PlayStartAnim();
            tSpellAnimTop.PlayStartAnim();
            

            AllalorEngine.MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Battle_Spell_FrostBlast.ToString(), 1.0f, 0.0f, 0.0f);

        }

        protected override void RegisteredSpellDestroyed()
        {
            // Drops the actor references before the spell is destroyed.
            mActorList.Clear();
            GameController.Spell.Destroy(this, true);
        }
    }
}
