using UnityEngine;

using FrimaEngine;

using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using frima = allalor;

namespace toa
{
    /// <summary>
    /// A player's hero. It holds its post next to its base and strikes what comes in range; its
    /// brain starts only when the battle is playing. Once its player has no card left in hand or
    /// deck it makes a last stand and marches on the enemy. In PvP its setup comes from the
    /// Photon instantiation data [side, trainer template id, level, actor template id].
    /// </summary>
    public class Trainer : Actor
    {
        protected string mTrainerTemplateId;
        protected int mLevel = 1;

        private int mDiffCount = 0;

        /// <summary>
        /// Set by DoLastStand; the trainer strategies then leave the post.
        /// </summary>
        public bool IsInLastStand { get; private set; }

        public override void Dying()
        {
            this.UMCAnimation.Play("death");
            base.Dying();
        }

        public override int GetLevel()
        {
            return mLevel;
        }

        public override void SetLevel(int aLevel)
        {
            mLevel = aLevel;
        }

        public override void SetTemplateId(string aTemplateId)
        {
            mTrainerTemplateId = aTemplateId;
        }

        /// <summary>
        /// Runs once, on every peer (PunNetworkPlayer.RpcDoActivateLastStand) or locally. A trainer
        /// standing guard moves off at once; one busy fighting moves off when its fight ends,
        /// since its strategy's default state is now Wander.
        /// </summary>
        public void DoLastStand()
        {
            if (IsInLastStand || Health.IsDead)
            {
                return;
            }

            IsInLastStand = true;
            if (Brain != null && Brain.State == EBrainState.Lookout)
            {
                Brain.Resume();
            }
        }

        public new void OnDestroy()
        {
            if (EventManager.IsInstantiated)
            {
                EventManager.Instance.RemoveListener<EPlayer>(EGlobalEvent.OnLastStandEvent, OnLastStandEvent);
            }
            base.OnDestroy();
        }

        protected override void InternalCalculateHealthAndDamage()
        {
            float lHealth = 0;
            float lDamage = 0;
            // Same stats as the HUD's trainer health bar: no role multipliers.
            GetBasedStats(mLevel, Info, out lHealth, out lDamage);

            Health.Set(this, lHealth);
            Damage = new FloatModifier(lDamage);
            BaseInfluence = lDamage * Info.influenceMultiplier;
        }

        protected override void InternalInit()
        {
            if (GameController.IsPvp)
            {
                PhotonView lPhotonView = GetComponent<PhotonView>();
                if (lPhotonView != null)
                {
                    object[] lArgs = lPhotonView.instantiationData;
                    // Expects exactly [side, trainer template id, level, actor template id]; any
                    // other data leaves what the spawner set.
                    if (lArgs != null && lArgs.Length == 4)
                    {
                        SetPlayerSide((EPlayer)lArgs[0]);
                        SetTemplateId(lArgs[1] as string);
                        SetLevel((int)lArgs[2]);
                        SetActorTemplateId(lArgs[3] as string);
                    }
                }
            }

            TTrainer lTrainerTemplate = null;
            if (!string.IsNullOrEmpty(mTrainerTemplateId))
            {
                lTrainerTemplate = frima.common.patterns.Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(mTrainerTemplateId);
            }

            if (Info == null)
            {
                string lActorTemplateId = mActorTemplateId;
                if (string.IsNullOrEmpty(lActorTemplateId) && lTrainerTemplate != null)
                {
                    lActorTemplateId = lTrainerTemplate.actorTemplateId;
                }

                var lTemplate = DataManager.Instance.GetActorTemplate(lActorTemplateId);
                if (lTemplate != null)
                {
                    Info = lTemplate;
                }
            }

            if (lTrainerTemplate != null)
            {
                Faction = (EFaction)lTrainerTemplate.faction;
            }

            Tag.AddTag(Tags.Trainer);

            IsInLastStand = false;
            EventManager.Instance.AddListener<EPlayer>(EGlobalEvent.OnLastStandEvent, OnLastStandEvent);
        }

        /// <summary>
        /// The brain is started by GameController once the battle is playing.
        /// </summary>
        protected override void InternalPostInit()
        {
        }

        /// <summary>
        /// Player raises the event for its own side when its hand and deck are both empty. In an
        /// online match the command goes through the network so both peers run DoLastStand.
        /// </summary>
        private void OnLastStandEvent(EPlayer aPlayerSide)
        {
            if (aPlayerSide != PlayerSide)
            {
                return;
            }

            if (GameController.IsPvp && !GameController.IsPlayingVersusIA && PunNetworkPlayer.Current != null)
            {
                PunNetworkPlayer.Current.CmdActivateLastStand(UniqueID);
            }
            else
            {
                DoLastStand();
            }
        }

        private void OnPhotonSerializeView(PhotonStream aStream, PhotonMessageInfo aInfo)
        {
            // Same order as Minion: id, position, health, brain state.
            if (aStream.isReading)
            {
                mUniqueID = (int)aStream.ReceiveNext();

                Vector3 lPos = (Vector3)aStream.ReceiveNext();
                // Snaps only when off by 5 units or more, as Minion does.
                if (Vector3.Distance(gameObject.transform.position, lPos) >= 5)
                {
                    gameObject.transform.position = lPos;
                }

                float lHealth = (float)aStream.ReceiveNext();
                if (Health.Value != lHealth)
                {
                    Health.SetHealth(lHealth);
                }

                EBrainState lState = (EBrainState)(int)aStream.ReceiveNext();
                // A brain not yet started is left alone: GameController starts it when play
                // begins.
                if (Brain != null && Brain.IsStarted && Brain.State != lState)
                {
                    // Two reads in a row must disagree, and an attack in progress on both sides
                    // is not cut off.
                    mDiffCount++;
                    if (mDiffCount >= 2)
                    {
                        if (!(Brain.State == EBrainState.Attack || Brain.State == EBrainState.AttackAnim) ||
                            !(lState == EBrainState.Attack || lState == EBrainState.AttackAnim))
                        {
                            Brain.Override(lState);
                        }
                    }
                }
                else
                {
                    mDiffCount = 0;
                }
            }
            else
            {
                if (Health != null && Brain != null)
                {
                    aStream.SendNext(mUniqueID);
                    aStream.SendNext(gameObject.transform.position);
                    aStream.SendNext(Health.Value);
                    aStream.SendNext((int)Brain.State);
                }
            }
        }
    }
}
