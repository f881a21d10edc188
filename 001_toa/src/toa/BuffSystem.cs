/*
 * Holds the buffs on one actor and decides, from each incoming buff's EBuffType, whether it is
 * activated and added, merged into an existing buff with the same Name, or replaces that buff.
 * Update drives every active buff each frame, shows or hides it depending on whether the owner
 * stands inside fog, and drops buffs that report inactive. Removal is reference-counted: a buff
 * leaves the list only when Deactivate returns zero or less. Buffs are matched by Name, and only
 * the first match is ever used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;

namespace toa
{
    public class BuffSystem
    {
        /// <summary>
        /// Kept in insertion order, so the name lookup always returns the earliest buff with a
        /// given Name.
        /// </summary>
        private List<Buff> mActiveBuffList;
        /// <summary>
        /// Scratch list reused by Update so that inactive buffs are removed after the loop instead
        /// of while indexing through mActiveBuffList.
        /// </summary>
        private List<Buff> mBuffToRemove;
        private Actor mOwner;

		public BuffSystem(Actor aActor)
		{
			mOwner = aActor;
            mActiveBuffList = new List<Buff>();
            mBuffToRemove = new List<Buff>();
		}

        public Buff[] BuffList
        {
            // ToArray returns a new array, so callers can iterate or keep it while the system adds
            // or removes buffs.
            get { return mActiveBuffList.ToArray(); }
        }

        public void Add(Buff aBuff)
        {
            Buff buffToDeactivate;
            switch (aBuff.BuffType)
            {
                // Reference: a duplicate only raises the reference count of the existing buff, and
                // aBuff itself is never activated or stored. Each later Remove call then has to
                // bring Deactivate down to zero.
                case EBuffType.Reference:
                    if (Contains(aBuff.Name, out buffToDeactivate))
                    {
                        buffToDeactivate.AddReference();
                    }
                    else
                    {
                        aBuff.Activate();
                        mActiveBuffList.Add(aBuff);
                    }
                    break;
                // Overridable: the older buff with the same Name is cleared and dropped before the
                // new one activates. For example, a newer Haste of 0.5 takes the place of one of
                // 0.2.
                case EBuffType.Overridable:
                    if (Contains(aBuff.Name, out buffToDeactivate))
                    {
                        buffToDeactivate.Clear();
                        mActiveBuffList.Remove(buffToDeactivate);
                    }
                    aBuff.Activate();
                    mActiveBuffList.Add(aBuff);
                    break;
                // Resetable: only Reset is called on the existing buff, and the new instance is
                // discarded along with its values. A second Slow of a different strength therefore
                // does not change the first one's strength.
                case EBuffType.Resetable:
                    if (Contains(aBuff.Name, out buffToDeactivate))
                    {
                        buffToDeactivate.Reset();
                    }
                    else
                    {
                        aBuff.Activate();
                        mActiveBuffList.Add(aBuff);
                    }
                    break;
                // Stackable and any unlisted type are always activated and added, so several
                // poisons with the same Name run side by side.
                case EBuffType.Stackable:
                default:
                    aBuff.Activate();
                    mActiveBuffList.Add(aBuff);
                    break;
            }
        }

        public void Remove(Buff aBuff)
        {
            // Deactivate is called only for a buff that is in the list. It returns a remaining
            // count, and the buff stays listed while that count is above zero.
            if (mActiveBuffList.Contains(aBuff) && aBuff.Deactivate() <= 0)
            {
                mActiveBuffList.Remove(aBuff);
            }
        }

        public void Remove(string aName)
        {
            Buff buffDel;
            // Removing by name deactivates only the first matching buff; other stacked instances
            // with that Name stay.
            if (Contains(aName, out buffDel))
            {
                if (buffDel.Deactivate() <= 0)
                {
                    mActiveBuffList.Remove(buffDel);
                }
            }
        }

        public void Clear()
        {
            if (mActiveBuffList != null)
            {
                for (int i = 0; i < mActiveBuffList.Count; i++)
                {
                    if (mActiveBuffList[i] != null)
                    {
                        // Every buff gets Clear regardless of its reference count, then the whole
                        // list is emptied in one step.
                        mActiveBuffList[i].Clear();
                    }
                }

                mActiveBuffList.Clear();
            }
        }

        public void Update()
        {
            if (mActiveBuffList.Count > 0)
            {
                for (int i = 0; i < mActiveBuffList.Count; i++)
                {
                    if (mActiveBuffList[i].IsActive())
                    {
                        mActiveBuffList[i].Update();

                        // Actor is a Unity component, so this check is false once the owner is
                        // destroyed. In that case the buffs still update, but their visibility is
                        // left unchanged.
                        if (mOwner)
                        {
                            if (MonoSingleton<Battleground>.Instance.IsInsideFog(mOwner.transform.position))
                            {
                                mActiveBuffList[i].Show(false);
                            }
                            else
                            {
                                mActiveBuffList[i].Show(true);
                            }
                        }
                    }
                    else
                    {
                        // Inactive buffs skip Update and Show and are only collected here.
                        // Removing them inside this loop would shift the indices and skip the
                        // following buff.
                        mBuffToRemove.Add(mActiveBuffList[i]);
                    }
                }
                for (int i = 0; i < mBuffToRemove.Count; i++)
                {
                    mActiveBuffList.Remove(mBuffToRemove[i]);
                }

                if (mBuffToRemove.Count > 0)
                {
                    mBuffToRemove.Clear();
                }
            }
        }

        /// <summary>
        /// Linear scan by Name that returns the first match, or sets aBuff to null and returns
        /// false when nothing matches.
        /// </summary>
        private bool Contains(string aName, out Buff aBuff)
        {
            for (int i = 0; i < mActiveBuffList.Count; i++)
            {
                if (mActiveBuffList[i].Name == aName)
                {
                    aBuff = mActiveBuffList[i];
                    return true;
                }
            }
            aBuff = null;
            return false;
        }

        private bool Contains(string aName)
        {
            for (int i = 0; i < mActiveBuffList.Count; i++)
            {
                if (mActiveBuffList[i].Name == aName)
                {
                    return true;
                }
            }
            return false;
        }

        private bool Contains(Buff aBuff)
        {
            return mActiveBuffList.Contains(aBuff);
        }
    }
}
