/*
 * Base class for a spell instance taken from SpellManager's pool. Play stores the template, level,
 * owner and optional target, sizes the box collider from targetScale, then calls the subclass
 * Initialize and shows the localized spell name. Animations made through CreateFxAnim are
 * registered and tracked. When the last one is destroyed, RegisteredSpellDestroyed runs, and
 * subclasses use it to hand the spell back to the manager. SetInFog toggles the renderers of those
 * animations on fog transitions.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using I2.Loc;
using UnityEngine;

namespace toa
{
	// Represent the base script for all Spell
	public abstract class Spell : UnityBehaviour
	{
		private const int SPELL_NAME_DISPLAY_Y_OFFSET = 2;

		public bool mIsInsideFog;

		public EPlayer PlayerSide { get { return mOwner; } }

		protected int mCardLevel;
		protected SpellTemplate mInfo;
		protected EPlayer mOwner;
		protected Actor mTarget;

		protected ETargetType mTargetType;

		private List<FxAnim> mRegisteredSpellAnimation = new List<FxAnim>();

		private BoxCollider mCollide;

		public string SpellName
		{
			get { return mInfo.Name; }
		}

		public ETargetType SpellTargetType { get { return mTargetType;} }

		//
		// Init and Destroy
		//
		#region Spell State

		public void Awake()
		{
			// Subclass Awake methods hide this one and must call base.Awake, or mCollide stays
			// null and GetSize returns zero.
			mCollide = GetComponent<BoxCollider>();
		}

		public Vector3 GetSize()
		{
			if (mCollide)
			{
				return mCollide.bounds.size;
			}
			return Vector3.zero;
		}

		public void OnDestroy()
		{
			base.OnDestroy();
			// Removes the spell from the active list if it is destroyed while still active;
			// Destroy also ignores spells it no longer holds.
			if (GameController.Spell.Contains(this))
			{
				GameController.Spell.Destroy(this);
			}
		}

		public void Play(
		    SpellTemplate aInfo,
		    int aCardLevel, 
		    int aPlayerSide,
		    Actor aTarget = null)
		{
			mTarget = aTarget;
			mInfo = aInfo;
			mCardLevel = aCardLevel;
			mOwner = (EPlayer) aPlayerSide;
			mTargetType = (ETargetType)mInfo.targetType;

			if (mCollide)
			{
				// Width is twice targetScale, e.g. 3 gives 6 units; height and depth are fixed.
				mCollide.size = new Vector3(mInfo.targetScale*2, 20f, 10f);
			}

			// Reset because pooled instances keep their fog state from a previous cast.
			mIsInsideFog = false;

			// Initialize runs after all fields are set, since subclasses read mInfo, mCardLevel
			// and mOwner there.
			Initialize();

			// Show spell name.
			ShowSpellName();
		}

		/// <summary>
		/// Show spell name.
		/// </summary>
		private void ShowSpellName()
		{
			// Instantiate the spell name object.
			var lSpellNameDisplay = Instantiate(Resources.Load("UI/Prefabs/PREFAB_SpellName")) as GameObject;

			// Set the object scale to a normal Vector.one.
			lSpellNameDisplay.transform.localScale = Vector3.one;

			// Set the object position to the current transform + 2 y offset.
			lSpellNameDisplay.transform.position = transform.position;

			// The prefab has no parent, so its local position is its world position, and this
			// lifts it 2 units above the spell.
			var lLocalPosition = lSpellNameDisplay.transform.localPosition;
			lLocalPosition.y += SPELL_NAME_DISPLAY_Y_OFFSET;
			lSpellNameDisplay.transform.localPosition = lLocalPosition;

			var lSpellNameScript = lSpellNameDisplay.GetComponent<SpellNameDisplay>();

			// With no current player the name object is still created but shows nothing.
			if (Player.CurrentPlayer != null)
			{
				lSpellNameScript.DisplaySpellName(ScriptLocalization.Get(mInfo.nameLocId),
					mCardLevel,
					Player.CurrentPlayer.PlayerSide == EPlayer.Player_02);
			}
		}

		protected abstract void Initialize();

		#endregion

		//
		// Actions
		//
		#region Specific Spell Behaviour

		public void SetInFog(bool aInFog)
		{
			// Only a change of state calls EnterFog or ExitFog, so repeated calls with the same
			// value do nothing.
			if (aInFog == true)
			{
				if (mIsInsideFog == false)
				{
					EnterFog();

					mIsInsideFog = true;
				}
			}
			else
			{
				if (mIsInsideFog == true)
				{
					ExitFog();

					mIsInsideFog = false;
				}
			}
		}

		#endregion

		/// <summary>
		/// Create a FxAnim.
		/// </summary>
		/// <param name="aFxAnim"></param>
		/// <param name="aIsRegistered"></param>
		/// <returns></returns>
		protected FxAnim CreateFxAnim(EFxAnim aFxAnim, bool aIsRegistered = true)
		{
			// The pooled animation is parented to the spell and zeroed so it plays at the cast
			// point; registration makes it count toward the spell's lifetime.
			var lSpellAnimTop = GameController.MGRFx.GetFromFxAnimPool(aFxAnim);
			lSpellAnimTop.transform.SetParent(transform);
			lSpellAnimTop.transform.localPosition = Vector3.zero;

			if (aIsRegistered)
			{
				mRegisteredSpellAnimation.Add(lSpellAnimTop);

				lSpellAnimTop.OnAnimDestroyed += OnAnimDestroyed;
			}

			return lSpellAnimTop;
		}

		protected virtual void EnterFog()
		{
			for (var i = 0; i < mRegisteredSpellAnimation.Count; i++)
			{
				var lRenderer = mRegisteredSpellAnimation[i].GetComponent<Renderer>();
				lRenderer.enabled = true;
			}
		}

		protected virtual void ExitFog()
		{
			for (var i = 0; i < mRegisteredSpellAnimation.Count; i++)
			{
				var lRenderer = mRegisteredSpellAnimation[i].GetComponent<Renderer>();
				lRenderer.enabled = false;
			}
		}

		/// <summary>
		/// Return the right value from a Quadratic progression.
		/// </summary>
		/// <param name="aA">First Parameter of the progression.</param>
		/// <param name="aB">Second Parameter of the progression.</param>
		/// <param name="aC">Third Parameter of the progression.</param>
		/// <param name="aLevel">Current level of the card.</param>
		/// <returns></returns>
		protected float GetQuadraticValue(float aA, float aB, float aC, float aLevel)
		{
			// Example: a 1, b 2 and c 3 at level 2 give 4 + 4 + 3 = 11.
			return (aA*aLevel*aLevel) + (aB*aLevel) + aC;
		}

		protected virtual void OnSpellAnimationDestroyed(FxAnim aFxAnim)
		{
		}

		protected virtual void RegisteredSpellDestroyed()
		{
		}

		private void OnAnimDestroyed(FxAnim aFxAnim)
		{
			OnSpellAnimationDestroyed(aFxAnim);

			aFxAnim.OnAnimDestroyed -= OnAnimDestroyed;

			mRegisteredSpellAnimation.Remove(aFxAnim);

			// Once no registered animations remain, the subclass frees the spell; a spell that
			// never registers an animation must free itself another way.
			if (mRegisteredSpellAnimation.Count == 0)
			{
				RegisteredSpellDestroyed();
			}
		}
	}
}
