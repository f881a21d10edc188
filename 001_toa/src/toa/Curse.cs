/*
 * Area spell that puts a curse buff on each enemy actor entering its trigger and removes it when
 * the actor leaves or the spell ends. The amount comes from the card stats and level. OnTick is
 * empty, so the buff carries the effect while the area ticks for the spell duration.
 */
using System.Collections.Generic;
using UnityEngine;
using AllalorEngine = FrimaEngine;

namespace toa
{
    public class Curse : AoeSpell
    {
        float mAmount;

        FxAnim mSpellAnimFloor;
        FxAnim mSpellAnimTop;

        FxParticle mSpellFxParticle;

        public Curse() { }

        public void Awake () {

            GameController.MGRFx.CreateFxAnimPool(EFxAnim.CurseTop);
            GameController.MGRFx.CreateFxAnimPool(EFxAnim.CurseFloor);
            GameController.MGRFx.CreateFxParticlePool(EFxParticle.Curse);

            // The pools are created first, so they exist before the base Awake runs.
            base.Awake();

        }

        protected override void Initialize()
        {
            // Called first: the base clears the tracked actors and sets the duration before this
            // override picks the opponent side.
            base.Initialize();
            mTargetSide = EPlayerUtils.GetOpponent(mOwner);
            // Unlike the base TotalDamage, this amount is not rounded.
            mAmount = GetQuadraticValue(mInfo.statA, mInfo.statB, mInfo.statC, mCardLevel);

            mSpellAnimTop = CreateFxAnim(EFxAnim.CurseTop, true);
            mSpellAnimFloor = CreateFxAnim(EFxAnim.CurseFloor, true);


            GameController.MGRFx.FxOffsetFront(mSpellAnimTop.transform);

            mSpellAnimTop.PlayStartAnim();
            mSpellAnimFloor.PlayStartAnim();

            mSpellFxParticle = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Curse);
            
            mSpellFxParticle.transform.SetParent(this.transform);
            mSpellFxParticle.transform.localPosition = Vector3.zero;

            // Started after the effects are set up; from here on, actors entering the trigger get
            // the buff.
            ActivateTick();

            AllalorEngine.MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_Battle_Spell_Curse.ToString(), 1.0f, 0.0f, 0.0f);
        }

        protected override void OnDone()
        {
          
            // The list is not cleared here; the next Initialize clears it.
            for (int i = 0; i < mActorInArea.Count; ++i) {
                if (mActorInArea[i] != null) {
                    /* This might happen if the actor died during the duration of the spell */
                    mActorInArea[i].Buffs.Remove(BuffCurse.BuffID);
                }
            }
          
            mSpellAnimTop.PlayEndAnim();
            mSpellAnimFloor.PlayEndAnim();


            AllalorEngine.MonoSingleton<AllalorEngine.AudioManager>.Instance.StopSound(ESfx.SFX_Battle_Spell_Curse.ToString());
        }


        protected override void OnTick()
        {
        }

        protected override void OnEnterActor(Actor aActor) {
            Buff tBuff = FactoryBuff.CreateCurseBuff(aActor, mAmount, true);
            aActor.Buffs.Add(tBuff);
        }

        protected override void OnLeaveActor(Actor aActor) {
            aActor.Buffs.Remove(BuffCurse.BuffID);
        }

        protected override void RegisteredSpellDestroyed()
        {
          // The particle taken from the pool is destroyed before the spell is.
          mSpellFxParticle.ForceDestroy();          
          GameController.Spell.Destroy(this, true);
        }
    }
}
