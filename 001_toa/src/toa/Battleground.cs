/*
 * Tracks every actor on a two-sided battlefield and answers spatial and tag-based queries about
 * them. The scene is set up by a LoadBattlegroundSetup overload, which must run before any camera,
 * touch or spawn call. That overload loads a theme prefab, activates one player's camera, turns
 * the field for Player_02 and optionally creates fog of war. Actors enter through
 * AddActorToBattleground into one list per side, and Update re-sorts each list every unpaused
 * frame. The "front most" and "nearest" queries take the first matching entry in that sorted order
 * and do not compare distances. Range queries test only the x axis, and spawn, loot and teardown
 * helpers work on the same per-side lists.
 */
using FrimaEngine;
using UnityEngine;
using System.Collections.Generic;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.pve.component.data;

namespace toa
{
    /// <summary>
    /// Scene-wide singleton. Its per-side lists are indexed by casting EPlayer to int, so sides
    /// must map to 0 and 1. Only two lists are created in Init.
    /// </summary>
    public class Battleground : MonoSingleton<Battleground>
    {
        /// <summary>
        /// Inspector-assigned references and feature switches. The three bool flags decide whether
        /// fog of war and separation objects are ever created.
        /// </summary>
        [SerializeField]
        GameObject m_DefaultCamera;
        [SerializeField]
        GameObject m_FloatingTextPrefab;
        [SerializeField]
        Collider m_GroundCollider;
        [SerializeField]
        bool m_IsFloatingTextEnable;
        [SerializeField]
        bool m_IsFogOfWarEnable;
        [SerializeField]
        bool m_IsSeparationEnable;
        [SerializeField]
        GameObject m_Player1Camera;
        [SerializeField]
        GameObject m_Player2Camera;

        /// <summary>
        /// These camera components are taken from whichever player camera ActivateCameraFor turns
        /// on. They stay null until that call, so TouchActivated and ActivateTouch need it to have
        /// run first.
        /// </summary>
        CameraShake mCameraShake;

        /// <summary>
        /// Parent objects created in Init under this transform. Actors and loot are re-parented
        /// here so they move and rotate with the battlefield.
        /// </summary>
        Camera mActiveCamera;
        GameObject mActorSceneContainer;
        GameObject mLootSceneContainer;
        
        /// <summary>
        /// Half-width of the field used by GetBattlegroundLimit. Each LoadBattlegroundSetup
        /// overload sets it to 23.
        /// </summary>
        float mBattlegroundWidth;

        /// <summary>
        /// Fixed to -3.5..3.5 in Init and exposed through BattlegroundLimit. It is separate from
        /// the width-based range that GetBattlegroundLimit computes.
        /// </summary>
        Vector2 mBattlegroundLimit = Vector2.zero;
        CameraMovement mCameraControl;
        /// <summary>
        /// One lazily filled trainer slot per side, indexed like mPlayerActorList. GetTrainer fills
        /// a slot, and OnDestroy clears the slots.
        /// </summary>
        Actor[] mCachedTrainers = new Actor[2];
        FogOfWar mFogOfWar;
        FogOfWar mFogOfWarSelrofen;
        /// <summary>
        /// World-height offset added to spawn positions. Init computes it from the ground collider.
        /// </summary>
        float mGroundHeight;
        /// <summary>
        /// The most recently added Hideout actor. GetSpawnZoneRandomPosition spawns that actor's
        /// side near it.
        /// </summary>
        Actor mHideout;
        /// <summary>
        /// Index 0 and 1 hold each side's actors. Update sorts them every unpaused frame, and the
        /// first-match queries rely on that order.
        /// </summary>
        List<Actor>[] mPlayerActorList;
        Separation mSeparation;
        InGameLootSystem mLootSystem;
        /// <summary>
        /// Distance from the field centre to each side's hero spawn point. Player_01 uses the
        /// negative x direction and Player_02 the positive one.
        /// </summary>
        float mSpawningHeroDistance;
        /// <summary>
        /// Random extra distance range beyond mSpawningHeroDistance for minion spawns. Init reads
        /// both bounds from ParameterManager.
        /// </summary>
        float mSpawningZoneOffsetMax;
        float mSpawningZoneOffsetMin;
        /// <summary>
        /// Reused scratch list shared by the two methods that clear it before filling it. Its
        /// contents are overwritten by the next such call.
        /// </summary>
        List<Actor> mInternalActorBuffer = new List<Actor>();

        public Camera ActiveCamera { get { return mActiveCamera; } }
        public Vector2 BattlegroundLimit { get { return mBattlegroundLimit; } }
        public Collider GroundCollider { get { return m_GroundCollider; } }
        public float GroundHeigth { get { return mGroundHeight; } }
        public bool TouchActivated
        {
            // Reads the enabled state of the active camera's CameraMovement. This throws if no
            // camera has been activated yet.
            get { return mCameraControl.enabled; }
        }
        public InGameLootSystem LootSystem { get { return mLootSystem; } }

