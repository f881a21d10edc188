using UnityEngine;

namespace toa
{
    /// <summary>
    /// Joins the Photon room matchmaking gave, brings in this client's PunNetworkPlayer, and
    /// reports players joining or leaving through two static events (aIsYou tells this client from
    /// the opponent).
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
        /// Joins aRoomName; a client already in a room leaves it first. Photon calls OnJoinedRoom
        /// once in.
        /// </summary>
        public void Connect(string aRoomName)
        {
            if (mIsInRoom)
            {
                Disconnect();
            }

            PhotonNetwork.JoinOrCreateRoom(aRoomName);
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
            PhotonNetwork.LeaveRoom();

            Raise(OnPunPlayerDisconnected, mLocalPlayer, true);
        }

        public bool IsInARoom()
        {
            return mIsInRoom;
        }

        /// <summary>
        /// Photon callback: once in the room, this client's own network player is instantiated (the
        /// opponent's copy comes through Photon); its Start makes it PunNetworkPlayer.Current and
        /// creates the local Player.
        /// </summary>
        private void OnJoinedRoom()
        {
            mIsInRoom = true;
            Raise(OnPunPlayerConnected, mLocalPlayer, true);
            mNetworkPlayer = PhotonNetwork.Instantiate(m_NetworkPlayerPrefab, Vector3.zero, Quaternion.identity, 0, null);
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
