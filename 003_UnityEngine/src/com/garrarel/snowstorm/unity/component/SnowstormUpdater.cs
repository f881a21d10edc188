/*
 * Starts the engine once on Awake, then advances the ModuleManager singleton every frame through
 * Update.
 */
namespace com.garrarel.snowstorm.unity.component
{
    using core.module;
    using allalor.common.patterns;
    using UnityEngine;

    public class SnowstormUpdater : MonoBehaviour
	{
		void Awake ()
		{
		    SnowstormEngine.Start();
		}
		
		void Update () {
            Singleton<ModuleManager>.Instance.Update();
		}		
	}
}
