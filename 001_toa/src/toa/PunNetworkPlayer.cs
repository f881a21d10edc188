/*
 * One instance per player in a Photon match, with statics for the local instance, the remote one
 * and every started one. Cmd methods send RPCs through this object's PhotonView, most buffered to
 * all clients so later joiners replay them. Spawn requests go only to the master client, which
 * creates room-owned scene objects. Rpc methods apply effects locally: health packets, spells,
 * last stand, concede, pause and ready state. LocalPlayerReady subscribers receive the local
 * Player once this object starts. Close resets the statics between matches.
 */
using UnityEngine;
using System.Collections.Generic;

namespace toa
{
    public class PunNetworkPlayer : Photon.MonoBehaviour
    {
        /// <summary>
        /// The instance whose PhotonView is owned by this client, set in Start.
        /// </summary>
        public static PunNetworkPlayer Current = null;
        /// <summary>
        /// Every started instance, local and remote, in Start order.
        /// </summary>
        public static List<PunNetworkPlayer> mPlayers = new List<PunNetworkPlayer>();
        /// <summary>
        /// The most recently started instance that this client does not own.
        /// </summary>
        public static PunNetworkPlayer Opponent = null;

        public delegate void LocalPlayerEvent(Player aPlayer, PunNetworkPlayer aNetPlayer);

        /// <summary>
        /// Backing delegate for LocalPlayerReady. The add and remove accessors only forward to it.
        /// </summary>
        private static LocalPlayerEvent mLocalPlayerReady;

        public static event LocalPlayerEvent LocalPlayerReady
        {
            add
            {
                mLocalPlayerReady += value;
            }
            remove
            {
                mLocalPlayerReady -= value;
            }
        }

        private bool mConfirmHand = false;
        private string mDeckDataId = null;
        private bool mReadyToPlay = false;
        private bool mReadyToBegin = false;
        private string mUserName = null;

        public string DeckDataID
        {
            get
            {
                return mDeckDataId;
            }
        }

        public bool IsReadyToPlay
        {
            get
            {
                return mReadyToPlay;
            }
        }

        public bool IsReadyToBegin
        {
            get
            {
                return mReadyToBegin;
            }
        }

        public void ReadyToPlay(string aDeckID)
        {
            // AllBuffered includes the sender, so every client's copy of this object records the
            // deck, including the sender's own.
            PhotonNetwork.RPC(this.photonView, "RpcSetReadyToPlay", PhotonTargets.AllBuffered, false, aDeckID);
        }

        public void ReadyToBeginMatch()
        {
            PhotonNetwork.RPC(this.photonView, "RpcReadyToBeginMatch", PhotonTargets.AllBuffered, false);
        }

        // Use this for initialization
        public void Start()
        {
            if (this.photonView.isMine)
            {
                Current = this;

                if (Player.CurrentPlayer != null)
                {
                    // The delegate is copied to a local before the null check and the call.
                    LocalPlayerEvent call = mLocalPlayerReady;
                    if (call != null)
                    {
                        call(Player.CurrentPlayer, this);
                    }
                }
                else
                {
                    // No Player exists yet, so one is created from the mapped prefab.
                    // CurrentPlayer is assigned even when the component is missing, but the event
                    // fires only if the component is present.
                    GameObject prefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.Player));
                    GameObject playerObject = GameObject.Instantiate(prefab);

                    Player player = playerObject.GetComponent<Player>();
                    Player.CurrentPlayer = player;

                    if (player != null)
                    {
                        LocalPlayerEvent call = mLocalPlayerReady;
                        if (call != null)
                        {
                            call(player, this);
                        }
                    }
                }

            }
            else
            {
                Opponent = this;
            }

