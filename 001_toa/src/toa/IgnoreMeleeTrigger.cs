/*
 * Marks the owning actor with the IgnoreMelee tag at Init; the effect data is not read.
 */
using FrimaEngine;

namespace toa
{
    public class IgnoreMeleeTrigger : EffectTrigger
    {
        public IgnoreMeleeTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mOwner.Tag.AddTag(Tags.IgnoreMelee);
        }
    }
}
