/*
 * Renders the single-target cursor and picks one actor from those inside the trigger. Each frame
 * UpdateSelection drops null or invisible actors and chooses the nearest remaining one. Snap then
 * locks the cursor onto that actor while it is within snap distance, and otherwise lets the cursor
 * spin freely. SetPosition applies a camera-dependent z offset and keeps the cursor within the
 * battleground's z limits.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class SingleTarget : BaseTarget
    {
        [SerializeField]
        private Sprite m_SpriteSingleAlly;
        [SerializeField]
        private Sprite m_SpriteSingleEnemy;
        private bool mIsSnap;
        private float mOffset;
        private SpriteRenderer mRenderer;
        private float mSnapDistance;
        private float mTargetRotationSpeed;
        /// <summary>
        /// Reused every frame to avoid reallocating; only this copy is sorted by distance.
        /// </summary>
        private List<STargetInfo> mOrderedByDistance = new List<STargetInfo>();

        private struct STargetInfo
        {
            public Actor mActor;
            public float mDistanceFromTarget;
        }

        public void Awake()
        {
            this.mRenderer = base.GetComponent<SpriteRenderer>();
            this.mSnapDistance = MonoSingleton<ParameterManager>.Instance.GetSnapDistance();
            this.mTargetRotationSpeed = MonoSingleton<ParameterManager>.Instance.GetSnapSpeed();
            this.mOffset = 0f;
        }

        public override void SetColor(ETargetColor aColor)
        {
            switch (aColor)
            {
                case ETargetColor.Red:
                    this.mRenderer.sprite = this.m_SpriteSingleEnemy;
                    break;

                case ETargetColor.Blue:
                    this.mRenderer.sprite = this.m_SpriteSingleAlly;
                    break;

                case ETargetColor.Green:
                    this.mRenderer.sprite = this.m_SpriteSingleAlly;
                    break;
            }
        }

        /// <summary>
        /// BattlegroundLimit.x is the lower and .y the upper z bound.
        /// </summary>
        public override void SetPosition(Vector3 aPos)
        {
            aPos.z += this.mOffset;
            Vector2 battlegroundLimit = MonoSingleton<Battleground>.Instance.BattlegroundLimit;
            aPos.z = Mathf.Clamp(aPos.z, battlegroundLimit.x, battlegroundLimit.y);
            this.m_ManualTarget.transform.position = aPos;
        }

        public void Start()
        {
            base.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            float zFw;
            Vector3 forward = MonoSingleton<Battleground>.Instance.ActiveCamera.transform.forward;
            zFw = forward.z;
            // Half the sprite's z depth scaled by the camera's forward z. Example: a depth of 2
            // with forward z 0.8 gives an offset of 0.8.
            this.mOffset = this.mRenderer.bounds.size.z * (zFw * 0.5f);
            this.mIsSnap = false;
        }

        public override void UpdateSelection(ref List<Actor> aActorSelected, ref Actor aValidSelection)
        {
            Vector3 mCurrentPos = this.m_ManualTarget.transform.position;
            this.mOrderedByDistance.Clear();
            aValidSelection = null;
            // Null or invisible actors are dropped from the shared list here, while the rest keep
            // their original order.
            for (int i = 0; i < aActorSelected.Count; i++)
            {
                if (aActorSelected[i] && aActorSelected[i].IsVisible)
                {
                    STargetInfo info = new STargetInfo();
                    info.mActor = aActorSelected[i];
                    info.mDistanceFromTarget = Vector3.Distance(mCurrentPos, info.mActor.GetPosition(ECoordSpace.Global));
                    this.mOrderedByDistance.Add(info);
                }
            }
            aActorSelected.Clear();
            for (int i = 0; i < this.mOrderedByDistance.Count; i++)
            {
                aActorSelected.Add(this.mOrderedByDistance[i].mActor);
            }
            this.mOrderedByDistance.Sort((STargetInfo aInfoA, STargetInfo aInfoB) =>
            {
                return aInfoA.mDistanceFromTarget.CompareTo(aInfoB.mDistanceFromTarget);
            });
            // The nearest actor becomes the selection even beyond snap distance; snapping is only
            // a visual step.
            if (this.mOrderedByDistance.Count > 0)
            {
                aValidSelection = this.mOrderedByDistance[0].mActor;
                this.Snap(this.mOrderedByDistance[0].mActor, this.mOrderedByDistance[0].mDistanceFromTarget);
            }
            else
            {
                this.Snap(null, 0f);
            }
        }

        /// <summary>
        /// When free, the cursor locks on once an actor comes within mSnapDistance and its rotation
        /// resets. While locked, it follows the actor until that actor moves out of range or none
        /// remains.
        /// </summary>
        private void Snap(Actor aActor = null, float aDistance = 0f)
        {
            if (!this.mIsSnap)
            {
                if (aActor && (aDistance <= this.mSnapDistance))
                {
                    this.m_ManualTarget.transform.position = aActor.GetPosition(ECoordSpace.Global);
                    base.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                    this.mIsSnap = true;
                }
            }
            else if (aActor)
            {
                if (aDistance <= this.mSnapDistance)
                {
                    this.m_ManualTarget.transform.position = aActor.GetPosition(ECoordSpace.Global);
                }
                else
                {
                    this.mIsSnap = false;
                }
            }
            else
            {
                this.mIsSnap = false;
            }
            if (!this.mIsSnap)
            {
                // Spins mTargetRotationSpeed degrees per second about the up axis while free.
                base.transform.Rotate(Vector3.up, this.mTargetRotationSpeed * Time.deltaTime);
            }
        }

        public override void SetSize(float aSize) { }
    }
}
