/*
 * A pooled projectile flies from a launch point to a target actor's contact point and re-reads
 * that point every frame, so it follows a moving target. Spawn stores damage, area radius, speed
 * and owner and starts the flight. Update steers with a ballistic velocity recomputed from the
 * remaining time, turns the sprite along its motion, and calls Kill when time runs out or after it
 * leaves the 0.5-unit area around the contact point. Kill damages the target and nearby enemies,
 * spawns impact effects and sound, and returns the object to the projectile pool, where
 * OnEnterPool clears its state.
 */
using UnityEngine;
using FrimaEngine;
using System.Collections.Generic;
using toa;

public class Projectile : UnityBehaviour, IPoolableObject
{
    #region Fields

    /// <summary>
    /// Total clamped time since Spawn, compared each frame against RecalculateDuration.
    /// </summary>
    private float mAccumulatorTime;
    private float mAreaRange;

    private Vector3 mControlPoint;
    /// <summary>
    /// Remaining flight time, counting down. It starts as distance divided by mDuration, so
    /// mDuration acts as a speed: a distance of 10 with mDuration 5 gives 2 s.
    /// </summary>
    private float mCurrentDuration;

    private Vector3 mCurvePointOrigin;
    private Vector3 mCurvePointTarget;
    private float mDamage;
    private float mDuration;

    private Vector3 mGravity = new Vector3(0f, -10f, 0f);
    private bool mIsFly;
    /// <summary>
    /// Set once the projectile comes within 0.5 of the contact point. Moving back out after that
    /// triggers Kill.
    /// </summary>
    private bool mIsInsideContactPointArea;

    private toa.Actor mOwner;
    private toa.Actor mTarget;
    private FxParticle mTrail;
    private GameObject mTrailRenderer;
    private Vector3 mCurContactPoint = Vector3.zero;
    private Vector3 mOrigin = Vector3.zero;
    /// <summary>
    /// Chosen once in Spawn from m_Type. It decides whether GetContactPoint reads an animation
    /// anchor or the actor position.
    /// </summary>
    private bool mIsAnchorExist;
    private SpriteRenderer mRenderer;
    #endregion

    [SerializeField]
    private bool m_UseTrail = false;
    [SerializeField]
    private ETrailType m_TrailType = ETrailType.TrailRenderer;
    [SerializeField]
    private EFxParticle m_FxTrail = EFxParticle.Trail_Basic;
    [SerializeField]
    private EFxParticle m_FxParticleImpact = EFxParticle.None;
    [SerializeField]
    private EFxAnim m_FxAnimImpact = EFxAnim.None;
    [SerializeField]
    private EProjectileType m_Type;

    // use this for initialization
    public void Awake()
    {
        mRenderer = GetComponent<SpriteRenderer>();

        // The renderer trail is instantiated once per projectile and kept as a child, then
        // switched on and off for each flight. It is offset by the sprite's half-width along local
        // x and copies the sprite's sorting layer and order.
        if (m_UseTrail &&
            m_TrailType == ETrailType.TrailRenderer)
        {
            GameObject lResource = Resources.Load<GameObject>(FxParticleMap.GetValue(m_FxTrail).m_RData.ResourcesName);
            if (lResource)
            {
                mTrailRenderer = Instantiate(lResource);
                mTrailRenderer.transform.SetParent(transform);
                mTrailRenderer.transform.localPosition = new Vector3(-mRenderer.bounds.extents.x, 0f, 0f);

                Renderer lRenderer = mTrailRenderer.GetComponent<Renderer>();
                lRenderer.sortingLayerName = mRenderer.sortingLayerName;
                lRenderer.sortingOrder = mRenderer.sortingOrder;

                mTrailRenderer.SetActive(false);
            }
        }
    }

    // call when the item returned to pool
    public void OnEnterPool()
    {
        mIsFly = false;
        // Resets the Y flip that Spawn may apply and the Z angle that Rotate sets.
        transform.rotation = Quaternion.Euler(0f, 0f, 0f);

        mTarget = null;
        mOwner = null;
        mTrail = null;
        mCurrentDuration = 0f;
        mDuration = 0f;
        mDamage = 0f;
        mAreaRange = 0f;
        mCurContactPoint = Vector3.zero;
    }

    // call when the item released from pool
    public void OnExitPool() { }

