/*
 * Renders the area-target marker as two edge sprites around a stretched centre sprite. SetColor
 * picks the edge sprites and centre tint, SetSize spreads the edges and widens the centre, and
 * SetPosition moves the shared cursor object. UpdateSelection does nothing here, because the
 * owning ManualTarget's trigger alone collects the actors.
 */
using FrimaEngine;
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class MultiTarget : BaseTarget
    {
        [SerializeField]
        private Sprite m_SpriteMultiAlly;
        [SerializeField]
        private Sprite m_SpriteMultiEnemy;
        [SerializeField]
        private Sprite m_SpriteMultiMiddle;
        [SerializeField]
        private SpriteRenderer m_RendererSideA;
        [SerializeField]
        private SpriteRenderer m_RendererSideB;
        [SerializeField]
        private SpriteRenderer m_RendererCenter;

        public void Awake()
        {
            this.m_RendererCenter.sprite = this.m_SpriteMultiMiddle;
        }

        /// <summary>
        /// Blue and Green share the ally look; Red uses the enemy edge sprites and a red centre.
        /// </summary>
        public override void SetColor(ETargetColor aColor)
        {
            switch (aColor)
            {
                case ETargetColor.Red:
                    this.m_RendererSideA.sprite = this.m_SpriteMultiEnemy;
                    this.m_RendererSideB.sprite = this.m_SpriteMultiEnemy;
                    this.m_RendererCenter.color = new Color(1f, 0f, 0f);
                    break;

                case ETargetColor.Blue:
                case ETargetColor.Green:
                    this.m_RendererSideA.sprite = this.m_SpriteMultiAlly;
                    this.m_RendererSideB.sprite = this.m_SpriteMultiAlly;
                    this.m_RendererCenter.color = new Color(0f, 0.5f, 0.62f);
                    break;
            }
        }

        public override void SetPosition(Vector3 aPos)
        {
            // Sets z to 0, so the marker ignores the depth of the ground hit.
            aPos.z = 0f;
            this.m_ManualTarget.transform.position = aPos;
        }

        public override void UpdateSelection(ref List<Actor> aActorSelected, ref Actor aValidSelection)
        {
        }

        /// <summary>
        /// The edges go to -aSize and +aSize locally and the centre is scaled by aSize on x; for
        /// size 1.5 the edges sit 3 units apart.
        /// </summary>
        public override void SetSize(float aSize)
        {
            Vector3 localPos1 = this.m_RendererSideA.transform.localPosition;
            Vector3 localPos2 = this.m_RendererSideB.transform.localPosition;
            localPos1.x = -aSize;
            localPos2.x = aSize;
            this.m_RendererSideA.transform.localPosition = localPos1;
            this.m_RendererSideB.transform.localPosition = localPos2;

            Vector3 scale = this.m_RendererCenter.transform.localScale;
            scale.x = aSize;
            this.m_RendererCenter.transform.localScale = scale;
        }
    }
}
