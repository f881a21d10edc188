using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// Hands out the projectiles of the ranged actors, from the "Projectile" pool group, or as
    /// fresh instances when pooling is turned off. A projectile's prefab is named by its actor
    /// template's projectileName, under PROJECTILE_RESOURCE_PATH.
    /// </summary>
    public class ProjectileManager
    {
        public const string PROJECTILE_RESOURCE_PATH = "Prefabs/Game/Projectiles/";

        private readonly Dictionary<string, RData> mProjectiles = new Dictionary<string, RData>();

        // Projectiles instantiated outside the pools; they are destroyed instead of released.
        private readonly HashSet<GameObject> mUnpooled = new HashSet<GameObject>();

        private bool mIsNeedLoad;
        private bool mIsContainCreatedPool;
        private int mPoolSize;
        private PoolGroup mPoolGroup;
        private IPoolOption mPoolOption;

        /// <param name="aPoolSize">Instances made per projectile pool.</param>
        /// <param name="aIsEnabled">False: no pooling, each projectile is instantiated and destroyed.</param>
        public ProjectileManager(int aPoolSize, bool aIsEnabled = true)
        {
            mPoolSize = aPoolSize;
            IsEnabled = aIsEnabled;

            mPoolGroup = MonoSingleton<PoolManager>.Instance.GetPoolGroup("Projectile");

            // Idle projectiles are deactivated and wait far off screen, as the spells do.
            mPoolOption = new BasicPoolOption(typeof(BasicPool), true, 5, new Vector3(-50000, -50000, -50000));
        }

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// Adds the pool of that projectile (once); Load then loads every pool added.
        /// </summary>
        public void CreatePool(string aProjectileName)
        {
            if (string.IsNullOrEmpty(aProjectileName) || !IsEnabled)
            {
                return;
            }

            RData lData = GetProjectileData(aProjectileName);
            if (mPoolGroup.HasPool(lData) == false)
            {
                mPoolGroup.AddPool(lData, mPoolSize, mPoolOption);
                // A missing prefab adds no pool; Spawn then reports it.
                if (mPoolGroup.HasPool(lData))
                {
                    mIsNeedLoad = true;
                    mIsContainCreatedPool = true;
                }
            }
        }

        public bool IsPoolLoaded()
        {
            // With no pools created there is nothing to wait for.
            return mIsContainCreatedPool ? mPoolGroup.IsLoaded : true;
        }

        public void Load()
        {
            if (mIsNeedLoad)
            {
                mPoolGroup.Load(OnPoolReady);
                mIsNeedLoad = false;
            }
        }

        /// <summary>
        /// Fires a projectile from aOrigin at aTarget (see Projectile.Spawn). A projectile whose
        /// pool was not created beforehand is instantiated on its own. Null when its prefab is
        /// missing.
        /// </summary>
        public Projectile Spawn(string aProjectileName, Vector3 aOrigin, Actor aTarget, float aDamage, float aRange, float aSpeed, float aHeight, EPlayer aSide, Actor aOwner)
        {
            Projectile lProjectile = GetProjectile(aProjectileName);
            if (lProjectile == null)
            {
                Debug.LogError("ProjectileManager: no projectile prefab at " + PROJECTILE_RESOURCE_PATH + aProjectileName);
                return null;
            }

            lProjectile.Spawn(aProjectileName, aOrigin, aTarget, aDamage, aRange, aSpeed, aHeight, aSide, aOwner);
            return lProjectile;
        }

        /// <summary>
        /// Gives a projectile back once it has hit.
        /// </summary>
        public void SetInPool(GameObject aProjectile)
        {
            if (aProjectile == null)
            {
                return;
            }

            if (mUnpooled.Remove(aProjectile) || !IsEnabled || !mPoolGroup)
            {
                aProjectile.SetActive(false);
                Object.Destroy(aProjectile);
            }
            else
            {
                mPoolGroup.ReleaseInstance(aProjectile);
            }
        }

        public void Unload()
        {
            if (mPoolGroup)
            {
                mPoolGroup.Clear();
            }

            if (MonoSingleton<PoolManager>.IsInstantiated)
            {
                MonoSingleton<PoolManager>.Instance.DestroyPoolGroup(mPoolGroup);
            }
        }

        private Projectile GetProjectile(string aProjectileName)
        {
            if (string.IsNullOrEmpty(aProjectileName))
            {
                return null;
            }

            RData lData = GetProjectileData(aProjectileName);
            if (IsEnabled && mPoolGroup && mPoolGroup.HasPool(lData) && mPoolGroup.IsLoaded)
            {
                GameObject lPooled = mPoolGroup.GetInstance(lData);
                if (lPooled)
                {
                    lPooled.SetActive(true);
                    return lPooled.GetComponent<Projectile>();
                }
            }

            GameObject lPrefab = lData.Load<GameObject>();
            if (lPrefab == null)
            {
                return null;
            }

            GameObject lInstance = Object.Instantiate(lPrefab);
            lInstance.SetActive(true);
            mUnpooled.Add(lInstance);
            return lInstance.GetComponent<Projectile>();
        }

        private RData GetProjectileData(string aProjectileName)
        {
            RData lData;
            if (!mProjectiles.TryGetValue(aProjectileName, out lData))
            {
                lData = new RData(PROJECTILE_RESOURCE_PATH + aProjectileName);
                mProjectiles.Add(aProjectileName, lData);
            }
            return lData;
        }

        private void OnPoolReady(PoolGroup aPoolGroup)
        {
        }
    }
}
