/*
 * Ground spell that finds enemy actors in range when cast and places a stalagmite effect on each
 * of up to three of them, picking the highest health first. Damage is applied to those same actors
 * when the first effect fires a named frame event. If no target is found, the spell destroys
 * itself at once.
 */
using UnityEngine;
using FrimaEngine;
using System.Collections.Generic;

namespace toa 
{
	public class Stalagmite : Spell 
	{
		float mDamage;

		List<Actor> mActorList = new List<Actor>();
		List<FxAnim> mSpellAnimList = new List<FxAnim>();

		public void Awake()
		{
			GameController.MGRFx.CreateFxAnimPool(EFxAnim.StalagmiteTop);
			base.Awake();
		}

		protected override void Initialize()
		{
			// Damage comes from a quadratic of the three card stats and the card level, rounded to
			// a whole number.
			mDamage = Mathf.Round(GetQuadraticValue(mInfo.statA,mInfo.statB,mInfo.statC,mCardLevel));

			mActorList.Clear();
			mActorList = MonoSingleton<Battleground>.Instance.GetActorsEnemyInRange(mOwner, this.transform.position, mInfo.targetScale,ETagFilter.ANY,Tags.Ground, Tags.Hideout);
			// Removes only the first hideout found, and only if another actor remains, so a lone
			// hideout is still hit.
			PrioritizeMinionOverHideout();

			if (mActorList.Count > 0)
			{
				// Sorts by descending health; e.g. health 50, 120, 80 becomes 120, 80, 50, so the
				// first three entries are the healthiest.
				mActorList.Sort((Actor aActorA, Actor aActorB) => 
					{
						float A = aActorA.Health.Value;
						float B = aActorB.Health.Value;
						return -A.CompareTo(B);
					});

				for (int i = 0; i < mActorList.Count; ++i)
				{
					if (i < 3)
					{
						mSpellAnimList.Add(CreateFxAnim(EFxAnim.StalagmiteTop, true));
						if(i == 0)
						{
							// Only the first effect gets the handler, so all targets are damaged
							// once from a single event and not once per effect.
							mSpellAnimList[i].OnFrameEvent += OnStalagmiteActive;
						}
						mSpellAnimList[i].transform.position = mActorList[i].transform.position;
						GameController.MGRFx.FxOffsetFront(mSpellAnimList[i].transform);
						mSpellAnimList[i].PlayStartAnim();
					}
				}

				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Battle_Spell_Stalagmites.ToString());
			}
			else
			{
				GameController.Spell.Destroy(this);
			}
		}

		private void PrioritizeMinionOverHideout()
		{
			int hideout_index = -1;
			for (int i=0; i<mActorList.Count; ++i)
			{
				if(mActorList[i].Tag.HasOneTag(Tags.Hideout))
				{
					hideout_index = i;
					break;
				}
			}
			if(hideout_index > -1 && mActorList.Count > 1)
			{
				mActorList.RemoveAt(hideout_index);
			}
		}

		protected override void RegisteredSpellDestroyed()
		{
			mActorList.Clear();
			GameController.Spell.Destroy(this);
		}

		void OnStalagmiteActive (FxAnim aFxAnim, string aName)
		{
			if(aName.Equals("fe_stalagmite_01"))
			{
				MonoSingleton<Battleground>.Instance.CameraShake(new Vector3(0,0.2f,0),0.5f,0.2f,-1);

				for(int i = 0; i < mActorList.Count; ++i)
				{
					if(i < 3)
					{
						// spellReduction is the fraction of damage removed; e.g. mDamage 100 with
						// reduction 0.25 deals 75.
						float damage 	= mDamage - (mDamage * mActorList[i].Info.spellReduction);
						MonoSingleton<CommandFacade>.Instance.DamageCommand(mActorList[i],damage);
					}
				}
				// Unsubscribing after the first match stops a later frame event of the same name
				// from dealing damage again.
				aFxAnim.OnFrameEvent -= OnStalagmiteActive;
			}
		}
	}
}
