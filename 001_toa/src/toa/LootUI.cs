/*
 * Animates one loot pickup in the battleground. Spawn sets the sprites for the drop type, picks a
 * random landing point inside the battleground's valid x range, and places the object at the
 * origin. Awake must already have built the state machine, which Update advances only while the
 * game is not paused. In ON_DROP the object moves toward the landing point along a path whose
 * velocity is recomputed every frame from the remaining time; when that time runs out it snaps to
 * the landing point and switches to ON_GROUND. ON_GROUND waits for the Animator's first layer to
 * reach the "Hidden" state and then destroys the object.
 */
using System;
using UnityEngine;

namespace toa
{
    public class LootUI : FrimaEngine.UnityBehaviour
    {
        private enum EState
        {
            ON_DROP = 0,
            ON_GROUND = 1
        }

        private const string SPRITE_CARD_COMMON = "UI_IMG_PveLoot_Card_Common";
        private const string SPRITE_CARD_EPIC = "UI_IMG_PveLoot_Card_Epic";
        private const string SPRITE_CARD_GLOW = "UI_IMG_PveLoot_CardGlow";
        private const string SPRITE_CARD_LEGENDARY = "UI_IMG_PveLoot_Card_Legendary";
        private const string SPRITE_CARD_RARE = "UI_IMG_PveLoot_Card_Rare";
        private const string SPRITE_CARD_WHITE = "UI_IMG_PveLoot_CardWhite";
        private const string SPRITE_CURRENCY = "UI_IMG_PveLoot_Currency";
        private const string SPRITE_CURRENCY_GLOW = "UI_IMG_PveLoot_CurrencyGlow";
        private const string SPRITE_CURRENCY_WHITE = "UI_IMG_PveLoot_CurrencyWhite";

        [SerializeField]
        private Animator m_Animator;
        [SerializeField]
        private Vector2 m_BattlegroundValidDropRange;
        [SerializeField]
        private Vector2 m_DropRange;
        [SerializeField]
        private float m_Duration;

        [SerializeField]
        private ImageIgloo m_ImgGlow;
        [SerializeField]
        private ImageIgloo m_ImgLoot;
        [SerializeField]
        private ImageIgloo m_ImgLootWhite;

        private float mCurrentDuration;

        private Vector3 mCurContactPoint = Vector3.zero;
        private Vector3 mOrigin;

        /// <summary>
        /// Only its magnitude, 40, is used, in the vertical launch speed.
        /// </summary>
        private readonly Vector3 GRAVITY = new Vector3(0.0f, -40.0f, 0.0f);

        private StateMachine mStateMachine;

        public void Awake()
        {
            mStateMachine = new StateMachine();

            mStateMachine.Register(EState.ON_DROP, EStateAction.Update, StateOnDropUpdate);
            mStateMachine.Register(EState.ON_GROUND, EStateAction.Update, StateOnGroundUpdate);

            // ON_DROP is entered at once, but it only moves correctly after Spawn has set the
            // duration and landing point.
            mStateMachine.ChangeState(EState.ON_DROP, false);
        }
        public void Spawn(EDropType aType, Vector3 aOrigin, EPlayer aSide)
        {
            mCurrentDuration = m_Duration;
            // mOrigin must be set before GetLandedDestination, which reads it.
            mOrigin = aOrigin;
            ApplyLootType(aType);

            if (aSide == EPlayer.Player_02)
            {
                // The second player's side sees the loot rotated 180° about the vertical axis.
                transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            }

            mCurContactPoint = GetLandedDestination();
            gameObject.transform.position = aOrigin;
        }
        public void Update()
        {
            if (!GameController.mGamePaused)
            {
                mStateMachine.Update();
            }
        }

