using FrimaEngine;
using UnityEngine;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.card.component.data;
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.toa.module.trainer.component.data;

namespace toa
{
    /// <summary>
    /// Single entry for the battle commands. Against a human opponent (online PvP, once the
    /// network player exists) each command goes through PunNetworkPlayer, whose RPC runs the local
    /// handler on the peers (health changes and spawns are decided by the master client); in
    /// every other game the local handler runs at once.
    /// </summary>
    public class CommandFacade : MonoSingleton<CommandFacade>
    {
        private static bool IsOnline
        {
            get { return GameController.IsPvp && !GameController.IsPlayingVersusIA && PunNetworkPlayer.Current != null; }
        }

        #region Health

        public void DamageCommand(Actor aTarget, float aAmount)
        {
            SendHealth(aTarget, EHealthPacket.Damage, aAmount);
        }

        public void HealCommand(Actor aTarget, float aAmount)
        {
            SendHealth(aTarget, EHealthPacket.Heal, aAmount);
        }

        /// <summary>
        /// Sets the target's health to aValue.
        /// </summary>
        public void ChangeHealth(Actor aTarget, float aValue)
        {
            SendHealth(aTarget, EHealthPacket.Change, aValue);
        }

        private void SendHealth(Actor aTarget, EHealthPacket aType, float aAmount)
        {
            if (aTarget == null)
            {
                return;
            }

            if (IsOnline)
            {
                // Only the master client's packet is sent; the other peer gets the change from it.
                PunNetworkPlayer.Current.CmdHealthPacket(new HealthPacket(aTarget.UniqueID, aType, aAmount).Serialize());
                return;
            }

            switch (aType)
            {
                case EHealthPacket.Change:
                    aTarget.Health.SetHealth(aAmount);
                    break;
                case EHealthPacket.Damage:
                    aTarget.Health.TakeDamage(aAmount);
                    break;
                case EHealthPacket.Heal:
                    aTarget.Health.Heal(aAmount);
                    break;
            }
        }

        #endregion

        #region Spawn

        /// <summary>
        /// Spawns a minion of aActorTemplate at aPosition; aCardTemplate is the card played, or
        /// null for a minion no card brought (skeletons, reinforcements).
        /// </summary>
        public void SpawnMinion(EPlayer aSide, Vector3 aPosition, TCard aCardTemplate, ActorTemplate aActorTemplate, int aLevel)
        {
            if (aActorTemplate == null)
            {
                Debug.LogError("CommandFacade.SpawnMinion: no actor template.");
                return;
            }

            string lCardTemplateId = aCardTemplate != null ? aCardTemplate.Id : null;
            if (IsOnline)
            {
                PunNetworkPlayer.Current.CmdSpawnMinion(aSide, aPosition, lCardTemplateId, aActorTemplate.Id, aLevel);
            }
            else
            {
                MonoSingleton<PoolManager>.Instance.SpawnMinion(aSide, aPosition, lCardTemplateId, aActorTemplate.Id, aLevel);
            }
        }

        /// <summary>
        /// Spawns the trainer of the player's deck (its trainer entity id).
        /// </summary>
        public void SpawnTrainer(EntityId aTrainerId, EPlayer aSide, int aLevel, int aReserved)
        {
            CTrainer lTrainer = MonoSingleton<DataManager>.Instance.GetTrainerByEntityId(aTrainerId);
            if (lTrainer == null)
            {
                Debug.LogError("CommandFacade.SpawnTrainer: no trainer with the id " + aTrainerId);
                return;
            }
            SpawnTrainer(lTrainer.TTrainer, aSide, aLevel, aReserved);
        }

        /// <summary>
        /// Spawns a trainer at its side's hero spawn position. aReserved (the callers pass 5) is
        /// carried neither by the network command nor by the spawn data, and is not used.
        /// </summary>
        public void SpawnTrainer(TTrainer aTrainer, EPlayer aSide, int aLevel, int aReserved)
        {
            if (aTrainer == null)
            {
                Debug.LogError("CommandFacade.SpawnTrainer: no trainer template.");
                return;
            }

            Vector3 lPosition = MonoSingleton<Battleground>.Instance.GetSpawnPosition(aSide);
            if (IsOnline)
            {
                PunNetworkPlayer.Current.CmdSpawnTrainer(aSide, lPosition, aTrainer.Id, aTrainer.actorTemplateId, aLevel);
            }
            else
            {
                MonoSingleton<PoolManager>.Instance.SpawnTrainer(aSide, lPosition, aTrainer, aLevel);
            }
        }

        #endregion

        #region Spell

        public void PlaySpellAtLocation(string aSpellTemplateId, Vector3 aLocation, int aCardLevel, int aPlayerSide)
        {
            if (IsOnline)
            {
                SpellAtPacket lPacket = new SpellAtPacket(aSpellTemplateId, aLocation.x, aLocation.y, aLocation.z, aCardLevel, aPlayerSide);
                PunNetworkPlayer.Current.CmdPlaySpellAt(lPacket.Serialize());
            }
            else
            {
                GameController.Spell.DoPlaySpellAt(aSpellTemplateId, aLocation, aCardLevel, aPlayerSide);
            }
        }

        #endregion

        #region Game flow

        /// <summary>
        /// Pauses this player's game (online, the opponent's game goes on).
        /// </summary>
        public void PauseGame()
        {
            if (IsOnline)
            {
                PunNetworkPlayer.Current.CmdPauseGame();
            }
            else
            {
                GameController.DoPauseGame();
            }
        }

        public void ResumeGame()
        {
            if (IsOnline)
            {
                PunNetworkPlayer.Current.CmdResumeGame();
            }
            else
            {
                GameController.DoResumeGame();
            }
        }

        /// <summary>
        /// The player of side aPlayerSide gives up: the game ends as a loss for that side, a win
        /// for the other.
        /// </summary>
        public void Concede(int aPlayerSide)
        {
            if (IsOnline)
            {
                PunNetworkPlayer.Current.CmdConcede(aPlayerSide);
                return;
            }

            EMatchResult lResult = EMatchResult.LOOSER;
            if (Player.CurrentPlayer != null && (EPlayer)aPlayerSide != Player.CurrentPlayer.PlayerSide)
            {
                lResult = EMatchResult.WINNER;
            }
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnGameOver, lResult == EMatchResult.WINNER);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnFinalDeathCompleted, lResult);
        }

        #endregion
    }
}
