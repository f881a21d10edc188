/*
 * Drives the on-screen targeting cursor used to pick a target. Show chooses the single-target or
 * area visual, sizes the trigger collider and stores the owning side and the allegiance to look
 * for. SetPosition moves the cursor to where the mouse ray hits the ground. Actors entering the
 * trigger are filtered by allegiance, collected in mActorsSelected and given a selection overlay,
 * and OnTriggerExit undoes both. Each frame, Update hands that list to the active visual, which
 * may prune it and pick mValidSelection. Hide deactivates everything, strips the overlays and
 * empties the list; Awake calls it, so nothing updates until Show.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class ManualTarget : UnityBehaviour
    {
        [SerializeField]
        private MultiTarget m_MultiTarget;
        [SerializeField]
        private SingleTarget m_SingleTarget;
        private EAllegance mAllegiance;
        private CapsuleCollider mCollider;
        /// <summary>
        /// Assigned only in Show; SetColor, SetPosition and Update all go through it.
        /// </summary>
        private BaseTarget mCurrentTarget;
        private EPlayer mPlayerOwner;
        private ETargeting mTargetType;
        /// <summary>
        /// Chosen by the active visual during Update; it only matters for single targeting.
        /// </summary>
        private Actor mValidSelection;
        /// <summary>
        /// Actors inside the trigger that passed the allegiance filter, each carrying the overlay
        /// added on entry.
        /// </summary>
        private List<Actor> mActorsSelected = new List<Actor>();
        private float mSize = 1f;

        public EAllegance Allegiance => mAllegiance;

        public bool IsVisible => base.gameObject.activeSelf;

        public float Size => mSize;

        public ETargeting TargetType => mTargetType;

        private struct STargetInfo
        {
            public Actor mActor;

            public float mDistanceFromTarget;

            public STargetInfo(Actor aActor, float aDistance)
            {
                this.mActor = aActor;
                this.mDistanceFromTarget = aDistance;
            }
        }

        public void Awake()
        {
            this.mCollider = base.GetComponent<CapsuleCollider>();
            this.Hide();
        }

        public Vector3 GetAoESelection()
        {
            return base.transform.position;
        }

        public Actor GetSingleSelection()
        {
            return this.mValidSelection;
        }

        /// <summary>
        /// Area targeting counts as valid even with nobody inside, single targeting needs a chosen
        /// actor, and any other targeting type is never valid.
        /// </summary>
        public bool HaveValidSelection()
        {
            switch (this.mTargetType)
            {
                case ETargeting.Single:
                    return (this.mValidSelection != null);

                case ETargeting.Multiple:
                    return true;
            }
            return false;
        }

        public void Hide()
        {
            base.gameObject.SetActive(false);
            this.m_SingleTarget.gameObject.SetActive(false);
            this.m_MultiTarget.gameObject.SetActive(false);
            // Overlays are removed according to the current mAllegiance, so this has to run before
            // Show changes it.
            this.RemoveOverlayOnActors();
        }

        public void SetColor(ETargetColor aColor)
        {
            this.mCurrentTarget.SetColor(aColor);
        }

        /// <summary>
        /// Casts the screen point from the active camera onto the ground collider, up to 100 units.
        /// On a miss the cursor's current position is reused, so it stays put.
        /// </summary>
        public void SetPosition(Vector3 aMousePos)
        {
            Vector3 position = base.transform.position;
            Ray ray = MonoSingleton<Battleground>.Instance.ActiveCamera.ScreenPointToRay(aMousePos);
            if (MonoSingleton<Battleground>.Instance.GroundCollider.Raycast(ray, out RaycastHit hit, 100f))
            {
                position = hit.point;
            }
            this.mCurrentTarget.SetPosition(position);
        }

        public void Show(ETargeting aType, EPlayer aTargetOwner, int aNbTarget = 0, EAllegance aAllegiance = EAllegance.None, float aSize = 1f, ETargetColor aColor = ETargetColor.Blue)
        {
            this.mTargetType = aType;
            this.mPlayerOwner = aTargetOwner;
            this.mAllegiance = aAllegiance;
            this.mSize = aSize;
            // The trigger radius equals the requested size, so the size decides which actors get
            // collected.
            this.mCollider.radius = aSize;

            switch (this.mTargetType)
            {
                case ETargeting.Single:
                    this.m_SingleTarget.gameObject.SetActive(true);
                    this.m_MultiTarget.gameObject.SetActive(false);
                    this.mCurrentTarget = this.m_SingleTarget;
                    this.mCollider.gameObject.SetActive(true);
                    break;

                case ETargeting.Multiple:
                    this.m_SingleTarget.gameObject.SetActive(false);
                    this.m_MultiTarget.gameObject.SetActive(true);
                    this.mCurrentTarget = this.m_MultiTarget;
                    // Only the area visual is resized; SingleTarget ignores SetSize.
                    this.mCurrentTarget.SetSize(this.mSize);
                    this.mCollider.gameObject.SetActive(false);
                    break;
            }

            this.SetColor(aColor);
            base.gameObject.SetActive(true);
        }

        public void Update()
        {
            // Passed by ref so SingleTarget can rewrite the list and the selection; MultiTarget
            // leaves both as they are.
            this.mCurrentTarget.UpdateSelection(ref this.mActorsSelected, ref this.mValidSelection);
        }

        /// <summary>
        /// Allegiance None collects nothing. Friendly skips hideouts; Enemy takes every
        /// actor not owned by mPlayerOwner; any other value collects without an overlay. A Hideout
        /// also highlights its front part.
        /// </summary>
        void OnTriggerEnter(Collider aOther)
        {
            if (this.mAllegiance != EAllegance.None)
            {
                GameObject gObj = aOther.gameObject;
                if (gObj)
                {
                    Actor actor = gObj.GetComponent<Actor>();
                    if (actor)
                    {
                        switch (this.mAllegiance)
                        {
                            case EAllegance.Friendly:
                                if ((actor.PlayerSide == this.mPlayerOwner) && (actor.Info.role != (int)EActorRole.HIDEOUT))
                                {
                                    this.mActorsSelected.Add(actor);
                                    actor.OverlayController.AddOverlay(EOverlayType.Selection_Defensive);
                                }
                                break;

                            case EAllegance.Enemy:
                                if (actor.PlayerSide != this.mPlayerOwner)
                                {
                                    this.mActorsSelected.Add(actor);
                                    actor.OverlayController.AddOverlay(EOverlayType.Selection_Offensive);
                                    // A hideout's front part has its own overlay controller, so it
                                    // needs a separate overlay.
                                    if (actor is Hideout)
                                    {
                                        (actor as Hideout).GetFrontPartOverlayCtrl().AddOverlay(EOverlayType.Selection_Offensive);
                                    }
                                }
                                break;
                            default:
                                this.mActorsSelected.Add(actor);
                                break;
                        }
                    }
                }
            }
        }

        void OnTriggerExit(Collider aOther)
        {
            GameObject gObj = aOther.gameObject;
            if (gObj)
            {
                Actor actor = gObj.GetComponent<Actor>();
                if (actor)
                {
                    // Removal does not repeat the entry test, so RemoveOverlay is also called on
                    // actors that never received an overlay, such as a friendly hideout.
                    // List.Remove simply returns false for an actor that was never collected.
                    if (this.mAllegiance == EAllegance.Friendly)
                    {
                        actor.OverlayController.RemoveOverlay(EOverlayType.Selection_Defensive);
                    }
                    else if (this.mAllegiance == EAllegance.Enemy)
                    {
                        actor.OverlayController.RemoveOverlay(EOverlayType.Selection_Offensive);
                        if (actor is Hideout)
                        {
                            (actor as Hideout).GetFrontPartOverlayCtrl().RemoveOverlay(EOverlayType.Selection_Offensive);
                        }
                    }
                    this.mActorsSelected.Remove(actor);
                }
            }
        }

        private void RemoveOverlayOnActors()
        {
            // Applies the same allegiance rules as OnTriggerExit, then forgets every collected
            // actor at once.
            for (int i = 0; i < this.mActorsSelected.Count; i++)
            {
                if (this.mAllegiance == EAllegance.Friendly)
                {
                    this.mActorsSelected[i].OverlayController.RemoveOverlay(EOverlayType.Selection_Defensive);
                }
                else if (this.mAllegiance == EAllegance.Enemy)
                {
                    this.mActorsSelected[i].OverlayController.RemoveOverlay(EOverlayType.Selection_Offensive);
                    if (this.mActorsSelected[i] is Hideout)
                    {
                        (this.mActorsSelected[i] as Hideout).GetFrontPartOverlayCtrl().RemoveOverlay(EOverlayType.Selection_Offensive);
                    }
                }
            }
            this.mActorsSelected.Clear();
        }
    }
}
