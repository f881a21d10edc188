/*
 * Pools GameObject instances from a prefab, adding a reserve of pre-built spares to the base pool
 * for requests that arrive when no released instance is free. Each instance sits in one of three
 * lists: available (released and reusable), used (handed out) and buffer (spares built ahead of
 * time). Load starts the base loading and then fills the buffer over several frames.
 * SelectInstance prefers an available instance and otherwise hands out the newest spare while
 * queuing a replacement. Store and UnStore move instances between available and used, and
 * ClearStorage destroys everything in all three lists.
 */
using FrimaEngine;
using FrimaEngine.Extension.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BufferedPool : FrimaEngine.PoolSkeleton
{
    private List<GameObject> mAvailableInstances;
    private List<GameObject> mBufferInstance;
    private List<GameObject> mUsedInstances;
    /// <summary>
    /// Counter used only to number buffered instance names; it goes up once per creation and is
    /// never reset, so names stay distinct across refills.
    /// </summary>
    private int mBufferCount;

    private BufferedPoolOption PoolOption
    {
        get { return base.PoolOption as BufferedPoolOption; }
    }

    private int TotalCount
    {
        get { return mAvailableInstances.Count + mUsedInstances.Count; }
    }

    public bool IsLoaded
    {
        // True only once the base pool is loaded and every spare has finished initializing; taking
        // a spare drops the count below BufferPoolSize until the replacement coroutine adds one
        // back.
        get { return base.IsLoaded && mBufferInstance.Count == PoolOption.BufferPoolSize; }
    }

    public override bool HasSameOption(IPoolOption aPoolOption)
    {
        BufferedPoolOption tPoolOption = aPoolOption as BufferedPoolOption;

        return tPoolOption != null && PoolOption.Equals(tPoolOption) && base.HasSameOption(aPoolOption);
    }

    public override bool IsOwner(GameObject aInstance)
    {
        // Spares still waiting in the buffer are not counted as owned; an instance enters
        // mUsedInstances only when SelectInstance hands it out.
        return mUsedInstances.Contains(aInstance) || mAvailableInstances.Contains(aInstance);
    }

    public override void RetreiveAllInstances()
    {
        // The loop ends only if releasing an instance takes it out of mUsedInstances, as Store
        // does.
        while (mUsedInstances.Count > 0)
        {
            ReleaseInstance(mUsedInstances[mUsedInstances.Count - 1]);
        }
    }

    protected override void ClearStorage()
    {
        for (int i = 0; i < mUsedInstances.Count; i++)
        {
            Destroy(mUsedInstances[i]);
        }
        mUsedInstances.Clear();
        for (int i = 0; i < mAvailableInstances.Count; i++)
        {
            Destroy(mAvailableInstances[i]);
        }
        mAvailableInstances.Clear();

        for (int i = 0; i < mBufferInstance.Count; i++)
        {
            Destroy(mBufferInstance[i]);
        }
        mBufferInstance.Clear();
    }

    protected override void CreatePoolStorageContainers()
    {
        mAvailableInstances = new List<GameObject>(StartQuantity);
        mUsedInstances = new List<GameObject>(StartQuantity);
        mBufferInstance = new List<GameObject>(PoolOption.BufferPoolSize);
    }

    protected override void FinalizePoolStorageContainers()
    {
        mAvailableInstances = null;
        mUsedInstances = null;
        mBufferInstance = null;
    }

    protected override bool IsAvailable(GameObject aInstance)
    {
        return mAvailableInstances.Contains(aInstance);
    }

    public override Coroutine Load()
    {
        Coroutine lRet = base.Load();
        // The buffer coroutine starts alongside base loading rather than after it; LoadBuffer
        // itself waits for base.IsLoaded before creating any spare.
        StartCoroutine(LoadBuffer());
        return lRet;
    }

    private IEnumerator LoadBuffer()
    {
        while (!base.IsLoaded)
        {
            yield return null;
        }

        // Creations start in batches of MaxInstantiatePerFrame, with one frame between batches;
        // with BufferPoolSize 5 and MaxInstantiatePerFrame 2, spares 0 and 1 start in the first
        // frame, 2 and 3 in the next, and 4 in the third. MaxInstantiatePerFrame must be positive,
        // because zero makes the modulo throw DivideByZeroException.
        for (int i = 0; i < PoolOption.BufferPoolSize; ++i)
        {
            // The name is formatted before the coroutine runs, and the coroutine increments
            // mBufferCount before its first yield, so consecutive calls get indexes 0, 1, 2 and so
            // on.
            StartCoroutine(LoadCreatedPooledBufferedInstance(String.Format("{0}[{1}] (buffer)", Prefab.name, mBufferCount)));

            if ((i + 1) % PoolOption.MaxInstantiatePerFrame == 0)
            {
                yield return null;
            }
        }
    }

    protected override GameObject SelectInstance()
    {
        if (mAvailableInstances.Count == 0)
        {
            // Hands out any buffered spare, including the last one.
            if (mBufferInstance.Count > 0)
            {
                GameObject lInstance = mBufferInstance[mBufferInstance.Count - 1];
                UnStoreBuffer(lInstance);
                // One replacement is queued per spare taken, but it joins the buffer only after at
                // least one frame, so taking more spares than remain before refills finish reaches
                // the exception below.
                StartCoroutine(LoadCreatedPooledBufferedInstance(String.Format("{0}[{1}] (buffer)", Prefab.name, mBufferCount)));
                return lInstance;
            }
            else
            {
                throw new Exception("BufferedPool - Not enough space in buffer for " + Prefab.name);
            }
        }
        // Returns the newest available instance without removing it; only UnStore moves it into
        // mUsedInstances.
        return mAvailableInstances[mAvailableInstances.Count - 1];
    }

    private IEnumerator LoadCreatedPooledBufferedInstance(String aName)
    {
        mBufferCount++;

        GameObject tPoolableObject = CreatePooledBufferedInstance(aName);

        // Local scale is saved before reparenting and written back afterwards, so the spare keeps
        // its prefab scale under the pool's transform.
        Vector3 scaling = tPoolableObject.transform.localScale;
        tPoolableObject.transform.ChangeParentExt(transform, true);
        tPoolableObject.transform.localScale = scaling;

        if (PoolOption.DeactivatedPosition != null)
        {
            tPoolableObject.transform.position = PoolOption.DeactivatedPosition.Value;
        }

        // Waiting a frame, and then for any RuntimeMovieClip to report isInitialized, means the
        // buffer only ever holds fully set-up instances, and a spare is deactivated only after
        // that setup.
        yield return null;

        RuntimeMovieClip tMc = tPoolableObject.GetComponent<RuntimeMovieClip>();
        if (tMc)
        {
            while (!tMc.isInitialized)
                yield return null;
        }

        if (PoolOption.DeactivateGameObject)
        {
            tPoolableObject.SetActive(false);
        }
        mBufferInstance.Add(tPoolableObject);
    }

    protected GameObject CreatePooledBufferedInstance(String aName)
    {
        GameObject lRet = Instantiate(Prefab);
        // DontDestroyOnLoad is only valid in play mode, so instances created in the editor stay
        // tied to their scene.
        if (Application.isPlaying)
            DontDestroyOnLoad(lRet);
        lRet.name = aName;
        return lRet;
    }

    protected override void Store(GameObject aInstance)
    {
        mAvailableInstances.Add(aInstance);
        if (mUsedInstances.Contains(aInstance))
        {
            mUsedInstances.Remove(aInstance);
        }
    }

    protected override void UnStore(GameObject aInstance)
    {
        // The Contains check keeps an instance that already arrived through UnStoreBuffer from
        // being listed twice.
        if (!mUsedInstances.Contains(aInstance))
        {
            mUsedInstances.Add(aInstance);
        }
        if (mAvailableInstances.Contains(aInstance))
        {
            mAvailableInstances.Remove(aInstance);
        }
    }

    protected void UnStoreBuffer(GameObject aInstance)
    {
        // Added without a Contains check, because a spare comes out of the buffer list and is not
        // yet in the used list.
        mUsedInstances.Add(aInstance);
        if (mBufferInstance.Contains(aInstance))
        {
            mBufferInstance.Remove(aInstance);
        }
    }
}
