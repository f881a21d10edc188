/*
 * Marks the owning actor with the IgnoreMinion tag at Init; the effect data is not read.
 */
using FrimaEngine;

namespace toa
{
    public class IgnoreMinionTrigger : EffectTrigger
    {
        public IgnoreMinionTrigger()
        {

        }

        public override void Init(com.garrarel.snowstorm.toa.module.card.component.data.Effect aEffectInfo)
        {
            mOwner.Tag.AddTag(Tags.IgnoreMinion);
        }
    }
}