        /// <summary>
        /// Total actors on both sides, including dead ones still in the lists.
        /// </summary>
        public int Count
        {
            get
            {
                int lCount = 0;
                for(int i=0;i<mPlayerActorList.Length;i++)
                {
                    lCount += mPlayerActorList[i].Count;
                }
                return lCount;
            }
        }
        
        /// <summary>
        /// Enables one player camera and disables the other and the default camera. It then wires
        /// the camera movement with the current battlefield limits. The limits depend on
        /// mBattlegroundWidth, which must already be set.
        /// </summary>
        public void ActivateCameraFor(EPlayer aPlayer)
        {
            float lSpawningHeroDistance = mSpawningHeroDistance;
            if (aPlayer == EPlayer.Player_01)
            {
                m_Player1Camera.SetActive(true);
                m_Player2Camera.SetActive(false);
                mActiveCamera = m_Player1Camera.GetComponent<Camera>();
                // Player_01 looks from the negative side, so the camera gets a negated spawn
                // distance. For example, 10 becomes -10, matching GetSpawnPosition.
                lSpawningHeroDistance *= -1;
            }
            else
            {
                m_Player1Camera.SetActive(false);
                m_Player2Camera.SetActive(true);
                mActiveCamera = m_Player2Camera.GetComponent<Camera>();
            }

            mCameraControl = mActiveCamera.GetComponent<CameraMovement>();
            mCameraShake = mActiveCamera.GetComponent<CameraShake>();
            // With the transform at local x 0 and width 23, this passes (-23, 23) and the signed
            // spawn distance.
            mCameraControl.Init(GetBattlegroundLimit(), lSpawningHeroDistance);

            m_DefaultCamera.SetActive(false);
        }

        /// <summary>
        /// Forwards to the active camera's CameraShake. It does nothing before a camera is
        /// activated or when the camera has no such component.
        /// </summary>
        public void CameraShake(Vector3 aDirection, float aMaxShakeOffset, float aTime, float aPercentDecayPerSec = -1f)
        {
            if (mCameraShake)
            {
                mCameraShake.Shake(aDirection, aMaxShakeOffset, aTime, aPercentDecayPerSec);
            }
        }
        
        public void ActivateTouch(bool aActive)
        {
            mCameraControl.enabled = aActive;
        }
        
        /// <summary>
        /// Parents the actor to the actor container and appends it to its side's list. List.Add
        /// does not check for duplicates, so adding the same actor twice lists it twice.
        /// </summary>
        public void AddActorToBattleground(Actor aActor)
        {
            aActor.transform.SetParent(mActorSceneContainer.transform);
            mPlayerActorList[(int)aActor.PlayerSide].Add(aActor);

            // A Hideout is also remembered so later minions of its side spawn at its anchor.
            if (aActor is Hideout)
            {
                mHideout = aActor;
            }
        }
        
        public void AddLootToBattleground(LootUI aLoot)
        {
            aLoot.transform.SetParent(mLootSceneContainer.transform);
        }
        
        /// <summary>
        /// Creates an extra fog for Player_02, starts it hidden, and lets Update refresh it with
        /// UpdateFog(false). Passing false, or having fog disabled in the inspector, drops the
        /// reference instead.
        /// </summary>
        public void EnableFOWSelrofen(bool aEnable)
        {
            if (aEnable && m_IsFogOfWarEnable)
            {
                mFogOfWarSelrofen = new FogOfWar(EPlayer.Player_02);
                mFogOfWarSelrofen.Show(false);
            }
            else
            {
                mFogOfWarSelrofen = null;
            }
        }
        
