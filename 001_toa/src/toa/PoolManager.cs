using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;
using com.garrarel.snowstorm.toa.module.trainer.component.data;

namespace toa
{
    /// <summary>
    /// The battle's object manager, instantiated from its prefab while a battle loads. It holds
    /// the named pool groups of the spell, effect and projectile managers, and spawns the minions
    /// and trainers of a local game. Actors are not pooled: an actor leaves the battleground only
    /// when its object is destroyed, so a dead minion is destroyed.
    /// </summary>
    public class PoolManager : MonoSingleton<PoolManager>
    {
        /// <summary>
        /// Prefabs of the actors spawned locally. By default the ones the network spawns (Photon
        /// instantiates them by these names from Resources), so one asset serves both.
        /// </summary>
        [SerializeField]
        private RData m_MinionPrefab = new RData("PunMinionPrefab");

        [SerializeField]
        private RData m_TrainerPrefab = new RData("PunTrainerPrefab");

        /// <summary>
        /// Prefab of the trainers that are hideouts (TTrainer.isAHideout), never spawned online;
        /// no code names it, so the default follows the battle prefabs' folder.
        /// </summary>
        [SerializeField]
        private RData m_HideoutPrefab = new RData("Prefabs/Game/Hideout");

        private readonly Dictionary<string, PoolGroup> mPoolGroups = new Dictionary<string, PoolGroup>();

        /// <summary>
        /// The pool group of that name, created (as a child object) on first request.
        /// </summary>
        public PoolGroup GetPoolGroup(string aName)
        {
            PoolGroup lGroup;
            if (mPoolGroups.TryGetValue(aName, out lGroup) && lGroup != null)
            {
                return lGroup;
            }

            GameObject lObject = new GameObject(aName);
            lObject.transform.SetParent(transform, false);
            lGroup = lObject.AddComponent<PoolGroup>();
            mPoolGroups[aName] = lGroup;
            return lGroup;
        }

        public void DestroyPoolGroup(PoolGroup aPoolGroup)
        {
            if (aPoolGroup == null)
            {
                return;
            }

            List<string> lNames = new List<string>();
            foreach (KeyValuePair<string, PoolGroup> lPair in mPoolGroups)
            {
                if (lPair.Value == aPoolGroup)
                {
                    lNames.Add(lPair.Key);
                }
            }
            for (int i = 0; i < lNames.Count; i++)
            {
                mPoolGroups.Remove(lNames[i]);
            }

            Destroy(aPoolGroup.gameObject);
        }

        /// <summary>
        /// Spawns a minion of a local game. Its data is set before its Start, where the actor
        /// initialises; the network spawn data is filled too, since a PvP game against the AI
        /// reads it from there.
        /// </summary>
        public Minion SpawnMinion(EPlayer aSide, Vector3 aPosition, string aCardTemplateId, string aActorTemplateId, int aLevel)
        {
            GameObject lObject = InstantiateActor(m_MinionPrefab, aPosition);
            if (lObject == null)
            {
                return null;
            }

            Minion lMinion = lObject.GetComponent<Minion>();
            if (lMinion == null)
            {
                Debug.LogError("PoolManager: the minion prefab " + m_MinionPrefab + " has no Minion.");
                Destroy(lObject);
                return null;
            }

            SetupActor(lMinion, aSide, aCardTemplateId, aLevel, aActorTemplateId);
            return lMinion;
        }

        /// <summary>
        /// Spawns a trainer (or a hideout) of a local game.
        /// </summary>
        public Actor SpawnTrainer(EPlayer aSide, Vector3 aPosition, TTrainer aTrainer, int aLevel)
        {
            RData lPrefab = aTrainer.isAHideout ? m_HideoutPrefab : m_TrainerPrefab;
            GameObject lObject = InstantiateActor(lPrefab, aPosition);
            if (lObject == null)
            {
                return null;
            }

            Actor lActor = lObject.GetComponent<Actor>();
            if (lActor == null)
            {
                Debug.LogError("PoolManager: the trainer prefab " + lPrefab + " has no Actor.");
                Destroy(lObject);
                return null;
            }

            SetupActor(lActor, aSide, aTrainer.Id, aLevel, aTrainer.actorTemplateId);
            return lActor;
        }

        /// <summary>
        /// Removes a dead minion. Online the master client destroys it for both peers (the
        /// command does nothing on the other one), whichever side it fought for.
        /// </summary>
        public void UnSpawnMinion(Minion aMinion, bool aIsMine)
        {
            if (aMinion == null)
            {
                return;
            }

            if (GameController.IsPvp && !GameController.IsPlayingVersusIA && PunNetworkPlayer.Current != null)
            {
                PunNetworkPlayer.Current.CmdUnSpawnMinion(aMinion.UniqueID);
            }
            else
            {
                Destroy(aMinion.gameObject);
            }
        }

        private GameObject InstantiateActor(RData aPrefab, Vector3 aPosition)
        {
            GameObject lPrefab = aPrefab != null ? aPrefab.Load<GameObject>() : null;
            if (lPrefab == null)
            {
                Debug.LogError("PoolManager: no actor prefab at " + aPrefab);
                return null;
            }
            return (GameObject)Instantiate(lPrefab, aPosition, Quaternion.identity);
        }

        private static void SetupActor(Actor aActor, EPlayer aSide, string aTemplateId, int aLevel, string aActorTemplateId)
        {
            aActor.SetPlayerSide(aSide);
            aActor.SetTemplateId(aTemplateId);
            aActor.SetLevel(aLevel);
            aActor.SetActorTemplateId(aActorTemplateId);

            PhotonView lView = aActor.GetComponent<PhotonView>();
            if (lView != null)
            {
                lView.instantiationData = new object[] { aSide, aTemplateId, aLevel, aActorTemplateId };
            }
        }
    }
}
