/*
 * Minion is a battlefield unit actor. It scales its base level stats by config factors chosen from
 * its base health or its role, and it plays a "death" clip when it dies. In PvP it reads its side,
 * card template, level and actor template from the network instantiation data. It resolves its
 * actor info, spawns faction FX outside fog and adds role tags. It also exchanges id, position,
 * health and brain state through the Photon stream, which uses the mLevel, mUniqueID and
 * mDiffCount state.
 */
using FrimaEngine;
using UnityEngine;

using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.card.component.data;

using toa;
using frima = allalor;

public class Minion : toa.Actor
{
    #region VIRTUAL_MEMBERS

    /// <summary>
    /// Starts the death clip on the actor's animation component, then runs the base class dying
    /// logic.
    /// </summary>
    public override void Dying()
    {
        this.UMCAnimation.Play("death");
        base.Dying();
    }

    #endregion

    private string mCardTemplateId;
    private int mLevel;

    /// <summary>
    /// Counts consecutive stream reads in which the received brain state differed from the local
    /// one; a matching read resets it to zero.
    /// </summary>
    private int mDiffCount = 0;

    /// <summary>
    /// Copies the current WalkSpeed value into the locomotion's maximum speed.
    /// </summary>
    public void EditorUpdateMaxSpeed()
    {
       Locomotion.SetMaxSpeed(WalkSpeed.GetValue());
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
        mCardTemplateId = aTemplateId;
    }

    protected override void InternalCalculateHealthAndDamage()
    {
        float lDamage = 0;
        float lHealth = 0;
        // Base stats for the stored level and the actor info, which are then scaled below before
        // being applied.
        GetBasedStats(mLevel, Info, out lDamage, out lHealth);

        // Base health above 1500 always selects the tank factors, whatever the role: a flying unit
        // with 1600 health uses testHealthReductionTank. A unit at exactly 1500 goes through the
        // role switch.
        if(lHealth > 1500)
        {
            lHealth *= MonoSingleton<ParameterManager>.Instance.GameConfig.testHealthReductionTank;
            lDamage *= MonoSingleton<ParameterManager>.Instance.GameConfig.testDamageReductionTank;
        }
        else
        {
            // Roles not listed here keep their unscaled base stats.
            switch (Info.role)
            {
                case (int)EActorRole.FLYING:
                    {
                        lHealth *= MonoSingleton<ParameterManager>.Instance.GameConfig.testHealthReductionFlying;
                        lDamage *= MonoSingleton<ParameterManager>.Instance.GameConfig.testDamageReductionFlying;
                        break;
                    }

                case (int)EActorRole.MELEE:
                    {
                        lHealth *= MonoSingleton<ParameterManager>.Instance.GameConfig.testHealthReductionInfantry;
                        lDamage *= MonoSingleton<ParameterManager>.Instance.GameConfig.testDamageReductionInfantry;
                        break;
                    }

                case (int)EActorRole.RANGED:
                    {
                        lHealth *= MonoSingleton<ParameterManager>.Instance.GameConfig.testHealthReductionRanged;
                        lDamage *= MonoSingleton<ParameterManager>.Instance.GameConfig.testDamageReductionRanged;
                        break;
                    }
            }
        }

        // Health, Damage and BaseInfluence all use the scaled values; for example, 100 scaled
        // damage with an influenceMultiplier of 1.5 gives a BaseInfluence of 150.
        Health.Set(this, lHealth);

        Damage = new FloatModifier(lDamage);
        BaseInfluence = lDamage * Info.influenceMultiplier;
    }

    protected override void InternalInit()
    {
        // The instantiation data is read as side, card template id, level, actor template id, in
        // that order, and is applied only when it has exactly four entries. A level that is not a
        // boxed int makes the cast throw.
        if (GameController.IsPvp)
        {
            PhotonView lPhotonView = GetComponent<PhotonView>();
            if (lPhotonView != null)
            {
                object[] lArgs = lPhotonView.instantiationData;
                if(lArgs.Length == 4)
                {
                    SetPlayerSide((EPlayer) lArgs[0]);
                    SetTemplateId(lArgs[1] as string);
                    SetLevel((int) lArgs[2]);
                    SetActorTemplateId(lArgs[3] as string);
                }                
            }
        }

        // Info is looked up from the actor template id only when it is not already set; a failed
        // lookup leaves it null.
        if(Info == null)
        {
            var lTemplate = DataManager.Instance.GetActorTemplate(mActorTemplateId);
            if (lTemplate != null)
                Info = lTemplate;
        }
       

        // Faction and the spawn FX are set only for a minion with a card template id whose
        // position is outside fog; otherwise Faction keeps its previous value.
        if(!string.IsNullOrEmpty(mCardTemplateId))
        {
            if (MonoSingleton<Battleground>.Instance.IsInsideFog(transform.position) == false)
            {
                var lCardTemplate = frima.common.patterns.Singleton<TemplateManager>.Instance.GetTemplate<TCard>(mCardTemplateId);
                Faction = (EFaction)lCardTemplate.faction;
                FxManager.SpawnFX(Faction, transform.position, SfxUtil.ConvertSfxName(Info.sfxSpawn));
            }
        }
        
		Tag.AddTag( Tags.Minion );

        // Flying units get only the Minion tag, since only ranged and melee add a role tag.
        if (Info.role == (int)EActorRole.RANGED)
            Tag.AddTag( Tags.Ranged );
        else if (Info.role == (int)EActorRole.MELEE)
            Tag.AddTag( Tags.Melee );

        // OnGameOver removes this listener itself, so it handles at most one game over.
        MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
    }

    protected override void InternalPostInit()
    {
        Brain.Start();
    }

    private void OnGameOver(bool aWin)
    {
        MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, OnGameOver);
        if(Locomotion != null)
        {
            Locomotion.Stop();
        }
    }

    /// <summary>
    /// The writer and the reader must use the same order: id, position, health, brain state. The
    /// writer sends nothing while Health or Brain is missing.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream aStream, PhotonMessageInfo aInfo)
    {
        if(aStream.isReading)
        {
            int lId = (int) aStream.ReceiveNext();
            mUniqueID = lId;

            Vector3 lPos = (Vector3) aStream.ReceiveNext();

            float lDistance = Vector3.Distance(gameObject.transform.position, lPos);
            // Position snaps to the received one only when it has drifted 5 units or more; smaller
            // differences are left alone.
            if (lDistance >= 5)
            {
                gameObject.transform.position = lPos;
            }

            float lHealth = (float) aStream.ReceiveNext();
            if(Health.Value != lHealth)
            {
                Health.SetHealth(lHealth);
            }
            
            EBrainState lState = (EBrainState) (int) aStream.ReceiveNext();
            // An override needs a mismatch on at least two consecutive reads: the first mismatch
            // sets the count to 1 with no override, and the second reaches 2 and can override. The
            // count is not reset after an override, so each later mismatched read may override
            // until a matching read, or a missing Brain, resets it.
            if(Brain != null && Brain.State != lState)
            {
                mDiffCount++;
                if(mDiffCount >= 2)
                {
                    // Skips the override only when both the local and the received states are
                    // attack states (Attack or AttackAnim).
                    if (!(Brain.State == EBrainState.Attack || Brain.State == EBrainState.AttackAnim) ||
                        (!(lState == EBrainState.Attack || lState == EBrainState.AttackAnim)))
                        Brain.Override(lState);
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
                // Brain.State is sent as the enum, and the reader unboxes it to int before
                // converting it back to EBrainState.
                aStream.SendNext(Brain.State);
            }
        }
    }
}
