/*
 * Hideout is an actor drawn as two clips: the "_down" clip on its own animation and a "_top" front
 * part sorted above it. The front part gets a tint material and a damage overlay, and its renderer
 * follows fog visibility. Health and damage come straight from the base stats at the stored level,
 * which defaults to 1. On init it hides the health bar, resolves its info and takes its faction
 * from the trainer template.
 */
using UnityEngine;


using FrimaEngine;

using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.trainer.component.data;
using frima = allalor;

namespace toa
{
    public class Hideout : Actor
    {
        protected string mHideoutTemplateId;

        [SerializeField]
        private UMCAnimation m_HideoutFront;

        [SerializeField]
        private OverlayController m_FrontOverlayCtrl;

        private Renderer mHideoutRenderer;

        protected int mLevel = 1;
        /// <summary>
        /// Sorting order offset of the front part above the actor's own order.
        /// </summary>
        private int mFrontPartOrder = 4;

        public UMCAnimation GetFrontPart()
        {
            return m_HideoutFront;
        }

       

        public override int GetLevel()
        {
            return mLevel;
        }



        /// <summary>
        /// Moves x left by the full mesh width (twice extents.x); extents of 1.5 move it by 3.
        /// </summary>
        public UnityEngine.Vector3 GetPositionWithWidth()
        {
            UnityEngine.Vector3 lVec = this.transform.position;

            MeshRenderer lMeshRenderer = this.UMCAnimation.GetComponent<MeshRenderer>();
            lVec.x -= 2 * lMeshRenderer.bounds.extents.x;

            return lVec;
        }

        public override void SetLevel(int aHideoutLevel)
        {
            mLevel = aHideoutLevel;
        }

        public override void SetTemplateId(string aTemplateId)
        {
            mHideoutTemplateId = aTemplateId;
        }


        /// <summary>
        /// Init receives true for flip, and Flip is then set to false on the clip.
        /// </summary>
        protected override void InitializeAnim()
        {
            this.UMCAnimation.Init(Info.animationName + "_down", true);
            this.UMCAnimation.Flip = false;

            InitFrontHideout();
        }

        /// <summary>
        /// Init adds the RuntimeMovieClip before GetComponent fetches it, and the material property
        /// is added before the overlay reads CustomShader.
        /// </summary>
        private void InitFrontHideout()
        {
            m_HideoutFront.Init(Info.animationName + "_top", true);
            var lRTMovieClip = m_HideoutFront.GetComponent<RuntimeMovieClip>();

            lRTMovieClip.flipY = false;
            m_HideoutFront.Create(lRTMovieClip, OnFrontCreatedInit);

            m_HideoutFront.AddUMCMaterialProperty();
            m_FrontOverlayCtrl.Init(m_HideoutFront.CustomShader);

            mHideoutRenderer = m_HideoutFront.gameObject.GetComponent<Renderer>();
        }

        /// <summary>
        /// Uses the actor's sorting layer and draws the front part 4 orders above the actor.
        /// </summary>
        private void OnFrontCreatedInit(FrimaEngine.MovieClipSkeleton aMovieClip)
        {
            var lRender = m_HideoutFront.GetComponent<Renderer>();
            lRender.sortingLayerName = m_SortingLayer;
            lRender.sortingOrder = m_SortingOrder + mFrontPartOrder;
        }

        /// <summary>
        /// Base damage handling runs first, then the overlay on the front part.
        /// </summary>
        protected override void OnActorTakeDamage(float aAmount)
        {
            base.OnActorTakeDamage(aAmount);
            m_FrontOverlayCtrl.AddDamageOverlay();
        }

        public OverlayController GetFrontPartOverlayCtrl()
        {
            return m_FrontOverlayCtrl;
        }

        protected override void InternalCalculateHealthAndDamage()
        {
            float lDamage = 0;
            float lHealth = 0;
            // Stats are applied without the role or tank scaling that Minion uses.
            GetBasedStats(mLevel, Info, out lHealth, out lDamage);

            Health.Set(this, lHealth);
            Damage = new FloatModifier(lDamage);
        }

        protected override void InternalInit()
        {
            mHealthBarRef.Hide();

            // Info and Faction are resolved only when Info is unset; an Info assigned earlier
            // leaves Faction unchanged here.
            if (Info == null)
            {
                var lTemplate = DataManager.Instance.GetActorTemplate(mActorTemplateId);
                if (lTemplate != null)
                    Info = lTemplate;
                
                //Fetch faction from trainer
                var lCardTemplate = frima.common.patterns.Singleton<TemplateManager>.Instance.GetTemplate<TTrainer>(mHideoutTemplateId);
                Faction = (EFaction)lCardTemplate.faction;
            }

            Tag.AddTag( Tags.Hideout );
        }

        protected override void InternalPostInit()
        {
        }

        /// <summary>
        /// The front renderer is toggled together with the base actor's fog visibility.
        /// </summary>
        protected override void ShowInFog(bool aIsShow)
        {
            base.ShowInFog(aIsShow);
            if (mHideoutRenderer)
                mHideoutRenderer.enabled = aIsShow;
        }


    }

}
