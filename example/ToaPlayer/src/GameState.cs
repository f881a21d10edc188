// The start: what a new process would start without, for a host that boots the game twice in one process (tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using allalor.common.patterns;
using com.garrarel.entitysystem.entity.caching;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.versioning.census;

namespace ToaPlayer
{
    /// <summary>
    /// The game keeps its session in statics (the modules with the logged-in account, the entities, the loaded
    /// census and templates, the view census, the saved user info): Reset drops them as the end of the process would.
    /// </summary>
    internal static class GameState
    {
        public static void Reset()
        {
            var manager = Singleton<ModuleManager>.Instance;
            var modules = typeof(ModuleManager).GetField("modules", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager) as IDictionary;
            if (modules != null)
            {
                MethodInfo unregister = typeof(ModuleManager).GetMethod("UnregisterModule");
                foreach (Type type in modules.Keys.Cast<Type>().ToList())
                {
                    unregister.MakeGenericMethod(type).Invoke(manager, null);
                }
            }
            Singleton<EntityCache>.Instance.Clear();
            Singleton<CensusCache>.Instance.Cache.Clear();
            var templates = typeof(TemplateCache).GetField("templates", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(Singleton<TemplateManager>.Instance.TemplateCache) as IDictionary;
            lock (templates)
            {
                templates.Clear();
            }
            typeof(UnityEngine.Snowstorm.SnowstormViewCensus).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            com.garrarel.snowstorm.communication.Communication.MainChannel = null;
            UserSavedInfo.mCurrent = null;
        }
    }
}