        private void ApplyLootType(EDropType aType)
        {
            switch (aType)
            {
                case EDropType.COMMON:
                    m_ImgLoot.ChangeSprite(SPRITE_CARD_COMMON);
                    m_ImgLootWhite.ChangeSprite(SPRITE_CARD_WHITE);
                    m_ImgGlow.ChangeSprite(SPRITE_CARD_GLOW);
                    break;
                case EDropType.RARE:
                    m_ImgLoot.ChangeSprite(SPRITE_CARD_RARE);
                    m_ImgLootWhite.ChangeSprite(SPRITE_CARD_WHITE);
                    m_ImgGlow.ChangeSprite(SPRITE_CARD_GLOW);
                    break;
                case EDropType.EPIC:
                    m_ImgLoot.ChangeSprite(SPRITE_CARD_EPIC);
                    m_ImgLootWhite.ChangeSprite(SPRITE_CARD_WHITE);
                    m_ImgGlow.ChangeSprite(SPRITE_CARD_GLOW);
                    break;
                case EDropType.LEGENDARY:
                    m_ImgLoot.ChangeSprite(SPRITE_CARD_LEGENDARY);
                    m_ImgLootWhite.ChangeSprite(SPRITE_CARD_WHITE);
                    m_ImgGlow.ChangeSprite(SPRITE_CARD_GLOW);
                    break;
                case EDropType.COIN:
                    m_ImgLoot.ChangeSprite(SPRITE_CURRENCY);
                    m_ImgLootWhite.ChangeSprite(SPRITE_CURRENCY_WHITE);
                    m_ImgGlow.ChangeSprite(SPRITE_CURRENCY_GLOW);
                    break;
            }
        }
        private Vector3 CalculateLaunchVelocity(Vector3 aOrigin, Vector3 aTarget, float aTimeToTarget)
        {
            Vector3 origin2Target = aTarget - aOrigin;

            Vector3 vo = origin2Target;
            float Sy = origin2Target.y;
            float S = vo.magnitude;
            // This is the initial vertical speed that, under gravity, covers Sy in the given time.
            // For example, Sy = -2, t = 0.5 and g = 40 give -4 + 10 = 6, so the loot first rises.
            // Because this is recomputed every frame with a shrinking t, the arc comes from that
            // recomputation rather than from applying gravity to the position.
            float Vy = Sy / aTimeToTarget + 0.5f * GRAVITY.magnitude * aTimeToTarget;
            float V = S / aTimeToTarget;
            // Speed along the direction uses the full 3D distance divided by the time; the
            // vertical component is then replaced by Vy.
            Vector3 velocity = vo.normalized;
            velocity *= V;
            velocity.y = Vy;

            return velocity;
        }
        private Vector3 GetLandedDestination()
        {
            Vector3 destination = mOrigin;
            Vector2 randomDropPoint = UnityEngine.Random.insideUnitCircle * m_DropRange.x;
            Vector2 battlegroundLeftRight = new Vector2(m_BattlegroundValidDropRange.x + Battleground.Instance.transform.position.x,
                                                        m_BattlegroundValidDropRange.y + Battleground.Instance.transform.position.x);
            // A point beyond a limit is placed inward from that limit by the same offset. For
            // example, with limits -5..5, an origin x of 4.5 and an offset of 1.2, 5.7 exceeds 5,
            // so x becomes 5 - 1.2 = 3.8.
            if (randomDropPoint.x + mOrigin.x < battlegroundLeftRight.x)
            {
                destination.x = battlegroundLeftRight.x + Mathf.Abs(randomDropPoint.x);
            }
            else if (randomDropPoint.x + mOrigin.x > battlegroundLeftRight.y)
            {
                destination.x = battlegroundLeftRight.y - Mathf.Abs(randomDropPoint.x);
            }
            else
            {
                destination.x += randomDropPoint.x;
            }
            // Landing height is the top of the ground collider: its centre plus half its height.
            destination.y = Battleground.Instance.GroundCollider.transform.position.y + (Battleground.Instance.GroundCollider.bounds.size.y * 0.5f);
            // z is an absolute value taken from the circle's second component, not an offset from
            // the origin's z.
            destination.z = Mathf.Clamp(randomDropPoint.y, -m_DropRange.y, m_DropRange.y);

            return destination;
        }

        private void StateOnDropUpdate()
        {
            mCurrentDuration -= UnityEngine.Time.deltaTime;
            // Once the time is used up, the final position is set exactly so that per-frame steps
            // cannot leave it short of the landing point.
            if (mCurrentDuration < 0.0f)
            {
                mCurrentDuration = 0.0f;
                transform.position = mCurContactPoint;
                mStateMachine.ChangeState(EState.ON_GROUND, false);
            }
            else
            {
                Vector3 velocity = CalculateLaunchVelocity(transform.position, mCurContactPoint, mCurrentDuration);
                transform.position += velocity * UnityEngine.Time.deltaTime;

                // Keeps the loot from passing below the landing height during the last frames of
                // the fall.
                if (transform.position.y < mCurContactPoint.y)
                {
                    Vector3 position = transform.position;
                    position.y = mCurContactPoint.y;
                    transform.position = position;
                }
            }
        }
        private void StateOnGroundUpdate()
        {
            // Destruction relies on the Animator reaching a state named "Hidden" on layer 0; until
            // it does, the object stays in the scene.
            if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
            {
                GameObject.Destroy(gameObject);
            }
        }
    }
}