    public void Spawn(string aResourceName,
        Vector3 aOrigin,
        toa.Actor aTarget,
        float aDamage,
        float aRange,
        float aDuration,
        float aHeight,
        EPlayer aSide,
        toa.Actor aOwner)
    {
        mTarget = aTarget;
        mDuration = aDuration;
        mDamage = aDamage;
        mAreaRange = aRange;
        mOwner = aOwner;

        // Player_02 projectiles are turned 180 degrees about Y.
        if (aSide == EPlayer.Player_02)
            transform.rotation = Quaternion.Euler(0f, 180f, 0f);

        switch(m_Type)
        {
            // Spawn needs a target, because both this switch and GetContactPoint read mTarget.
            case EProjectileType.Normal: mIsAnchorExist = mTarget.UMCAnimation.IsAnchorExist("contact"); break;
            case EProjectileType.Bomb: mIsAnchorExist = mTarget.UMCAnimation.IsAnchorExist("contact_bomb"); break;
            default: mIsAnchorExist = false; break;
        }

        mCurContactPoint = GetContactPoint();
        float lDistance = Vector3.Distance(aOrigin, mCurContactPoint);
        // A non-positive mDuration leaves zero flight time, and Update then kills the projectile
        // on its first frame.
        if (mDuration > 0)
            mCurrentDuration = lDistance / mDuration;
        else
            mCurrentDuration = 0;
            
        gameObject.transform.position = aOrigin;
        mOrigin = aOrigin;
        mAccumulatorTime = 0f;
        mIsFly = true;
        mIsInsideContactPointArea = false;

        if(m_UseTrail)
            SpawnTrail();
    }

    public Vector3 CalculateLaunchVelocity(Vector3 aOrigin, Vector3 aTarget, float aTimeToTarget)
    {
        // The ground part is built from the full offset, y included, before y is replaced. For an
        // offset of (4, 2, 0) and t = 1, the result is (4, 2, 0), then y = 2 + 0.5·10·1 = 7,
        // giving (4, 7, 0). Update recomputes this every frame instead of integrating gravity, and
        // only calls it with time above zero.
        Vector3 lTargetDir = aTarget - aOrigin;

        Vector3 lTargetDirXZ = lTargetDir;
        float lTargetDirY = lTargetDir.y;
        float lAmount = lTargetDirXZ.magnitude;
            
        float lInitialVel1 = ((lTargetDirY / aTimeToTarget) + (0.5f * mGravity.magnitude * aTimeToTarget));
        float lInitialVel2 = (lAmount / aTimeToTarget);
        Vector3 lResultDir = lTargetDirXZ.normalized;
        lResultDir *= lInitialVel2;
        lResultDir.y = lInitialVel1;

        return lResultDir;
    }
    private void SpawnTrail()
    {
        switch(m_TrailType)
        {
            case ETrailType.ParticleSystem:
                if (m_FxTrail != EFxParticle.None)
                {
                    // The particle trail comes from the FX pool and is parented at the sprite's
                    // positive x extent.
                    mTrail = GameController.MGRFx.GetFromFxParticlePool(m_FxTrail);
                    mTrail.transform.SetParent(transform);
                    mTrail.transform.localPosition = new Vector3(mRenderer.bounds.extents.x, 0f, 0f);
                }
                break;
            case ETrailType.TrailRenderer:
                mTrailRenderer.SetActive(true);
                break;
        }
    }

