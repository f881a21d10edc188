/*
 * Tints a material through UMCMaterialProperty with the colour of the highest-priority active
 * overlay, where a lower EOverlayType value wins, and plays a short white damage flash through the
 * intensity setting. Start builds the overlay list and colour table, and Init supplies the
 * material property. Both must happen before overlays are added or a flash is triggered.
 * mColorTable is indexed by the enum's int value, so its six colours must follow the enum's order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class OverlayController : FrimaEngine.UnityBehaviour
    {
        private const float DAMAGE_TAKEN_DURATION = 0.2f;       // Seconds.
        private const float DAMAGE_EFFECT_INTENSITY_MAX = 0.5f;                 // Max intensity of damage overlay (white flash when attacked).
        private const float DAMAGE_EFFECT_INCREMENT = 0.05f;                    // Change in intensity of damage overlay per frame (Value changed every frame to get flash effect).

        private static readonly Color SELECTION_OFFENSIVE_COLOR = new Color(1f, 0.44f, 0.44f);
        private static readonly Color SELECTION_DEFENSIVE_COLOR = new Color(0.5f, 0.71f, 0.76f);
        private static readonly Color FROZEN_COLOR = new Color(0.64f, 0.95f, 1f);
        private static readonly Color SLOWED_COLOR = new Color(0.64f, 0.95f, 1f);
        private static readonly Color PETRIFIED_COLOR = new Color(0.75f, 0.75f, 0.75f);

        private EOverlayType mCurrentOverlay = EOverlayType.None;
        private List<EOverlayType> mOverlayList;
        private UMCMaterialProperty mUMCMaterialProperty;

        private bool mDamageOverlayEnabled = false;                // True if enemy attacked by player.
        private float mDamageOverlayTime = 0f;                     // Time before damage overlay is removed.
        private float mCurrentIntensity = 0f;                      // Intensity of damage overlay.
        /// <summary>
        /// Indexed by (int)EOverlayType and filled in Start.
        /// </summary>
        private List<Color> mColorTable;

        private void Start()
        {
            mOverlayList = new List<EOverlayType>();
            mColorTable = new List<Color>();
            mColorTable.Add(Color.white);
            mColorTable.Add(SELECTION_OFFENSIVE_COLOR);
            mColorTable.Add(SELECTION_DEFENSIVE_COLOR);
            mColorTable.Add(FROZEN_COLOR);
            mColorTable.Add(SLOWED_COLOR);
            mColorTable.Add(PETRIFIED_COLOR);
        }

        private void Update()
        {
            if (mDamageOverlayEnabled)
            {
                // Intensity rises by a fixed step per frame rather than per second, so it reaches
                // 0.5 after 10 frames. At 60 frames per second that happens inside the 0.2 s
                // duration; at 30 frames per second the flash ends after about 6 frames, at around
                // 0.3.
                if (mCurrentIntensity < DAMAGE_EFFECT_INTENSITY_MAX)
                {
                    mCurrentIntensity += DAMAGE_EFFECT_INCREMENT;
                }
                mUMCMaterialProperty.SetIntensity(mCurrentIntensity);

                mDamageOverlayTime -= Time.deltaTime;
                if (mDamageOverlayTime <= 0f)
                {
                    RemoveDamageOverlay();
                }
            }
        }

        public void Init(UMCMaterialProperty aMaterialPropertyBlock)
        {
            mUMCMaterialProperty = aMaterialPropertyBlock;
        }

        /// <summary>
        /// Restarts the timer but keeps the current intensity, so repeated hits lengthen the flash
        /// without restarting its ramp.
        /// </summary>
        public void AddDamageOverlay()
        {
            mDamageOverlayEnabled = true;
            mDamageOverlayTime = DAMAGE_TAKEN_DURATION;
        }

        /// <summary>
        /// Returns intensity to zero on both this object and the material.
        /// </summary>
        private void RemoveDamageOverlay()
        {
            mDamageOverlayEnabled = false;
            mCurrentIntensity = 0f;
            mUMCMaterialProperty.SetIntensity(0f);
        }

        public void AddOverlay(EOverlayType aOverlayType)
        {
            // The list can hold duplicates, so a type added twice needs two removals before it
            // stops showing.
            mOverlayList.Add(aOverlayType);
            // A lower enum value has priority; the first overlay always shows while
            // mCurrentOverlay is None, since None is the lowest enum value.
            if (mCurrentOverlay == EOverlayType.None || aOverlayType < mCurrentOverlay)
            {
                ShowNextOverlay();
            }
        }

        public void RemoveOverlay(EOverlayType aOverlayType)
        {
            // List.Remove takes out only the first match and does nothing if the type is absent.
            // The tint goes back to white when the shown overlay is removed, and any overlay still
            // listed is then applied.
            mOverlayList.Remove(aOverlayType);
            if (aOverlayType == mCurrentOverlay)
            {
                mUMCMaterialProperty.SetTint(Color.white);
            }

            if (mOverlayList.Count > 0)
            {
                ShowNextOverlay();
            }
            else
            {
                mCurrentOverlay = EOverlayType.None;
            }
        }

        /// <summary>
        /// Sorts ascending and applies the colour of the first entry, which is the lowest enum
        /// value. The list must not be empty.
        /// </summary>
        private void ShowNextOverlay()
        {
            SortOverlayListByPriority();
            mCurrentOverlay = mOverlayList[0];
            Color newColor = mColorTable[(int)mCurrentOverlay];
            mUMCMaterialProperty.SetTint(newColor);
        }

        private void SortOverlayListByPriority()
        {
            mOverlayList.Sort(CompareOverlayPriority);
        }

        /// <summary>
        /// Orders overlays by ascending enum value, which is the priority order.
        /// </summary>
        private static int CompareOverlayPriority(EOverlayType aOverlayA, EOverlayType aOverlayB)
        {
            return aOverlayA < aOverlayB ? -1 : aOverlayA > aOverlayB ? 1 : 0;
        }
    }
}
