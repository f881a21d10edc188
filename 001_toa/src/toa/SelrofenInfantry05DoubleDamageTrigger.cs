/*
 * Sword particle visuals for the double-damage trigger registered under NAME. CreateFxPool must
 * run before SpawnFx takes a particle from the pool. While the bonus lasts, the particle is moved
 * to the owner's "weapon_fx" transform on spawn and on every update. When the bonus ends, the
 * particle is destroyed and the reference cleared.
 */
namespace toa
{
    public class SelrofenInfantry05DoubleDamageTrigger : DoubleDamageTrigger
    {
        public const string NAME = "Effect_Selrofen_Infantry_05_DoubleDamage";

        private FxParticle mSwordFx;

        public static void CreateFxPool()
        {
            GameController.MGRFx.CreateFxParticlePool(EFxParticle.Sword_Selrofen_Infantry05);
        }

        protected override void SpawnFx()
        {
            mSwordFx = GameController.MGRFx.GetFromFxParticlePool(EFxParticle.Sword_Selrofen_Infantry05);

            // Unity's bool conversion is false for a null or destroyed object, so a failed pool
            // fetch simply skips the attach.
            if (mSwordFx)
            {
                mOwner.UMCAnimation.UpdateTransform("weapon_fx", mSwordFx.transform);
            }
        }

        protected override void UnspawnFx()
        {
            if (mSwordFx)
            {
                mSwordFx.ForceDestroy();
                mSwordFx = null;
            }
        }

        protected override void UpdateFx()
        {
            if (mSwordFx)
            {
                mOwner.UMCAnimation.UpdateTransform("weapon_fx", mSwordFx.transform);
            }
        }
    }
}
