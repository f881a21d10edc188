using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// Moves the battle camera along the lane (world x), inside the limits given to Init. Three
    /// ways: the player drags the view; the view scrolls while a held pointer sits near a screen
    /// edge (aiming a spell); and the auto camera follows the local side's front-most unit. A drag
    /// turns the auto camera off and asks the HUD to show its button (OnShowAutoCamera);
    /// OnEnableAutoCameraMode turns it back on or off. Disabling the component (Battleground
    /// ActivateTouch) stops all of it.
    /// Units, from the game configuration: threshold and edge offset in pixels, manual speed in
    /// world units per screen width dragged, auto and edge speeds in world units per second, auto
    /// delay in seconds, actor offset in world units ahead of the followed unit.
    /// </summary>
    public class CameraMovement : UnityBehaviour
    {
        private Vector2 mLimit;
        private bool mIsInitialized = false;

        private bool mAutoEnabled;
        private float mAutoResumeTime;
        private bool mDraggingEnabled = true;

        private bool mIsPressed;
        private bool mIsPanning;
        private bool mCanPanThisPress;
        private float mPressX;
        private float mLastX;

        private float mActorOffset;
        private float mAutoSpeed;
        private float mAutoDelay;
        private float mManualSpeed;
        private float mThreshold;
        private float mEdgeSpeed;
        private float mEdgeOffset;

        /// <summary>
        /// aLimit holds the lowest and highest world x the camera may reach; it starts at aStartX
        /// (the local hero's side). The auto camera starts as the player saved it.
        /// </summary>
        public void Init(Vector2 aLimit, float aStartX)
        {
            mLimit = aLimit;

            ParameterManager tParameters = MonoSingleton<ParameterManager>.Instance;
            mActorOffset = tParameters.GetCameraActorOffset();
            mAutoSpeed = tParameters.GetCameraAutoSpeed();
            mAutoDelay = tParameters.GetCameraAutoDelay();
            mManualSpeed = tParameters.GetCameraManualSpeed();
            mThreshold = tParameters.GetCameraThreshold();
            mEdgeSpeed = tParameters.GetCameraEdgeSpeed();
            mEdgeOffset = tParameters.GetCameraEdgeOffset();

            mAutoEnabled = UserSavedInfo.mCurrent == null || UserSavedInfo.mCurrent.AutoCamEnabled;
            mAutoResumeTime = Time.time + mAutoDelay;
            mIsPressed = false;
            mIsPanning = false;

            SetX(aStartX);

            if (!mIsInitialized)
            {
                mIsInitialized = true;
                MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnEnableAutoCameraMode, OnEnableAutoCameraMode);
                MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnEnableCameraDragging, OnEnableCameraDragging);
            }
        }

        public void Update()
        {
            if (!mIsInitialized)
            {
                return;
            }

            UpdatePointer();

            if (mIsPressed && !mIsPanning)
            {
                UpdateEdgeScroll();
            }
            else if (!mIsPressed && mAutoEnabled && Time.time >= mAutoResumeTime)
            {
                UpdateAutoCamera();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (mIsInitialized && EventManager.IsInstantiated)
            {
                MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnEnableAutoCameraMode, OnEnableAutoCameraMode);
                MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnEnableCameraDragging, OnEnableCameraDragging);
            }
        }

        /// <summary>
        /// A press may pan only if it began while dragging was allowed; once it moves past the
        /// threshold it pans, the view following the pointer.
        /// </summary>
        private void UpdatePointer()
        {
            float tMouseX = Input.mousePosition.x;

            if (Input.GetMouseButtonDown(0))
            {
                mIsPressed = true;
                mIsPanning = false;
                mPressX = tMouseX;
                mLastX = tMouseX;
                mCanPanThisPress = mDraggingEnabled;
            }
            else if (mIsPressed && !Input.GetMouseButton(0))
            {
                mIsPressed = false;
                mIsPanning = false;
                mAutoResumeTime = Time.time + mAutoDelay;
                return;
            }

            if (!mIsPressed || !mCanPanThisPress)
            {
                return;
            }

            if (!mIsPanning && Mathf.Abs(tMouseX - mPressX) > mThreshold)
            {
                mIsPanning = true;
                mLastX = tMouseX;
                if (mAutoEnabled)
                {
                    mAutoEnabled = false;
                    MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnShowAutoCamera, true);
                }
            }

            if (mIsPanning)
            {
                float tPixels = tMouseX - mLastX;
                mLastX = tMouseX;
                if (Screen.width > 0)
                {
                    // The content follows the pointer, so the camera moves the other way along
                    // its own right vector (world -x for the reversed Player_02 view).
                    MoveAlongRight(-tPixels / Screen.width * mManualSpeed);
                }
            }
        }

        private void UpdateEdgeScroll()
        {
            float tMouseX = Input.mousePosition.x;
            float tDirection = 0f;
            if (tMouseX <= mEdgeOffset)
            {
                tDirection = -1f;
            }
            else if (tMouseX >= Screen.width - mEdgeOffset)
            {
                tDirection = 1f;
            }

            if (tDirection != 0f)
            {
                MoveAlongRight(tDirection * mEdgeSpeed * Time.deltaTime);
                mAutoResumeTime = Time.time + mAutoDelay;
            }
        }

        /// <summary>
        /// Heads for the local side's front-most living unit, mActorOffset ahead of it toward the
        /// enemy (world +x for Player_01, -x for Player_02), at mAutoSpeed.
        /// </summary>
        private void UpdateAutoCamera()
        {
            if (!MonoSingleton<Battleground>.IsInstantiated)
            {
                return;
            }

            EPlayer tSide = Player.CurrentSide;
            Actor tFrontMost = MonoSingleton<Battleground>.Instance.GetActorFrontMost(tSide);
            if (tFrontMost == null)
            {
                return;
            }

            float tTowardEnemy = tSide == EPlayer.Player_01 ? 1f : -1f;
            float tTargetX = Mathf.Clamp(tFrontMost.GetPosition(ECoordSpace.Global).x + tTowardEnemy * mActorOffset, mLimit.x, mLimit.y);
            float tX = transform.position.x;
            float tStep = mAutoSpeed * Time.deltaTime;
            if (Mathf.Abs(tTargetX - tX) <= tStep)
            {
                SetX(tTargetX);
            }
            else
            {
                SetX(tTargetX > tX ? tX + tStep : tX - tStep);
            }
        }

        private void MoveAlongRight(float aDistance)
        {
            float tRightX = transform.right.x >= 0f ? 1f : -1f;
            SetX(transform.position.x + aDistance * tRightX);
        }

        private void SetX(float aX)
        {
            Vector3 tPosition = transform.position;
            tPosition.x = Mathf.Clamp(aX, mLimit.x, mLimit.y);
            transform.position = tPosition;
        }

        private void OnEnableAutoCameraMode(bool aEnable)
        {
            mAutoEnabled = aEnable;
            mAutoResumeTime = Time.time;
        }

        /// <summary>
        /// Cards turn dragging off while one is held; a pan in progress stops with it.
        /// </summary>
        private void OnEnableCameraDragging(bool aEnable)
        {
            mDraggingEnabled = aEnable;
            if (!aEnable)
            {
                mIsPanning = false;
                mCanPanThisPress = false;
            }
        }
    }
}
