/*
 * Kamikaze variant whose death plays a goo explosion particle with the converted death sound and a
 * camera shake with smaller timing values; the area damage is unchanged.
 */
using FrimaEngine;

namespace toa
{
    public class UdIInf3KamikazeTrigger : KamikazeTrigger
    {
        public UdIInf3KamikazeTrigger()
        {

        }
        protected override void PlayDeathAnimation()
        {
            FxManager.PlayParticleAt(EFxParticle.Explosion_Goo, SfxUtil.ConvertSfxName(mOwner.Info.sfxDeath), mOwner.GetPosition(ECoordSpace.Global));
            MonoSingleton<Battleground>.Instance.CameraShake(new UnityEngine.Vector3(0.2f, 0.2f, 0.2f), 0.5f, 0.2f, -1f);
        }
    }
}
