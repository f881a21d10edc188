using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
    /// <summary>Implemented by components of pooled objects to hear when they enter or leave the pool.</summary>
    public interface IPoolableObject
    {
        /// <summary>The object went back to the pool.</summary>
        void OnEnterPool();

        /// <summary>The object was handed out by the pool.</summary>
        void OnExitPool();
    }

    /// <summary>How a pool stores its instances.</summary>
    public interface IPoolOption
    {
        /// <summary>The PoolSkeleton subclass that implements the pool.</summary>
        Type Implementation { get; }

        /// <summary>Whether stored instances are deactivated.</summary>
        bool DeactivateGameObject { get; }

        /// <summary>Instances created per frame while loading.</summary>
        int MaxInstantiatePerFrame { get; }

        /// <summary>Where stored instances are parked, if anywhere.</summary>
        Vector3? DeactivatedPosition { get; }
    }

    /// <summary>Base pool option: the values of IPoolOption.</summary>
    public class PoolSkeletonOption : IPoolOption
    {
        private readonly Type mImplementation;
        private readonly bool mDeactivateGameObject;
        private readonly int mMaxInstantiatePerFrame;
        private readonly Vector3? mDeactivatedPosition;

        public PoolSkeletonOption(Type aImplementation, bool aDeactivateGameObject, int aMaxInstantiatePerFrame, Vector3? aDeactivatedPosition)
        {
            mImplementation = aImplementation;
            mDeactivateGameObject = aDeactivateGameObject;
            mMaxInstantiatePerFrame = aMaxInstantiatePerFrame;
            mDeactivatedPosition = aDeactivatedPosition;
        }

        public Type Implementation
        {
            get { return mImplementation; }
        }

        public bool DeactivateGameObject
        {
            get { return mDeactivateGameObject; }
        }

        public int MaxInstantiatePerFrame
        {
            get { return mMaxInstantiatePerFrame; }
        }

        public Vector3? DeactivatedPosition
        {
            get { return mDeactivatedPosition; }
        }
    }

    /// <summary>Option of a BasicPool.</summary>
    public class BasicPoolOption : PoolSkeletonOption
    {
        public BasicPoolOption(Type aImplementation, bool aDeactivateGameObject, int aMaxInstantiatePerFrame, Vector3? aDeactivatedPosition)
            : base(aImplementation, aDeactivateGameObject, aMaxInstantiatePerFrame, aDeactivatedPosition)
        {
        }
    }

    /// <summary>A pool entry as serialized in the game's maps: the prefab and the start size.</summary>
    [Serializable]
    public class PoolData
    {
        public RData m_RData;

        public int m_PoolSize;
    }

    /// <summary>
    /// A pool of instances of one prefab. Load creates StartQuantity instances, at most
    /// MaxInstantiatePerFrame per frame, under this object. Subclasses keep the storage: the base
    /// hands an instance out (SelectInstance, UnStore if it was available, activate, OnExitPool) and
    /// takes it back (OnEnterPool, park, Store).
    /// </summary>
    public abstract class PoolSkeleton : UnityBehaviour
    {
        private GameObject mPrefab;
        private int mStartQuantity;
        private IPoolOption mPoolOption;
        private bool mIsLoaded;
        private bool mIsLoading;
        private bool mHasStorage;
        private int mCreatedCount;

        public GameObject Prefab
        {
            get { return mPrefab; }
        }

        public int StartQuantity
        {
            get { return mStartQuantity; }
        }

        public IPoolOption PoolOption
        {
            get { return mPoolOption; }
        }

        /// <summary>True once the start instances exist.</summary>
        public bool IsLoaded
        {
            get { return mIsLoaded; }
        }

        /// <summary>True while Load is creating the start instances.</summary>
        public bool IsLoading
        {
            get { return mIsLoading; }
        }

        /// <summary>Sets what the pool holds; called once, before Load.</summary>
        public void Setup(GameObject aPrefab, int aStartQuantity, IPoolOption aPoolOption)
        {
            mPrefab = aPrefab;
            mStartQuantity = Math.Max(0, aStartQuantity);
            mPoolOption = aPoolOption;
        }

        /// <summary>Same implementation, deactivation, rate and parking position.</summary>
        public virtual bool HasSameOption(IPoolOption aPoolOption)
        {
            return aPoolOption != null && mPoolOption != null
                && aPoolOption.Implementation == mPoolOption.Implementation
                && aPoolOption.DeactivateGameObject == mPoolOption.DeactivateGameObject
                && aPoolOption.MaxInstantiatePerFrame == mPoolOption.MaxInstantiatePerFrame
                && Nullable.Equals(aPoolOption.DeactivatedPosition, mPoolOption.DeactivatedPosition);
        }

        public abstract bool IsOwner(GameObject aInstance);

        /// <summary>Takes back every handed-out instance.</summary>
        public abstract void RetreiveAllInstances();

        /// <summary>Destroys every instance of the storage.</summary>
        protected abstract void ClearStorage();

        protected abstract void CreatePoolStorageContainers();

        protected abstract void FinalizePoolStorageContainers();

        protected abstract bool IsAvailable(GameObject aInstance);

        /// <summary>An instance to hand out (may create one); null when none can be given.</summary>
        protected abstract GameObject SelectInstance();

        /// <summary>Records the instance as available.</summary>
        protected abstract void Store(GameObject aInstance);

        /// <summary>Records the instance as handed out.</summary>
        protected abstract void UnStore(GameObject aInstance);

        /// <summary>Creates the start instances over frames; yield on the result to wait.</summary>
        public virtual Coroutine Load()
        {
            EnsureStorage();
            mIsLoading = true;
            return StartCoroutine(LoadStartInstances());
        }

        /// <summary>Hands out an instance, active.</summary>
        public GameObject GetInstance()
        {
            if (mPrefab == null)
            {
                return null;
            }
            EnsureStorage();
            GameObject instance = SelectInstance();
            if (instance == null)
            {
                return null;
            }
            if (IsAvailable(instance))
            {
                UnStore(instance);
            }
            if (!instance.activeSelf)
            {
                instance.SetActive(true);
            }
            foreach (IPoolableObject poolable in Poolables(instance))
            {
                poolable.OnExitPool();
            }
            return instance;
        }

        /// <summary>
        /// Takes an instance back under the pool (an effect parented to an actor must not die with it while stored);
        /// ignored when it is not this pool's or already stored.
        /// </summary>
        public void ReleaseInstance(GameObject aInstance)
        {
            if (aInstance == null || !mHasStorage || !IsOwner(aInstance) || IsAvailable(aInstance))
            {
                return;
            }
            foreach (IPoolableObject poolable in Poolables(aInstance))
            {
                poolable.OnEnterPool();
            }
            aInstance.transform.SetParent(transform, true);
            Park(aInstance);
            Store(aInstance);
        }

        /// <summary>Destroys every instance and the storage; Load may run again.</summary>
        public void Clear()
        {
            StopAllCoroutines();
            if (mHasStorage)
            {
                ClearStorage();
                FinalizePoolStorageContainers();
                mHasStorage = false;
            }
            mIsLoaded = false;
            mIsLoading = false;
        }

        /// <summary>Instantiates the prefab under this pool, parked.</summary>
        protected GameObject CreateInstance()
        {
            GameObject instance = Instantiate(mPrefab);
            instance.name = mPrefab.name + "[" + mCreatedCount++ + "]";
            instance.transform.SetParent(transform, true);
            Park(instance);
            return instance;
        }

        private IEnumerator LoadStartInstances()
        {
            int perFrame = mPoolOption != null ? Math.Max(1, mPoolOption.MaxInstantiatePerFrame) : 1;
            for (int i = 0; i < mStartQuantity; i++)
            {
                Store(CreateInstance());
                if ((i + 1) % perFrame == 0 && i + 1 < mStartQuantity)
                {
                    yield return null;
                }
            }
            mIsLoading = false;
            mIsLoaded = true;
        }

        private void EnsureStorage()
        {
            if (!mHasStorage)
            {
                CreatePoolStorageContainers();
                mHasStorage = true;
            }
        }

        private void Park(GameObject aInstance)
        {
            if (mPoolOption == null)
            {
                return;
            }
            if (mPoolOption.DeactivatedPosition.HasValue)
            {
                aInstance.transform.position = mPoolOption.DeactivatedPosition.Value;
            }
            if (mPoolOption.DeactivateGameObject && aInstance.activeSelf)
            {
                aInstance.SetActive(false);
            }
        }

        private static List<IPoolableObject> Poolables(GameObject aInstance)
        {
            var result = new List<IPoolableObject>();
            foreach (Component component in aInstance.GetComponents<Component>())
            {
                var poolable = component as IPoolableObject;
                if (poolable != null)
                {
                    result.Add(poolable);
                }
            }
            return result;
        }
    }

    /// <summary>A pool that grows: when no instance is available it creates one.</summary>
    public class BasicPool : PoolSkeleton
    {
        private List<GameObject> mAvailable;
        private List<GameObject> mUsed;

        public override bool IsOwner(GameObject aInstance)
        {
            return mAvailable != null && (mAvailable.Contains(aInstance) || mUsed.Contains(aInstance));
        }

        public override void RetreiveAllInstances()
        {
            while (mUsed != null && mUsed.Count > 0)
            {
                GameObject instance = mUsed[mUsed.Count - 1];
                if (instance == null)
                {
                    mUsed.RemoveAt(mUsed.Count - 1);
                    continue;
                }
                ReleaseInstance(instance);
            }
        }

        protected override void ClearStorage()
        {
            foreach (GameObject instance in mUsed)
            {
                if (instance != null)
                {
                    Destroy(instance);
                }
            }
            foreach (GameObject instance in mAvailable)
            {
                if (instance != null)
                {
                    Destroy(instance);
                }
            }
            mUsed.Clear();
            mAvailable.Clear();
        }

        protected override void CreatePoolStorageContainers()
        {
            mAvailable = new List<GameObject>(StartQuantity);
            mUsed = new List<GameObject>(StartQuantity);
        }

        protected override void FinalizePoolStorageContainers()
        {
            mAvailable = null;
            mUsed = null;
        }

        protected override bool IsAvailable(GameObject aInstance)
        {
            return mAvailable.Contains(aInstance);
        }

        protected override GameObject SelectInstance()
        {
            mAvailable.RemoveAll(i => i == null);
            if (mAvailable.Count == 0)
            {
                Store(CreateInstance());
            }
            return mAvailable[mAvailable.Count - 1];
        }

        protected override void Store(GameObject aInstance)
        {
            mUsed.Remove(aInstance);
            if (!mAvailable.Contains(aInstance))
            {
                mAvailable.Add(aInstance);
            }
        }

        protected override void UnStore(GameObject aInstance)
        {
            mAvailable.Remove(aInstance);
            if (!mUsed.Contains(aInstance))
            {
                mUsed.Add(aInstance);
            }
        }
    }

    /// <summary>
    /// Named set of pools, one per prefab (RData), each on a child object. Load fills every pool
    /// not yet loaded and calls back when all are.
    /// </summary>
    public class PoolGroup : UnityBehaviour
    {
        private readonly Dictionary<RData, PoolSkeleton> mPools = new Dictionary<RData, PoolSkeleton>();

        /// <summary>True when every pool has its start instances (true when empty).</summary>
        public bool IsLoaded
        {
            get
            {
                foreach (PoolSkeleton pool in mPools.Values)
                {
                    if (pool == null || !pool.IsLoaded)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Adds a pool for the prefab; an existing pool for it is kept.</summary>
        public void AddPool(RData aData, int aSize, IPoolOption aPoolOption)
        {
            if (aData == null || aPoolOption == null)
            {
                return;
            }
            PoolSkeleton existing;
            if (mPools.TryGetValue(aData, out existing) && existing != null)
            {
                if (!existing.HasSameOption(aPoolOption))
                {
                    Debug.LogWarning("PoolGroup '" + name + "': " + aData + " already pooled with other options.");
                }
                return;
            }
            if (aPoolOption.Implementation == null || !typeof(PoolSkeleton).IsAssignableFrom(aPoolOption.Implementation))
            {
                Debug.LogError("PoolGroup '" + name + "': " + aPoolOption.Implementation + " is not a PoolSkeleton.");
                return;
            }
            GameObject prefab = aData.Load<GameObject>();
            if (prefab == null)
            {
                Debug.LogError("PoolGroup '" + name + "': no prefab at " + aData);
                return;
            }
            var holder = new GameObject("Pool " + aData.Name);
            holder.transform.SetParent(transform, false);
            var pool = (PoolSkeleton)holder.AddComponent(aPoolOption.Implementation);
            pool.Setup(prefab, aSize, aPoolOption);
            mPools[aData] = pool;
        }

        public bool HasPool(RData aData)
        {
            PoolSkeleton pool;
            return aData != null && mPools.TryGetValue(aData, out pool) && pool != null;
        }

        /// <summary>An instance from the prefab's pool; null when it has no pool.</summary>
        public GameObject GetInstance(RData aData)
        {
            PoolSkeleton pool;
            if (aData == null || !mPools.TryGetValue(aData, out pool) || pool == null)
            {
                Debug.LogWarning("PoolGroup '" + name + "': no pool for " + aData);
                return null;
            }
            return pool.GetInstance();
        }

        /// <summary>Gives the instance back to its pool; an instance of no pool is destroyed.</summary>
        public void ReleaseInstance(GameObject aInstance)
        {
            if (aInstance == null)
            {
                return;
            }
            foreach (PoolSkeleton pool in mPools.Values)
            {
                if (pool != null && pool.IsOwner(aInstance))
                {
                    pool.ReleaseInstance(aInstance);
                    return;
                }
            }
            Destroy(aInstance);
        }

        /// <summary>Loads the pools not loaded yet, then calls aOnLoaded (once all are loaded).</summary>
        public void Load(Action<PoolGroup> aOnLoaded)
        {
            foreach (PoolSkeleton pool in mPools.Values)
            {
                if (pool != null && !pool.IsLoaded && !pool.IsLoading)
                {
                    pool.Load();
                }
            }
            StartCoroutine(CallWhenLoaded(aOnLoaded));
        }

        /// <summary>Destroys every pool and its instances.</summary>
        public void Clear()
        {
            foreach (PoolSkeleton pool in mPools.Values)
            {
                if (pool != null)
                {
                    pool.Clear();
                    Destroy(pool.gameObject);
                }
            }
            mPools.Clear();
        }

        private IEnumerator CallWhenLoaded(Action<PoolGroup> aOnLoaded)
        {
            while (!IsLoaded)
            {
                yield return null;
            }
            if (aOnLoaded != null)
            {
                aOnLoaded(this);
            }
        }
    }
}
