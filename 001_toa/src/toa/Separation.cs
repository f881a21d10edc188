/*
 * Spreads each side's clustered minions apart in z so they do not overlap. Update re-reads the
 * tuning values and collects minions for player indices 0 and 1. It cuts each list into groups of
 * actors close together in x, sorts each group by z, and then ProcessSeparation lays the group out
 * in evenly spaced z slots centred on the battleground's z. Groups are rebuilt from scratch on
 * every Update.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class Separation
    {
        private float mBorderDistance;
        private float mCenterZ;
        private int mNbPlayer;
        private float mSeparationDistanceZ;
        private List<List<Actor>> mActorGroup = new List<List<Actor>>();

        public Separation()
        {
            this.mNbPlayer = 2;
        }

        public void Clear()
        {
            for (int i = 0; i < this.mActorGroup.Count; i++)
            {
                this.mActorGroup[i].Clear();
            }
            this.mActorGroup.Clear();
        }

        public void Update()
        {
            // Read on every call, so tuning changes apply on the next Update.
            float separationRange = MonoSingleton<ParameterManager>.Instance.GetSeparationRange();
            this.mSeparationDistanceZ = MonoSingleton<ParameterManager>.Instance.GetSeparationDistanceZ();
            this.mBorderDistance = MonoSingleton<ParameterManager>.Instance.GetSeparationBorder();
            this.mCenterZ = MonoSingleton<Battleground>.Instance.transform.position.z;
            this.mActorGroup.Clear();
            for (int i = 0; i < this.mNbPlayer; i++)
            {
                List<Actor> actors = MonoSingleton<Battleground>.Instance.GetActors((EPlayer)i, ETagFilter.ANY, new string[] { Tags.Minion });
                int index = 0;
                while (index < actors.Count)
                {
                    // A group starts at the next ungrouped actor and takes the following actors
                    // only while they stay within separationRange in x of that first actor. The
                    // first one out of range starts a new group, so grouping follows the list's
                    // order. Example with range 1: x 0, 0.5, 0.9, 2 gives the groups {0, 0.5, 0.9}
                    // and {2}.
                    List<Actor> group = new List<Actor>();
                    Actor firstActor = actors[index++];
                    group.Add(firstActor);
                    this.mActorGroup.Add(group);
                    while (index < actors.Count)
                    {
                        Actor otherActor = actors[index];
                        if (this.IsInSameRange(firstActor, otherActor, separationRange))
                        {
                            group.Add(otherActor);
                        }
                        else
                        {
                            break;
                        }
                        index++;
                    }
                    // Sorting by current z gives the lowest slot to the actor already lowest, so
                    // actors keep their relative order across the lane.
                    group.Sort((Actor aActorA, Actor aActorB) =>
                    {
                        float posA, posB;
                        Vector3 position = aActorA.GetPosition(ECoordSpace.Global);
                        posA = position.z;
                        posB = aActorB.GetPosition(ECoordSpace.Global).z;
                        return posA.CompareTo(posB);
                    });
                }
            }
            this.ProcessSeparation();
        }

        private bool IsInSameRange(Actor aActorA, Actor aActorB, float aRange)
        {
            float positionA, positionB, result;
            Vector3 position = aActorA.GetPosition(ECoordSpace.Global);
            positionA = position.x;
            positionB = aActorB.GetPosition(ECoordSpace.Global).x;
            result = Mathf.Abs(positionA - positionB);
            return (result <= aRange);
        }

        private void ProcessSeparation()
        {
            for (int aI = 0; aI < this.mActorGroup.Count; aI++)
            {
                if (this.mActorGroup[aI].Count > 1)
                {
                    // Spacing stays at mSeparationDistanceZ until the total spread would reach
                    // mBorderDistance, after which the spread is capped at that border. With
                    // spacing 0.5 and border 1.5, three actors spread 1.0 and sit at centre -0.5,
                    // 0 and +0.5. Five actors would spread 2.0, so the spacing becomes 1.5 / 4 =
                    // 0.375 starting at centre -0.75.
                    float separationDistance = (this.mActorGroup[aI].Count - 1) * this.mSeparationDistanceZ;
                    float finalSeparationDistance = 0f;
                    if (separationDistance < this.mBorderDistance)
                    {
                        finalSeparationDistance = this.mSeparationDistanceZ;
                    }
                    else
                    {
                        finalSeparationDistance = this.mBorderDistance / (separationDistance / this.mSeparationDistanceZ);
                    }
                    float centerZ = this.mCenterZ - (((this.mActorGroup[aI].Count - 1) * finalSeparationDistance) * 0.5f);
                    for (int i = 0; i < this.mActorGroup[aI].Count; i++)
                    {
                        // The second argument is true only when the actor carries none of the
                        // immobilising tags listed in IsCanMove.
                        this.mActorGroup[aI][i].Locomotion.ChangeZOffset(centerZ, this.IsCanMove(this.mActorGroup[aI][i]));
                        centerZ += finalSeparationDistance;
                    }
                }
                else
                {
                    // A lone actor is sent back to the centre line.
                    this.mActorGroup[aI][0].Locomotion.ChangeZOffset(this.mCenterZ, this.IsCanMove(this.mActorGroup[aI][0]));
                }
            }
        }

        private bool IsCanMove(Actor aActor)
        {
            return !aActor.Tag.HasOneTag(new string[] { Tags.Frozen, Tags.Incapacitated, Tags.Petrified, Tags.Stunned });
        }
    }
}