    private void UnSpawnTrail()
    {
        switch (m_TrailType)
        {
            case ETrailType.ParticleSystem:
                // ForceDestroy returns the particle trail to its pool.
                if (mTrail) mTrail.ForceDestroy();
                break;
            case ETrailType.TrailRenderer:
                mTrailRenderer.SetActive(false);
                break;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (GameController.mGamePaused || !mIsFly) return;


        if(mTarget != null)
        {
            // Refreshed every frame so the projectile follows a moving target.
            mCurContactPoint = GetContactPoint();
        }

        // Total allowed flight time for the current contact point, measured from the launch
        // origin.
        float lDuration = RecalculateDuration();

        float lDt = Mathf.Clamp(Time.deltaTime, 0f, Time.maximumDeltaTime);
        mAccumulatorTime += lDt;

        mCurrentDuration -= lDt;

        // The flight ends when the countdown is spent, or when the total elapsed time exceeds the
        // recomputed total, for example after the target moves closer.
        if (mCurrentDuration <= 0 || mAccumulatorTime >= lDuration)
        {
            mCurrentDuration = 0f;
            Kill();
        }
        else
        {
            Vector3 lForce = CalculateLaunchVelocity(transform.position, mCurContactPoint, mCurrentDuration);
            Vector3 lLastPos = transform.position;
            transform.position += lForce * lDt;

            Rotate(lLastPos);

            // check distance
            float lDist = Vector3.Distance(transform.position, mCurContactPoint);
            // Once inside the 0.5 radius, the first frame back outside it ends the flight, so an
            // overshoot still hits.
            if(lDist <= 0.5f)
            {
                mIsInsideContactPointArea = true;
            }
            else if(mIsInsideContactPointArea)
            {
                mCurrentDuration = 0f;
                Kill();
            }
        }
    }

    private float RecalculateDuration()
    {
        float lDistance = Vector3.Distance(mOrigin, mCurContactPoint);
        float lDuration = 0f;
        if (mDuration > 0)
            lDuration = lDistance / mDuration;

        return lDuration;
    }

    private void Rotate(Vector3 aLastPos)
    {
        // update the rotation
        Vector3 lDirection = transform.position - aLastPos;
        // Setting the whole local rotation also replaces the Y flip from Spawn, so the facing then
        // follows the travel angle in the XY plane.
        lDirection.Normalize();
        float lAngle = Mathf.Atan2(lDirection.y, lDirection.x) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler (0f, 0f, lAngle);
    }

    public void Kill()
    {
        mIsFly = false;

        // With no target, area damage is filtered to Ground. Otherwise the target's own Ground or
        // Sky tag picks the layer.
        string lHitTarget = Tags.Ground;
        bool lIsGround = true;
        if(mTarget != null)
        {
            ApplyDamage(mTarget, "Ranged");
            lIsGround = mTarget.Tag.HasTag(Tags.Ground);
            lHitTarget = lIsGround ? Tags.Ground : Tags.Sky;
        }

        if(mAreaRange > 0f)
        {
            // Enemies of the owner's side within mAreaRange of the contact point take area damage,
            // skipping the main target, which was already hit. This needs a non-null mOwner.
            List<toa.Actor> lTargetsInRange = Battleground.Instance.GetActorsEnemyInRange(mOwner.PlayerSide, mCurContactPoint, mAreaRange, ETagFilter.ALL, new string[] { lHitTarget });
            for (int lI = 0; lI < lTargetsInRange.Count; lI++)
            {
                if(lTargetsInRange[lI] != mTarget)
                    ApplyDamage(lTargetsInRange[lI], "Ranged AoE");
            }
        }

        // IMPACT PARTICLE
        if (m_FxParticleImpact != EFxParticle.None)
        {
            FxParticle lImpact = GameController.MGRFx.GetFromFxParticlePool(m_FxParticleImpact);
            lImpact.transform.position = transform.position;

            // FIX BUG - HIDE EXPLOSION WHEN ATTACK MISSED
            if(mAreaRange > 0f && mTarget != null && !mTarget.Tag.HasTag(Tags.Ground))
            {
                // The impact prefab must contain this child path for Find to return it.
                Transform lGroundFx = lImpact.transform.Find("fx_flare/ground");
                lGroundFx.gameObject.SetActive(false);
            }
        }

        if (m_FxAnimImpact != EFxAnim.None)
        {
            FxAnim lImpact = GameController.MGRFx.GetFromFxAnimPool(m_FxAnimImpact);
            lImpact.transform.position = transform.position;

            lImpact.PlayStartAnim();
        }
        AudioManager.Instance.PlaySound(SfxUtil.ValidateSfxName(mOwner.Info.sfxProjectileHit));
        if (m_UseTrail)
            UnSpawnTrail();
        // The projectile is pooled last, after the effects have been placed at its position.
        GameController.MGRProjectile.SetInPool(gameObject);
    }

   	private void ApplyDamage(toa.Actor aActor, string aSource)
	{
        // Stun and slow effects fire only on a live actor, while the damage command is issued
        // outside that check.
        if (aActor != null && !aActor.Health.IsDead)
        {
            toa.EffectTrigger.Trigger(Tags.InflictStun, mOwner, aActor);
            toa.EffectTrigger.Trigger(Tags.InflictSlow, mOwner, aActor);
        }
        CommandFacade.Instance.DamageCommand(aActor, mDamage);
	}
    private Vector3 GetContactPoint()
    {
        // Falls back to the actor's global position when no anchor exists or the type is neither
        // Normal nor Bomb.
        if (mIsAnchorExist)
        {
            switch (m_Type)
            {
                case EProjectileType.Normal: return mTarget.UMCAnimation.GetAnchorPosition("contact");
                case EProjectileType.Bomb: return mTarget.UMCAnimation.GetAnchorPosition("contact_bomb");
            }
        }

        return mTarget.GetPosition(ECoordSpace.Global);
    }
}
