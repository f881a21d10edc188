/*
 * Pool settings that extend the base skeleton options with the number of spare instances a
 * buffered pool builds ahead of time; BufferPoolSize is fixed at construction and is read when the
 * pool fills and checks its buffer.
 */
using FrimaEngine;
using System;
using UnityEngine;

public class BufferedPoolOption : PoolSkeletonOption, IEquatable<BufferedPoolOption>
{
    private int mBufferPoolSize;

    public BufferedPoolOption(Type aImplementation, bool aDeactivateGameObject, int aMaxInstantiatePerFrame, int aBufferPoolSize, Vector3? aDeactivatedPosition)
        : base(aImplementation, aDeactivateGameObject, aMaxInstantiatePerFrame, aDeactivatedPosition)
    {
        mBufferPoolSize = aBufferPoolSize;
    }

    public int BufferPoolSize
    {
        get { return mBufferPoolSize; }
    }

    public bool Equals(BufferedPoolOption aOther)
    {
        return true;
    }
}
