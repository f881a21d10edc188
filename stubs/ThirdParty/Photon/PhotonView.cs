// Stand-in for the Photon PUN networking plugin's view and behaviour types (not their code).
using System.Collections.Generic;

namespace Photon
{
    /// <summary>A MonoBehaviour with quick access to the PhotonView on its GameObject.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        /// <summary>The PhotonView on the same GameObject; one is added when there is none.</summary>
        public PhotonView photonView
        {
            get
            {
                PhotonView tView = GetComponent<PhotonView>();
                if (tView == null)
                {
                    tView = gameObject.AddComponent<PhotonView>();
                }
                return tView;
            }
        }
    }
}

/// <summary>Network identity of a GameObject (viewID 0: a view of this client only).</summary>
public class PhotonView : UnityEngine.MonoBehaviour
{
    public int viewID { get; set; }

    /// <summary>The owner's actor number; 0 for an object of the room (the master client's).</summary>
    public int ownerId { get; set; }

    /// <summary>Whether this client controls the view: always on the loopback (see PhotonNetwork).</summary>
    public bool isMine
    {
        get { return PhotonNetwork.IsMine(this); }
    }

    /// <summary>The data passed to PhotonNetwork.InstantiateSceneObject; null for other views.</summary>
    public object[] instantiationData { get; set; }
}

/// <summary>Sender details of a network message (nothing reads them here).</summary>
public struct PhotonMessageInfo
{
}

/// <summary>A player in a room (nothing reads its members here).</summary>
public class PhotonPlayer
{
}

/// <summary>Values sent or received in OnPhotonSerializeView, in order.</summary>
public class PhotonStream
{
    private readonly Queue<object> mValues;

    /// <summary>A writing stream starts empty; a reading stream yields incomingData in order.</summary>
    public PhotonStream(bool write, object[] incomingData = null)
    {
        isWriting = write;
        mValues = new Queue<object>(incomingData ?? new object[0]);
    }

    public bool isWriting { get; }

    public bool isReading
    {
        get { return !isWriting; }
    }

    public int Count
    {
        get { return mValues.Count; }
    }

    public void SendNext(object obj)
    {
        if (!isWriting)
        {
            throw new System.InvalidOperationException("SendNext on a reading PhotonStream");
        }
        mValues.Enqueue(obj);
    }

    public object ReceiveNext()
    {
        if (!isReading)
        {
            throw new System.InvalidOperationException("ReceiveNext on a writing PhotonStream");
        }
        return mValues.Dequeue();
    }

    /// <summary>What was sent, in order (e.g. to feed a reading stream).</summary>
    public object[] ToArray()
    {
        return mValues.ToArray();
    }
}
