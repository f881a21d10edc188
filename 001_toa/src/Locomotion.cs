/*
 * Moves the object's transform directly during each unpaused frame. It either heads for a
 * destination at full speed, landing exactly on it and setting PositionReached, or travels along a
 * direction with no end. While moving, it can also ease z toward a separation offset. Each step is
 * direction times speed times deltaTime, with deltaTime clamped to Time.maximumDeltaTime.
 */
using UnityEngine;

[RequireComponent (typeof(Rigidbody))]
public class Locomotion : FrimaEngine.UnityBehaviour
{
    /// <summary>
    /// Distance left to the MoveTo destination; only a positive value makes UpdateMoveTo move.
    /// </summary>
    private float mDistance = 0f;
    private bool mIsMoving = false;
    private float mMaxSpeed = 0f;
    /// <summary>
    /// Chooses between the endless direction mode and the destination mode in Update.
    /// </summary>
    private bool mMoveToward = false;
    private SpriteRenderer mRenderer = null;
    private float mSeparationOffsetZ = 0f;
    private float mSpeed = 0f;

    private Vector3 mDirection = Vector3.zero;
    /// <summary>
    /// Fraction of the z gap closed per second; at 60 frames per second each frame closes about
    /// 3.3% of the gap.
    /// </summary>
    private float mSeparationSpeed = 2f;
    private Vector3 mVelocity = Vector3.zero;
    private bool mIsCanSeparate = false;

    public bool IsMoving
    {
        get
        {
            return mIsMoving;
        }
    }

    public float MaxSpeed
    {
        get
        {
            return mMaxSpeed;
        }
    }

    /// <summary>
    /// Cleared by MoveTo and set on arrival; Stop leaves it as it is.
    /// </summary>
    public bool PositionReached { get; private set; }

    public float Speed

    {
        get
        {
            return mSpeed;
        }
    }

    public void Awake()
    {
        // Flip and IsFlipped need a SpriteRenderer on this object.
        mRenderer = GetComponent<SpriteRenderer>();
    }

    public void ChangeZOffset(float aPosZ, bool aIsCanSeparate)
    {
        mIsCanSeparate = aIsCanSeparate;
        mSeparationOffsetZ = aPosZ;
    }

    public void Update()
    {
        // While the game is paused, neither movement nor separation advances.
        if (!toa.GameController.mGamePaused)
        {
            if (mMoveToward)
            {
                UpdateMoveToward();
            }
            else
            {
                UpdateMoveTo();
            }

            UpdateSeparation();
        }
    }

    public void Flip(bool aIsFlip)
    {
        mRenderer.flipX = aIsFlip;
    }

    public bool IsFlipped()
    {
        return mRenderer.flipX;
    }

    /// <summary>
    /// Stores the remaining distance and unit direction from the current position. A destination
    /// equal to the current position gives a distance of 0, so nothing moves and PositionReached
    /// stays false.
    /// </summary>
    public void MoveTo(Vector3 aDestination)
    {
        Vector3 direction = aDestination - transform.position;
        mDistance = direction.magnitude;
        mDirection = Vector3.Normalize(direction);
        mMoveToward = false;
        PositionReached = false;
    }

    public void MoveToward(Vector3 aDirection)
    {
        mDirection = Vector3.Normalize(aDirection);
        mMoveToward = true;
    }

    public void SetMaxSpeed(float aMaxSpeed)
    {
        mMaxSpeed = aMaxSpeed;
    }

    public void Stop()
    {
        mDistance = 0f;
        mSpeed = 0f;
        mVelocity = Vector3.zero;
        mIsMoving = false;
        mMoveToward = false;
    }

    /// <summary>
    /// Keeps speed between 0 and mMaxSpeed.
    /// </summary>
    private void ClipSpeed()
    {
        if (mSpeed > mMaxSpeed)
        {
            mSpeed = mMaxSpeed;
        }
        else if (mSpeed < 0f)
        {
            mSpeed = 0f;
        }
    }

    private void UpdateMoveTo()
    {
        if (mDistance > 0f)
        {
            mIsMoving = true;

            // Keep the current speed when close to the destination.
            if (!(mDistance < 0.2f && (mSpeed > 0f)))
            {
                mSpeed = mMaxSpeed;                 // Constant velocity
            }
            ClipSpeed();

            // Move to.
            mVelocity = mDirection * mSpeed * Mathf.Clamp(Time.deltaTime, 0f, Time.maximumDeltaTime);
            float moveDistance = mVelocity.magnitude;
            Vector3 newPosition = transform.position;

            // Overshoot.
            if (moveDistance > mDistance)
            {
                Vector3 directionalRemainder = mDirection * mDistance;
                newPosition += directionalRemainder;
                transform.position = newPosition;

                // Stop runs before PositionReached is set, so an arrived object reports not moving
                // and position reached.
                Stop();
                PositionReached = true;
            }
            // No overshoot.
            else
            {
                mDistance -= moveDistance;
                transform.position = newPosition + mVelocity;
            }
        }
    }

    /// <summary>
    /// Has no end point and keeps moving at mMaxSpeed until Stop or MoveTo is called.
    /// </summary>
    private void UpdateMoveToward()
    {
        mIsMoving = true;

        mSpeed = mMaxSpeed;
        ClipSpeed();

        mVelocity = mDirection * mSpeed * Mathf.Clamp(Time.deltaTime, 0f, Time.maximumDeltaTime);

        Vector3 newPosition = transform.position;
        newPosition += mVelocity;
        transform.position = newPosition;
    }

    private void UpdateSeparation()
    {
        // Separation runs only when ChangeZOffset allowed it and a move is in progress.
        if (mIsCanSeparate && mIsMoving)
        {
            Vector3 currentPosition = transform.position;

            if (!Mathf.Approximately(currentPosition.z, mSeparationOffsetZ))
            {
                float difference = mSeparationOffsetZ - currentPosition.z;
                currentPosition.z += difference * mSeparationSpeed * Mathf.Clamp(Time.deltaTime, 0f, Time.maximumDeltaTime);
                transform.position = currentPosition;
            }
        }
    }
}
