/*
 * Area spell aimed at the opponent's side, hideouts included, that plays a top animation and a
 * pooled particle effect. Each tick it deals reduced damage to every actor in its area. When done,
 * it plays the end animation, stops the particles and stops the looping sound.
 */
using UnityEngine;
using FrimaEngine;

namespace toa 
{
	public class Tornado : AoeSpell 
	{
		FxAnim mSpellAnimTop;
		FxParticle mTornado;

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.TornadoTop);
			GameController.MGRFx.CreateFxParticlePool(EFxParticle.Tornado);
			base.Awake();
		}

		protected override void Initialize()
		{
			base.Initialize();

			mTargetSide = EPlayerUtils.GetOpponent(mOwner);
			mCanTargetHideout = true;

			mSpellAnimTop = CreateFxAnim(EFxAnim.TornadoTop, true);
			mTornado = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Tornado);
			// Parenting at local zero makes the particles follow the spell's position.
			mTornado.transform.SetParent(this.transform);
			mTornado.transform.localPosition = Vector3.zero;

			mSpellAnimTop.OnAnimCompleted += OnAnimTornadoComplete;
			mSpellAnimTop.PlayStartAnim();

			ActivateTick();
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Battle_Spell_Tornado.ToString());
		}

		protected override void OnDone ()
		{
			mSpellAnimTop.PlayEndAnim();
			mTornado.StopParticles();

			MonoSingleton<AudioManager>.Instance.StopSound(ESfx.SFX_Battle_Spell_Tornado.ToString());
		}

		protected override void OnTick()
		{
			for (int i = 0; i < mActorInArea.Count; ++i)
			{
				// Area entries can be null and are skipped.
				if(mActorInArea[i]!=null)
				{
					// Same reduction as single-hit spells: DamagePerTick 10 with reduction 0.5
					// deals 5 per tick.
					float damage 	= DamagePerTick - (DamagePerTick * mActorInArea[i].Info.spellReduction);
					MonoSingleton<CommandFacade>.Instance.DamageCommand(mActorInArea[i], damage);
				}
			}
		}

		protected override void RegisteredSpellDestroyed()
		{
			// OnDone only stops emission, while here the pooled particle object is
			// force-destroyed.
			mTornado.ForceDestroy();
			GameController.Spell.Destroy(this);
		}

		void OnAnimTornadoComplete (FxAnim aFxAnim, string aAnimName)
		{
			mSpellAnimTop.OnAnimCompleted -= OnAnimTornadoComplete;
		}
	}

}
