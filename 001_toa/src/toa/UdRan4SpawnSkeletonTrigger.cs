/*
 * Spawn variant that, besides the periodic routine, spawns one immediate batch when the owner
 * becomes ready, only for locally owned actors.
 */
using UnityEngine;

namespace toa
{
    using FrimaEngine;

    public class UdRan4SpawnSkeletonTrigger : SpawnSkeletonTrigger
    {
        public UdRan4SpawnSkeletonTrigger()
        {

        }
        protected override void OnActorReady()
        {
            base.OnActorReady();
            if (mOwner.IsMine)
            {
				float tBorderDistance = MonoSingleton<ParameterManager>.Instance.GetSeparationBorder() * 0.5f;
	            for (int i = 0; i < mNbCreature; ++i)
	            {
	                Vector3 tSpawnPos = mOwner.GetPosition(ECoordSpace.Global);
	
	                tSpawnPos.z += UnityEngine.Random.Range(-tBorderDistance, tBorderDistance);
					// The 1 to 4 unit x offset is scaled by the negated camera forward z, so it
					// points against the camera's facing along z.
					tSpawnPos.x += ((UnityEngine.Random.Range(0.0f, 3.0f) + 1.0f) * -MonoSingleton<Battleground>.Instance.ActiveCamera.transform.forward.z);

					SpawnCreature(tSpawnPos);
	            }
            }
        }
    }
}