            mPlayers.Add(this);
        }

        public void CmdActivateLastStand(int aUniqueID)
        {
            PhotonNetwork.RPC(this.photonView, "RpcDoActivateLastStand", PhotonTargets.AllBuffered, false, aUniqueID);
        }

        [PunRPC]
        void RpcDoActivateLastStand(int aId)
        {
            Actor owner = FrimaEngine.MonoSingleton<Battleground>.Instance.GetActorByID(aId);

            if (owner != null && owner is Trainer)
            {
                (owner as Trainer).DoLastStand();
            }
        }

        public void CmdConcede(int aPlayerSide)
        {
            if (this.photonView.isMine)
            {
                PhotonNetwork.RPC(this.photonView, "RpcConcede", PhotonTargets.AllBuffered, false, aPlayerSide);
            }
        }

        [PunRPC]
        void RpcConcede(int aSide)
        {
            EPlayer pseudoWinner = (EPlayer)aSide;
            EMatchResult winner = EMatchResult.LOOSER;
            if (pseudoWinner != Player.CurrentPlayer.PlayerSide)
            {
                winner = EMatchResult.WINNER;
            }

            FrimaEngine.MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGameOver, new object[] { winner == EMatchResult.WINNER });
            FrimaEngine.MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnFinalDeathCompleted, new object[] { winner });
        }

        public void CmdHealthPacket(string aPacket)
        {
            // Only the master client broadcasts health changes.
            if (PhotonNetwork.isMasterClient)
            {
                PhotonNetwork.RPC(this.photonView, "RpcHealthPacket", PhotonTargets.AllBuffered, false, aPacket);
            }
        }

        [PunRPC]
        void RpcHealthPacket(string aPacket)
        {
            PunNetworkPlayer.HandleHealthPacket(aPacket);
        }

        /// <summary>
        /// Applies one serialized health packet to its target. An unknown target id, or a packet
        /// type outside the three handled cases, changes nothing.
        /// </summary>
        static private void HandleHealthPacket(string aPacket)
        {
            HealthPacket packet = Packet.Deserialize<HealthPacket>(aPacket);

            Actor actor = FrimaEngine.MonoSingleton<Battleground>.Instance.GetActorByID(packet.TargetId);
            if (actor != null)
            {
                switch (packet.PacketType)
                {
                    case EHealthPacket.Change:
                        actor.Health.SetHealth(packet.Amount);
                        break;
                    case EHealthPacket.Damage:
                        actor.Health.TakeDamage(packet.Amount);
                        break;
                    case EHealthPacket.Heal:
                        actor.Health.Heal(packet.Amount);
                        break;
                }
            }
        }

        public void CmdHealthPackets(string[] aPacketArray)
        {
            if (this.photonView.isMine)
            {
                PhotonNetwork.RPC(this.photonView, "RpcHealthPackets", PhotonTargets.AllBuffered, false, (object[])aPacketArray);
            }
        }

        [PunRPC]
        void RpcHealthPackets(string[] aPacketArray)
        {
            // Packets are applied in array order.
            for (int i = 0; i < aPacketArray.Length; ++i)
            {
                PunNetworkPlayer.HandleHealthPacket(aPacketArray[i]);
            }
        }

        public void CmdPauseGame()
        {
            if (this.photonView.isMine)
            {
                PhotonNetwork.RPC(this.photonView, "RpcPauseGame", PhotonTargets.AllBuffered, false);
            }
        }

        [PunRPC]
        void RpcPauseGame()
        {
            // Every client runs this RPC, but only the client owning this object pauses. The same
            // holds for resume.
            if (this.photonView.isMine)
            {
                GameController.DoPauseGame();
            }
        }

        public void CmdPlaySpellAt(string aPacket)
        {
            if (this.photonView.isMine)
            {
                PhotonNetwork.RPC(this.photonView, "RpcPlaySpellAt", PhotonTargets.AllBuffered, false, aPacket);
            }
        }

        public void CmdPlaySpellOn(string aPacket)
        {
            if (this.photonView.isMine)
            {
                PhotonNetwork.RPC(this.photonView, "RpcPlaySpellOn", PhotonTargets.AllBuffered, false, aPacket);
            }
        }

        [PunRPC]
        void RpcPlaySpellAt(string aPacket)
        {
            SpellAtPacket packet = Packet.Deserialize<SpellAtPacket>(aPacket);
            // The position is rebuilt from the packet's separate coordinates.
            Vector3 position = new Vector3(packet.X, packet.Y, packet.Z);

            GameController.Spell.DoPlaySpellAt(packet.Id, position, packet.CardLevel, packet.PlayerSide);
        }

        [PunRPC]
        void RpcPlaySpellOn(string aPacket)
        {
            SpellOnPacket packet = Packet.Deserialize<SpellOnPacket>(aPacket);

            GameController.Spell.DoPlaySpellOn(packet.Id, packet.ActorId, packet.CardLevel, packet.PlayerSide);
        }

        public void CmdResumeGame()
        {
            if (this.photonView.isMine)
            {
                PhotonNetwork.RPC(this.photonView, "RpcResumeGame", PhotonTargets.AllBuffered, false);
            }
        }

        [PunRPC]
        void RpcResumeGame()
        {
            if (this.photonView.isMine)
            {
                GameController.DoResumeGame();
            }
        }

        public void CmdSpawnMinion(EPlayer aSide, Vector3 aStartPos, string tCardTemplateId, string aActorTemplateId, int aLevel)
        {
            // Sent only to the master client, without buffering, because the master alone
            // instantiates.
            PhotonNetwork.RPC(this.photonView, "RpcSpawnMinion", PhotonTargets.MasterClient, false, aSide, aStartPos, tCardTemplateId, aActorTemplateId, aLevel);
        }

        public void CmdSpawnTrainer(EPlayer aSide, Vector3 aStartPos, string aTrainerTemplateId, string aActorTemplateId, int aLevel)
        {
            PhotonNetwork.RPC(this.photonView, "RpcSpawnTrainer", PhotonTargets.MasterClient, false, aSide, aStartPos, aTrainerTemplateId, aActorTemplateId, aLevel);
        }

        [PunRPC]
        public void RpcSpawnTrainer(EPlayer aSide, Vector3 aStartPos, string aTrainerTemplateId, string aActorTemplateId, int aLevel)
        {
            if (PhotonNetwork.isMasterClient)
            {
                List<Actor> lTrainers = FrimaEngine.MonoSingleton<Battleground>.Instance.GetActors(ETagFilter.ANY, Tags.Trainer);
                // The master allows at most two Trainers. A third request, with two already on the
                // battleground, creates nothing.
                if (lTrainers.Count < 2)
                {
                    // The order is side, template id, level, actor template id, so level comes
                    // before the actor template id, unlike in the parameter list.
                    object[] instantiationData =
                    {
                        aSide,
                        aTrainerTemplateId,
                        aLevel,
                        aActorTemplateId
                    };
                    // Scene objects belong to the room rather than to a player.
                    PhotonNetwork.InstantiateSceneObject("PunTrainerPrefab", aStartPos, Quaternion.identity, 0, instantiationData);
                }
            }
        }

        [PunRPC]
        public void RpcSpawnMinion(EPlayer aSide, Vector3 aStartPos, string aMinionTemplateId, string aActorTemplateId, int aLevel)
        {
            if (PhotonNetwork.isMasterClient)
            {
                object[] instantiationData =
                {
                    aSide,
                    aMinionTemplateId,
                    aLevel,
                    aActorTemplateId
                };
                // Minions have no count limit, unlike Trainers.
                PhotonNetwork.InstantiateSceneObject("PunMinionPrefab", aStartPos, Quaternion.identity, 0, instantiationData);
            }
        }

        /// <summary>
        /// Runs on every client's copy, so IsReadyToPlay and DeckDataID agree everywhere.
        /// </summary>
        [PunRPC]
        void RpcSetReadyToPlay(string aDeckID)
        {
            // ready to play
            mReadyToPlay = true;
            mDeckDataId = aDeckID;
        }

        [PunRPC]
        void RpcReadyToBeginMatch()
        {
            // Set on every client's copy once ReadyToBeginMatch is sent.
            mReadyToBegin = true;
        }

        /// <summary>
        /// This is a direct call rather than an RPC, and it acts only on the master.
        /// PhotonNetwork.Destroy removes the object for the other clients too.
        /// </summary>
        public void CmdUnSpawnMinion(int aMinionID)
        {
            if (PhotonNetwork.isMasterClient)
            {
                Actor owner = FrimaEngine.MonoSingleton<Battleground>.Instance.GetActorByID(aMinionID);
                   PhotonNetwork.Destroy(owner.gameObject);
            }
        }

        /// <summary>
        /// Clears the local, opponent and player-list statics so the next match starts empty.
        /// </summary>
        public static void Close()
        {
            Current = null;
            Opponent = null;
            mPlayers.Clear();
        }
    }
}
