/*
 * Moves this object toward positions held for it, and only on non-master clients during PvP. On
 * each frame, Update can run lerping, which chases the oldest queued position, and then
 * reconciliation, which snaps to the server position when the x gap is too large. Inspector flags
 * turn each step on or off. Start sets the normal lerp rate before the first Update.
 */
using System.Collections.Generic;
using UnityEngine;
using toa;

/// <summary>
/// Sync transform of the opponent with latency compensation
/// </summary>
public class SyncTransform : Photon.MonoBehaviour
{
    [SerializeField]
    private Actor m_Actor;

    [SerializeField]
    private bool m_UseLerping;
    [SerializeField]
    private bool m_UseReconciliation;

    [SerializeField]
    private float m_Delta = 0.1f;

    [SerializeField]
    private float m_FastLerpRate = 15;
    [SerializeField]
    private float m_NormalLerpRate = 17;
    private float mLerpRate;

    private Vector3 mPositionOnServer = Vector3.zero;

    private List<Vector3> mSyncPositionList = new List<Vector3>();

    void OnPhotonSerializeView(PhotonStream aStream, PhotonMessageInfo aInfo)
    {
    }

    public void Reconciliate()
    {
        // Only the x axis is compared, so gaps in y or z never cause a snap.
        float distance = Mathf.Abs(this.gameObject.transform.position.x - mPositionOnServer.x);
        // Time.deltaTime is zero when the time scale is 0, so no snap happens while the game is
        // paused.
        if (distance > m_Delta && Time.deltaTime > 0)
        {
            // Resync since delta is big
            this.gameObject.transform.position = mPositionOnServer;
        }
    }

    private void Start()
    {
        mLerpRate = m_NormalLerpRate;
    }

    private void Update()
    {
        if (GameController.IsPvp)
        {
            if (!PhotonNetwork.isMasterClient)
            {
                if (m_UseLerping)
                {
                    UpdateLerping();
                }
                if (m_UseReconciliation)
                {
                    Reconciliate();
                }
            }
        }
    }

    private void UpdateLerping()
    {
        if (mSyncPositionList.Count > 0)
        {
            // A backlog of more than 10 entries, for example 11, switches to the fast rate. Fewer
            // entries fall back to the normal rate.
            if (mSyncPositionList.Count > 10)
            {
                mLerpRate = m_FastLerpRate;
            }
            else
            {
                mLerpRate = m_NormalLerpRate;
            }

            float distance = Vector3.Distance(this.gameObject.transform.position, mSyncPositionList[0]);
            // Once the object is within m_Delta (0.1 by default) of the target, that entry is
            // dequeued. The next frame then chases the following entry.
            if (distance < m_Delta)
            {
                mSyncPositionList.RemoveAt(0);
            }
            else
            {
                // The step fraction is deltaTime times the rate. For example, 0.02 × 17 = 0.34, so
                // each frame covers 34% of the remaining gap. Vector3.Lerp clamps any fraction
                // above 1.
                this.gameObject.transform.position = Vector3.Lerp(this.gameObject.transform.position, mSyncPositionList[0], Time.deltaTime * mLerpRate);
            }
        }
    }
}
