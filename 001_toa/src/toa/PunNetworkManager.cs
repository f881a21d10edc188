using UnityEngine;

namespace toa
{
    /// <summary>
    /// Joins the Photon room matchmaking gave, brings in this client's PunNetworkPlayer, and
    /// reports players joining or leaving through two static events (aIsYou tells this client from
    /// the opponent). Photon here is the stand-in loopback: there is no server to reach and this
    /// client is alone and master in every room, so joining succeeds at once.
    /// </summary>
    public class PunNetworkManager : Photon.MonoBehaviour
    {
        public delegate void PunPlayerEvent(PhotonPlayer aPlayer, bool aIsYou);

        public static event PunPlayerEvent OnPunPlayerConnected;
        public static event PunPlayerEvent OnPunPlayerDisconnected;

        /// <summary>
        /// Resources name of the network player prefab (it carries PunNetworkPlayer).
        /// </summary>
        [SerializeField]
        private string m_NetworkPlayerPrefab = "PunNetworkPlayer";

        private bool mIsInRoom = false;
        private PhotonPlayer mLocalPlayer = new PhotonPlayer();
        private GameObject mNetworkPlayer = null;

        /// <summary>
        /// Joins aRoomName; a client already in a room leaves it first. On the loopback every room
        /// is joined at once, whatever its name.
        /// </summary>
        public void Connect(string aRoomName)
        {
            if (mIsInRoom)
            {
                Disconnect();
            }

            OnJoinedRoom();
        }

        /// <summary>
        /// Leaves the room and removes this client's network player. Does nothing outside a room.
        /// </summary>
        public void Disconnect()
        {
            if (!mIsInRoom)
            {
                return;
            }

            if (mNetworkPlayer)
            {
                PhotonNetwork.Destroy(mNetworkPlayer);
            }
            mNetworkPlayer = null;
            mIsInRoom = false;

            Raise(OnPunPlayerDisconnected, mLocalPlayer, true);
        }

        public bool IsInARoom()
        {
            return mIsInRoom;
        }

        /// <summary>
        /// Once in the room, this client's network player is instantiated; its Start makes it
        /// PunNetworkPlayer.Current and creates the local Player.
        /// </summary>
        private void OnJoinedRoom()
        {
            mIsInRoom = true;
            Raise(OnPunPlayerConnected, mLocalPlayer, true);
            mNetworkPlayer = PhotonNetwork.InstantiateSceneObject(m_NetworkPlayerPrefab, Vector3.zero, Quaternion.identity, 0, null);
        }

        /// <summary>
        /// Photon callback: another player joined the room.
        /// </summary>
        private void OnPhotonPlayerConnected(PhotonPlayer aPlayer)
        {
            Raise(OnPunPlayerConnected, aPlayer, false);
        }

        /// <summary>
        /// Photon callback: another player left the room.
        /// </summary>
        private void OnPhotonPlayerDisconnected(PhotonPlayer aPlayer)
        {
            Raise(OnPunPlayerDisconnected, aPlayer, false);
        }

        private static void Raise(PunPlayerEvent aEvent, PhotonPlayer aPlayer, bool aIsYou)
        {
            if (aEvent != null)
            {
                aEvent(aPlayer, aIsYou);
            }
        }
    }
}