        /// <summary>
        /// Linear scan of side 0 then side 1. It returns the first actor whose UniqueID matches, or
        /// null. Dead actors are included.
        /// </summary>
        public Actor GetActorByID(int aUniqueID)
        {
            for (int lPlayerCounter = 0, lPlayerMax = 2; lPlayerCounter < lPlayerMax; lPlayerCounter++)
            {
                List<Actor> lActorList = mPlayerActorList[lPlayerCounter];
                for (int lCounter = 0; lCounter < lActorList.Count; lCounter++)
                {
                    if (lActorList[lCounter].UniqueID == aUniqueID)
                    {
                        return lActorList[lCounter];
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns the first entry of the side's list in its current sorted order. With the dead
        /// filter it skips dead actors, and it returns null when the list is empty or every actor
        /// is dead.
        /// </summary>
        public Actor GetActorFrontMost(EPlayer aPlayerSide, bool aIsFilterDead = true)
        {
            List<Actor> lActorList = mPlayerActorList[(int)aPlayerSide];

            if (lActorList.Count > 0)
            {
                for (int lCounter = 0; lCounter < lActorList.Count; lCounter++)
                {
                    if (aIsFilterDead)
                    {
                        if (!lActorList[lCounter].Health.IsDead)
                        {
                            return lActorList[lCounter];
                        }
                    }
                    else
                    {
                        return lActorList[lCounter];
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Builds a fresh combined list, side 0 first, on each call. It returns the first living
        /// actor that IsInFrontOf reports in front of aActor, whichever side that actor is on.
        /// Order comes from list position, not a distance check.
        /// </summary>
        public Actor GetActorNearest(Actor aActor)
        {
            List<Actor> lActorList = new List<Actor>(mPlayerActorList[0]);
            lActorList.AddRange(mPlayerActorList[1]);

            Actor lNearestActor = null;
            if (lActorList.Count > 0)
            {
                for (int lCounter = 0; lCounter < lActorList.Count; lCounter++)
                {
                    if (!lActorList[lCounter].Health.IsDead &&
                        lActorList[lCounter].IsInFrontOf(aActor))
                    {
                        lNearestActor = lActorList[lCounter];
                        break;
                    }
                }
            }
            return lNearestActor;
        }
        
        /// <summary>
        /// Takes the first living opponent in sorted order that is in front of aActor.
        /// GetOpponentActorList returns null for a side other than Player_01 or Player_02, and this
        /// method then throws.
        /// </summary>
        public Actor GetActorNearestEnemy(Actor aActor)
        {
            List<Actor> lActorList = GetOpponentActorList(aActor.PlayerSide);
            Actor lNearestEnemy = null;
            if (lActorList.Count > 0)
            {
                for (int lCounter=0; lCounter < lActorList.Count; lCounter++)
                {
                    if (!lActorList[lCounter].Health.IsDead && 
                        lActorList[lCounter].IsInFrontOf(aActor))
                    {
                        lNearestEnemy = lActorList[lCounter];
                        break;
                    }
                }
            }
            return lNearestEnemy;
        }
        
        /// <summary>
        /// Tag-filtered version of the method above. It fills the shared buffer with living
        /// opponents that pass the tag filter, then applies the same first-in-front scan.
        /// </summary>
        public Actor GetActorNearestEnemy(Actor aActor, ETagFilter aFilter, params string[] aTags)
        {
            mInternalActorBuffer.Clear();
            InternalGetActors(GetOpponentActorList(aActor.PlayerSide), ref mInternalActorBuffer, aFilter, true, aTags);

            Actor lNearestEnemy = null;
            if (mInternalActorBuffer.Count > 0)
            {
                for (int lCounter = 0; lCounter < mInternalActorBuffer.Count; lCounter++)
                {
                    if (!mInternalActorBuffer[lCounter].Health.IsDead &&
                        mInternalActorBuffer[lCounter].IsInFrontOf(aActor))
                    {
                        lNearestEnemy = mInternalActorBuffer[lCounter];
                        break;
                    }
                }
            }

            return lNearestEnemy;
        }
        
        /// <summary>
        /// Same first-in-front scan over aActor's own side. aActor itself is not excluded, so
        /// whether it can be returned depends on IsInFrontOf.
        /// </summary>
        public Actor GetActorNearestFriendly(Actor aActor)
        {
            List<Actor> lActorList = mPlayerActorList[(int)aActor.PlayerSide];
            Actor lNearestFriendly = null;
            if (lActorList.Count > 0)
            {
                for (int lCounter = 0; lCounter < lActorList.Count; lCounter++)
                {
                    if (!lActorList[lCounter].Health.IsDead && 
                        lActorList[lCounter].IsInFrontOf(aActor))
                    {
                        lNearestFriendly = lActorList[lCounter];
                        break;
                    }
                }
            }

            return lNearestFriendly;
        }
        
        /// <summary>
        /// Collects living actors from both sides that pass the tag filter, side 0 first, into a
        /// new list.
        /// </summary>
        public List<Actor> GetActors(ETagFilter aFilter, params string[] aTags)
        {
            List<Actor> lActors = new List<Actor>();
            InternalGetActors(mPlayerActorList[0], ref lActors, aFilter, true, aTags);
            InternalGetActors(mPlayerActorList[1], ref lActors, aFilter, true, aTags);

            return lActors;
        }

        public List<Actor> GetActors(EPlayer aPlayerSide, ETagFilter aFilter, params string[] aTags)
        {
            List<Actor> lActors = new List<Actor>();
            InternalGetActors(mPlayerActorList[(int)aPlayerSide], ref lActors, aFilter, true, aTags);
            return lActors;
        }
        
        /// <summary>
        /// Only this overload lets the caller include dead actors, by passing aIsDeadFilter false.
        /// </summary>
        public List<Actor> GetActors(EPlayer aPlayerSide, ETagFilter aFilter, bool aIsDeadFilter, params string[] aTags)
        {
            List<Actor> lActors = new List<Actor>();
            InternalGetActors(mPlayerActorList[(int)aPlayerSide], ref lActors, aFilter, aIsDeadFilter, aTags);
            return lActors;
        }
        
        /// <summary>
        /// Centres the range on aActor's global position and searches its opponents.
        /// </summary>
        public List<Actor> GetActorsEnemyInRange(Actor aActor, float aRange, ETagFilter aFilter, params string[] aTags)
        {
            return GetActorsEnemyInRange(aActor.PlayerSide, aActor.GetPosition(ECoordSpace.Global), aRange, aFilter, aTags);
        }

        /// <summary>
        /// Filters living tagged opponents to those whose global x lies in the closed interval [x -
        /// range, x + range]. Y and z are ignored. For example, x 5 and range 2 keep actors at 3
        /// through 7 inclusive and drop one at 7.1.
        /// </summary>
        public List<Actor> GetActorsEnemyInRange(EPlayer aPlayerSide, Vector3 aPosition, float aRange, ETagFilter aFilter, params string[] aTags)
        {
            List<Actor> lTaggedActors = new List<Actor>();
            List<Actor> lValidActors = new List<Actor>();

            InternalGetActors(GetOpponentActorList(aPlayerSide), ref lTaggedActors, aFilter, true, aTags);

            Vector2 lRange = new Vector2(aPosition.x - aRange, aPosition.x + aRange);
            for (int lCounter = 0; lCounter < lTaggedActors.Count; lCounter++)
            {
                Vector3 lActorPosition = lTaggedActors[lCounter].GetPosition(ECoordSpace.Global);
                if (lActorPosition.x >= lRange.x && lActorPosition.x <= lRange.y)
                {
                    lValidActors.Add(lTaggedActors[lCounter]);
                }
            }

            return lValidActors;
        }

        /// <summary>
        /// Same x-only interval check around aActor over its own side. aActor itself is skipped by
        /// reference.
        /// </summary>
        public List<Actor> GetActorsFriendlyInRange(Actor aActor, float aRange, ETagFilter aFilter, params string[] aTags)
        {
            List<Actor> lTaggedActors = new List<Actor>();
            List<Actor> lValidActors = new List<Actor>();

            InternalGetActors(mPlayerActorList[(int)aActor.PlayerSide], ref lTaggedActors, aFilter, true, aTags);

            Vector3 lActorPosition = aActor.GetPosition(ECoordSpace.Global);
            Vector2 lRange = new Vector2(lActorPosition.x - aRange, lActorPosition.x + aRange);
            for (int lCounter = 0; lCounter < lTaggedActors.Count; lCounter++)
            {
                Vector3 lTaggedActorPosition = lTaggedActors[lCounter].GetPosition(ECoordSpace.Global);
                if (lTaggedActors[lCounter] != aActor &&
                    lTaggedActorPosition.x >= lRange.x && lTaggedActorPosition.x <= lRange.y)
                {
                    lValidActors.Add(lTaggedActors[lCounter]);
                }
            }

            return lValidActors;
        }
        
        /// <summary>
        /// Return the actors of one side in a range.
        /// </summary>
        public List<Actor> GetActorsInRange(EPlayer aPlayerSide, Vector3 aPos, float aRange, ETagFilter aFilter, params string[] aTags)
        {
            List<Actor> lTaggedActors = new List<Actor>();
            List<Actor> lValidActors = new List<Actor>();

            InternalGetActors(mPlayerActorList[(int)aPlayerSide], ref lTaggedActors, aFilter, true, aTags);

            Vector2 lRange = new Vector2(aPos.x - aRange, aPos.x + aRange);
            for (int lCounter = 0; lCounter < lTaggedActors.Count; lCounter++)
            {
                Vector3 lActorPos = lTaggedActors[lCounter].GetPosition(ECoordSpace.Global);
                if (lActorPos.x >= lRange.x && lActorPos.x <= lRange.y)
                {
                    lValidActors.Add(lTaggedActors[lCounter]);
                }
            }

            return lValidActors;
        }
        /// <summary>
        /// Return all actors in a range.
        /// </summary>
        public List<Actor> GetActorsInRange(Vector3 aPos, float aRange, ETagFilter aFilter, params string[] aTags)
        {
            List<Actor> lTaggedActors = new List<Actor>();
            List<Actor> lValidActors = new List<Actor>();

            InternalGetActors(mPlayerActorList[0], ref lTaggedActors, aFilter, true, aTags);
            InternalGetActors(mPlayerActorList[1], ref lTaggedActors, aFilter, true, aTags);

            Vector2 lRange = new Vector2(aPos.x - aRange, aPos.x + aRange);
            for (int lCounter = 0; lCounter < lTaggedActors.Count; lCounter++)
            {
                Vector3 lActorPos = lTaggedActors[lCounter].GetPosition(ECoordSpace.Global);
                if (lActorPos.x >= lRange.x && lActorPos.x <= lRange.y)
                {
                    lValidActors.Add(lTaggedActors[lCounter]);
                }
            }

            return lValidActors;
        }
        
        /// <summary>
        /// Width-based horizontal limits around this object's local x. For example, local x 2 with
        /// width 23 gives (-21, 25).
        /// </summary>
        public Vector2 GetBattlegroundLimit()
        {
            Vector2 lLimit = Vector2.zero;
            Vector3 lPos = this.transform.localPosition;
            lLimit.x = lPos.x - mBattlegroundWidth;
            lLimit.y = this.transform.localPosition.x + mBattlegroundWidth;

            return lLimit;
        }
        /// <summary>
        /// Return one nearest enemy actor in a range.
        /// </summary>
        public Actor GetNearestActorEnemyInRange(Actor aActor, float aRange, ETagFilter aFilter, params string[] aTags)
        {
            mInternalActorBuffer.Clear();
            InternalGetActors(GetOpponentActorList(aActor.PlayerSide), ref mInternalActorBuffer, aFilter, true, aTags);

            if (mInternalActorBuffer.Count > 0)
            {
                Vector3 lActorPos = aActor.GetPosition(ECoordSpace.Global);
                Vector2 lRange = new Vector2(lActorPos.x - aRange, aActor.GetPosition(ECoordSpace.Global).x + aRange);
                Vector3 lNearestActorPos = mInternalActorBuffer[0].GetPosition(ECoordSpace.Global);
                if (lNearestActorPos.x >= lRange.x &&
                    lNearestActorPos.x <= lRange.y)
                {
                    return mInternalActorBuffer[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a side to the other side's live list, not a copy, so callers see later additions.
        /// Any other side value gives null.
        /// </summary>
        public List<Actor> GetOpponentActorList(EPlayer aPlayerSide)
        {
            switch (aPlayerSide)
            {
                case EPlayer.Player_01:
                    {
                        return mPlayerActorList[(int)EPlayer.Player_02];
                    }
                case EPlayer.Player_02:
                    {
                        return mPlayerActorList[(int)EPlayer.Player_01];
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Any side other than the two players maps to Player_None.
        /// </summary>
        public EPlayer GetOpponentSide(EPlayer aPlayerSide)
        {
            switch (aPlayerSide)
            {
                case EPlayer.Player_01:
                    {
                        return EPlayer.Player_02;
                    }
                case EPlayer.Player_02:
                    {
                        return EPlayer.Player_01;
                    }
                default:
                    {
                        return EPlayer.Player_None;
                    }
            }
        }

        /// <summary>
        /// Returns the live list for that side. Changes made by the caller affect the battlefield's
        /// own bookkeeping.
        /// </summary>
        public List<Actor> GetPlayerActorList(EPlayer aPlayerSide)
        {
            return mPlayerActorList[(int)(aPlayerSide)];
        }
       
        /// <summary>
        /// Hero spawn point: this object's world position raised by mGroundHeight and shifted along
        /// x. For example, centre x 0 and distance 10 give x -10 for Player_01 and x 10 for
        /// Player_02.
        /// </summary>
        public Vector3 GetSpawnPosition(EPlayer aPlayerSide)
        {
            Vector3 lSpawnPosition = this.transform.position;
            lSpawnPosition.y += mGroundHeight;

            if (aPlayerSide == EPlayer.Player_01)
            {
                lSpawnPosition.x -= mSpawningHeroDistance;
            }
            else
            {
                lSpawnPosition.x += mSpawningHeroDistance;
            }

            return lSpawnPosition;
        }
       
        /// <summary>
        /// Chooses a random minion spawn point for a side. The side owning the remembered Hideout
        /// spawns near the Hideout, and other sides spawn beyond the hero distance.
        /// </summary>
        public Vector3 GetSpawnZoneRandomPosition(EPlayer aPlayerSide)
        {
            Vector3 lSpawnPosition = this.transform.position;
            // Unity's bool conversion makes this false when no Hideout was added or it has been
            // destroyed.
            if (mHideout && aPlayerSide == mHideout.PlayerSide)
            {
                // Unity's float Random.Range includes both ends, so the offset is from 0 to 2
                // units.
                float lOffset = UnityEngine.Random.Range(0f, 2f);
                // Uses the Hideout animation's "spawn" anchor when present, and otherwise falls
                // back to the battlefield centre x.
                if (mHideout.UMCAnimation.IsAnchorExist("spawn"))
                {
                    Vector3 lSpawnAnchorPosition = mHideout.UMCAnimation.GetAnchorPosition("spawn", false);
                    lSpawnPosition.x = lSpawnAnchorPosition.x + lOffset;
                }
                else
                {
                    lSpawnPosition.x = this.transform.position.x + lOffset;
                }
            }
            else
            {
                // For example, distance 10 with offsets 1..3 places a Player_01 minion between x
                // -13 and -11 relative to the centre, and a Player_02 minion between 11 and 13.
                float lOffset = UnityEngine.Random.Range(mSpawningZoneOffsetMin, mSpawningZoneOffsetMax);
                if (aPlayerSide == EPlayer.Player_01)
                {
                    lSpawnPosition.x -= (mSpawningHeroDistance + lOffset);
                }
                else
                {
                    lSpawnPosition.x += (mSpawningHeroDistance + lOffset);
                }
            }

            // Spreads spawns across depth by half the separation border either way. For example, a
            // border of 2 gives z within -1..1.
            float lWidthOffset = MonoSingleton<ParameterManager>.Instance.GetSeparationBorder() * 0.5f;
            lSpawnPosition.z += UnityEngine.Random.Range(-lWidthOffset, lWidthOffset);
            lSpawnPosition.y += mGroundHeight;

            return lSpawnPosition;
        }


        /// <summary>
        /// Lazily finds and caches the one living Trainer- or Hideout-tagged actor of a side. The
        /// cache is filled only when exactly one actor matches; zero or several matches return null
        /// and leave the slot empty. Once filled, the cached actor is returned whatever
        /// aIsDeadFilter is.
        /// </summary>
        public Actor GetTrainer(EPlayer aPlayerSide, bool aIsDeadFilter = true)
        {
            int lPlayerSideIdx = (int)aPlayerSide;
            // Guards against side values outside the two cache slots, such as Player_None.
            if (lPlayerSideIdx >= 0 && lPlayerSideIdx < mCachedTrainers.Length)
            {
                if (mCachedTrainers[lPlayerSideIdx] == null)
                {
                    List<Actor> lResult = new List<Actor>();
                    InternalGetTrainers(mPlayerActorList[lPlayerSideIdx], ref lResult, aIsDeadFilter);
                    if (lResult.Count == 1)
                    {
                        mCachedTrainers[lPlayerSideIdx] = lResult[0];
                        return mCachedTrainers[lPlayerSideIdx];
                    }
                }
                else
                {
                    return mCachedTrainers[lPlayerSideIdx];
                }
            }

            return null;
        }

        /// <summary>
        /// Asks GetTrainer for each cache slot in index order. Sides without a single resolvable
        /// trainer are left out, so the result holds at most two actors.
        /// </summary>
        public List<Actor> GetTrainers(bool aIsDeadFilter = true)
        {
            List<Actor> lResult = new List<Actor>();

            for (int i = 0; i < mCachedTrainers.Length; i++)
            {
                Actor lTrainer = GetTrainer((EPlayer)i, aIsDeadFilter);
                if (lTrainer)
                {
                    lResult.Add(lTrainer);
                }
            }

            return lResult;
        }

        /// <summary>
        /// Asks the main fog whether a position is hidden for Player.CurrentSide. It returns false
        /// when no fog was created.
        /// </summary>
        public bool IsInsideFog(Vector3 aPosition)
        {
            if (mFogOfWar != null)
            {
                return mFogOfWar.IsPosInsideFog(Player.CurrentSide, aPosition);
            }

            return false;
        }

        /// <summary>
        /// Sets the spawn distance and width before ActivateCameraFor, because that call reads both
        /// through GetBattlegroundLimit. The theme is loaded before SetBattlegroundSide so the
        /// theme rotates with this transform.
        /// </summary>
        public void LoadBattlegroundSetup(EPlayer aPlayerSide, float aSpawnHeroDistance, EFaction aEnemyFaction, bool aUseFow = true)
        {
            mSpawningHeroDistance = aSpawnHeroDistance;
            mBattlegroundWidth = 23f;
            LoadTheme(ETheme.PvP_Bridge);
            ActivateCameraFor(aPlayerSide);
            SetBattlegroundSide(aPlayerSide);
            // Fog is created only when the inspector flag and the aUseFow argument are both true.
            if (m_IsFogOfWarEnable)
            {
                if (aUseFow)
                {
                    mFogOfWar = new FogOfWar(aPlayerSide, aEnemyFaction);
                }
            }
        }

        /// <summary>
        /// PvE variant: the combat data's battlegroundSize becomes the hero spawn distance, and the
        /// theme is picked from the enemy faction.
        /// </summary>
        public void LoadBattlegroundSetup(EPlayer aPlayerSide, PveCombat aCombatInfo, EFaction aEnemyFaction, bool aUseFow = true)
        {
            mSpawningHeroDistance = aCombatInfo.battlegroundSize;
            mBattlegroundWidth = 23f;
            LoadThemeFromFaction(aEnemyFaction);
            ActivateCameraFor(aPlayerSide);
            SetBattlegroundSide(aPlayerSide);
            if (m_IsFogOfWarEnable)
            {
                if (aUseFow)
                {
                    mFogOfWar = new FogOfWar(aPlayerSide, aEnemyFaction);
                }
            }
        }

        /// <summary>
        /// Removes the first occurrence from the actor's side list. Null is ignored, and removing
        /// an actor that is not listed has no effect.
        /// </summary>
        public void RemoveActorFromBattleground(Actor aActor)
        {
            if (aActor != null)
            {
                mPlayerActorList[(int)aActor.PlayerSide].Remove(aActor);
            }
        }

        /// <summary>
        /// Picks a random spawn point for the side and hands the actual creation to CommandFacade.
        /// </summary>
        public void SpawnMinion(EPlayer aPlayerSide, TCard aCardTemplate, ActorTemplate aActorTemplate, int aLevel)
        {
            Vector3 lSpawnPosition = GetSpawnZoneRandomPosition(aPlayerSide);
            MonoSingleton<CommandFacade>.Instance.SpawnMinion(aPlayerSide, lSpawnPosition, aCardTemplate, aActorTemplate, aLevel);
        }        
        /// <summary>
        /// Card-less variant: passes null as the card template.
        /// </summary>
        public void SpawnMinion(EPlayer aPlayerSide, ActorTemplate aActor, int aLevel)
        {
            Vector3 lSpawnPosition = GetSpawnZoneRandomPosition(aPlayerSide);
            MonoSingleton<CommandFacade>.Instance.SpawnMinion(aPlayerSide, lSpawnPosition, null, aActor, aLevel);
        }

        /// <summary>
        /// Stops brain and locomotion of every listed actor on both sides. The null check also
        /// skips destroyed Unity objects, since Unity's equality treats them as null.
        /// </summary>
        public void StopAllActors()
        {
            for (int lPlayerIdx = 0; lPlayerIdx < 2; lPlayerIdx++)
            {
                for (int i = 0; i < mPlayerActorList[lPlayerIdx].Count; i++)
                {
                    Actor lActor = mPlayerActorList[lPlayerIdx][i];
                    if (lActor != null)
                    {
                        lActor.Brain.Stop();
                        lActor.Locomotion.Stop();
                    }
                }
            }
        }
        /// <summary>
        /// Minions have loot dropped only when aIsMine is false, and then go back to the pool
        /// either way. A Hideout drops all remaining loot at its position and is not pooled. Other
        /// actor types are ignored. Neither branch removes the actor from the side lists.
        /// </summary>
        public void UnSpawn(Actor tActor, bool aIsMine)
        {
            if (tActor is Minion)
            {
                if(mLootSystem != null && !aIsMine)
                {
                    mLootSystem.DropLoot(tActor);
                }
                MonoSingleton<PoolManager>.Instance.UnSpawnMinion(tActor as Minion, aIsMine);
            }
            else if (tActor is Hideout)
            {
                if (mLootSystem != null)
                {
                    mLootSystem.DropAllLoot(tActor.transform.position);
                }
            }
        }

        /// <summary>
        /// Builds the containers, the two empty side lists, the ground height, the fixed limits,
        /// optional separation and the spawn offset range. The lists must exist before any actor is
        /// added or queried.
        /// </summary>
        protected override void Init()
        {
            mActorSceneContainer = new GameObject("ActorContainer");
            mActorSceneContainer.transform.SetParent(this.transform);
            // Both containers sit one unit above this object's origin in local space.
            mActorSceneContainer.transform.localPosition = Vector3.up;

            mLootSceneContainer = new GameObject("LootContainer");
            mLootSceneContainer.transform.SetParent(this.transform);
            mLootSceneContainer.transform.localPosition = Vector3.up;


            mPlayerActorList = new List<Actor>[2];
            for (int i = 0; i < 2; i++)
            {
                mPlayerActorList[i] = new List<Actor>();
            }

            // Top of the ground collider: its local y plus half its bounds height. For example, y
            // 0 and height 1 give 0.5.
            mGroundHeight = m_GroundCollider.transform.localPosition.y + m_GroundCollider.bounds.size.y * 0.5f;

            mBattlegroundLimit.x = -3.5f;
            mBattlegroundLimit.y = 3.5f;

            if (m_IsSeparationEnable)
            {
                mSeparation = new Separation();
            }

            mSpawningZoneOffsetMax = MonoSingleton<ParameterManager>.Instance.GetSpawnSize();
            mSpawningZoneOffsetMin = MonoSingleton<ParameterManager>.Instance.GetSpawnOffset();
        }

        /// <summary>
        /// Appends to aValidList, without clearing it, every actor of aOriginList that passes the
        /// tag test. With aIsDeadFilter, dead actors are skipped first. ALL uses HasTag and ANY
        /// uses HasOneTag. Any other filter value leaves lIsValid false, so nothing is added.
        /// </summary>
        void InternalGetActors(List<Actor> aOriginList, ref List<Actor> aValidList, ETagFilter aFilter, bool aIsDeadFilter, params string[] aTags)
        {
            if (aOriginList.Count > 0)
            {
                for (int lCounter = 0; lCounter < aOriginList.Count; lCounter++)
                {
                    Actor lActor = aOriginList[lCounter];

                    bool lIsValid = false;

                    if (aIsDeadFilter)
                    {
                        if (!lActor.Health.IsDead)
                        {
                            switch (aFilter)
                            {
                                case ETagFilter.ALL:
                                    {
                                        lIsValid = lActor.Tag.HasTag(aTags);
                                        break;
                                    }
                                case ETagFilter.ANY:
                                    {
                                        lIsValid = lActor.Tag.HasOneTag(aTags);
                                        break;
                                    }
                            }
                        }
                    }
                    else
                    {
                        switch (aFilter)
                        {
                            case ETagFilter.ALL:
                                {
                                    lIsValid = lActor.Tag.HasTag(aTags);
                                    break;
                                }
                            case ETagFilter.ANY:
                                {
                                    lIsValid = lActor.Tag.HasOneTag(aTags);
                                    break;
                                }
                        }
                    }

                    if (lIsValid)
                    {
                        aValidList.Add(lActor);
                    }
                }
            }
        }

        /// <summary>
        /// Appends actors tagged Trainer or Hideout, optionally skipping dead ones. GetTrainer
        /// caches a result only when this yields exactly one actor.
        /// </summary>
        void InternalGetTrainers(List<Actor> aOriginList, ref List<Actor> aValidList, bool aIsDeadFilter = true)
        {
            if (aOriginList.Count > 0)
            {
                for (int lCounter = 0; lCounter < aOriginList.Count; lCounter++)
                {
                    Actor lActor = aOriginList[lCounter];

                    if (aIsDeadFilter)
                    {
                        if (!lActor.Health.IsDead)
                        {
                            if (lActor.Tag.HasOneTag(Tags.Trainer, Tags.Hideout))
                            {
                                aValidList.Add(lActor);
                            }
                        }
                    }
                    else
                    {
                        if (lActor.Tag.HasOneTag(Tags.Trainer, Tags.Hideout))
                        {
                            aValidList.Add(lActor);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nature maps to the Seedonia theme and Undead to Nethereld. Every other faction falls
        /// back to the PvP bridge theme.
        /// </summary>
        void LoadThemeFromFaction(EFaction aFaction)
        {
            switch (aFaction)
            {
                case EFaction.Nature:
                    LoadTheme(ETheme.PvE_Seedonia);
                    break;
                case EFaction.Undead:
                    LoadTheme(ETheme.PvE_Nethereld);
                    break;
                default:
                    LoadTheme(ETheme.PvP_Bridge);
                    break;
            }
        }

        /// <summary>
        /// Loads the theme prefab through the path ThemeMap gives and instantiates it at this
        /// object's origin as a child. Each call adds another instance.
        /// </summary>
        void LoadTheme(ETheme aTheme)
        {
            GameObject lBattlegroundTheme = Resources.Load<GameObject>(ThemeMap.GetValue(aTheme));
            GameObject lThemeInstance = GameObject.Instantiate(lBattlegroundTheme);
            lThemeInstance.transform.SetParent(this.transform);
            lThemeInstance.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Player_02 sees the field turned half a turn about the y axis. The rotation is relative,
        /// so each such call turns another 180 degrees.
        /// </summary>
        void SetBattlegroundSide(EPlayer aPlayerSide)
        {
            switch (aPlayerSide)
            {
                case EPlayer.Player_01:
                    break;
                case EPlayer.Player_02:
                    this.transform.Rotate(Vector3.up, 180);
                    break;
            }
        }

        /// <summary>
        /// While the game is not paused, each frame re-sorts both side lists with Actor's own
        /// ordering. The first-match queries depend on this order. Existing fogs and separation are
        /// then updated.
        /// </summary>
        void Update()
        {
            if (!GameController.mGamePaused)
            {
                for (int lPlayerCounter = 0; lPlayerCounter <= 1; lPlayerCounter++)
                {
                    if (mPlayerActorList[lPlayerCounter] != null &&
                        mPlayerActorList[lPlayerCounter].Count > 0)
                    {
                        // Sorting happens in place, so lists handed out by GetPlayerActorList
                        // change order as well.
                        mPlayerActorList[lPlayerCounter].Sort();
                    }
                }
                if (mFogOfWar != null)
                {
                    mFogOfWar.UpdateFog(true);
                }
                if (mFogOfWarSelrofen != null)
                {
                    mFogOfWarSelrofen.UpdateFog(false);
                }
                if (mSeparation != null)
                {
                    mSeparation.Update();
                }
            }
        }

        /// <summary>
        /// Only the first call creates the loot system, and later calls keep the existing one.
        /// UnSpawn drops loot only after this has run.
        /// </summary>
        public void CreateLootSystem(PveCombatLoot aPveCombatLoot)
        {
            if (mLootSystem == null)
            {
                mLootSystem = new InGameLootSystem(aPveCombatLoot);
            }
        }
        /// <summary>
        /// Stops all actors before clearing the lists so none keeps running unlisted. It then
        /// empties caches and buffers, clears each optional subsystem that exists, and finally runs
        /// the base singleton teardown.
        /// </summary>
        void OnDestroy()
        {
            StopAllActors();

            for (int i = 0; i < 2; i++)
            {
                mPlayerActorList[i].Clear();
            }

            for (int lCachedTrainerIndex = 0; lCachedTrainerIndex < mCachedTrainers.Length; lCachedTrainerIndex++)
            {
                mCachedTrainers[lCachedTrainerIndex] = null;
            }

            mInternalActorBuffer.Clear();

            mHideout = null;

            if (mFogOfWar != null)
            {
                mFogOfWar.Clear();
            }
            if (mFogOfWarSelrofen != null)
            {
                mFogOfWarSelrofen.Clear();
            }
            if (mSeparation != null)
            {
                mSeparation.Clear();
            }
            if (mLootSystem != null)
            {
                mLootSystem.Clear();
            }
            base.OnDestroy();
        }

    }
}
