using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace FrimaEngine
{
    /// <summary>GameObject helpers of the framework.</summary>
    public static class GameObjectExtension
    {
        /// <summary>The object's T component, added when it has none.</summary>
        public static T GetComponentSafe<T>(this GameObject aGameObject) where T : Component
        {
            T component = aGameObject.GetComponent<T>();
            if (component == null)
            {
                component = aGameObject.AddComponent<T>();
            }
            return component;
        }

        /// <summary>Destroys the object (end of frame).</summary>
        public static void Destroy(this GameObject aGameObject)
        {
            if (aGameObject != null)
            {
                Object.Destroy(aGameObject);
            }
        }
    }

    /// <summary>Asset resolution chosen for the device: 0 = full (HD), 1 and up = reduced (SD).</summary>
    public static class ResolutionManager
    {
        public static int BestResolutionIndex { get; set; }
    }

    /// <summary>Marks a manager of the maker's newer framework name (AllalorEngine) that RDataLauncher starts.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AllalorManagerAttribute : Attribute
    {
    }
}

namespace FrimaEngine.Extension.Unity
{
    /// <summary>Transform helpers.</summary>
    public static class TransformExtension
    {
        /// <summary>Reparents the transform (keeping its world pose when aWorldPositionStays).</summary>
        public static void ChangeParentExt(this Transform aTransform, Transform aParent, bool aWorldPositionStays)
        {
            aTransform.SetParent(aParent, aWorldPositionStays);
        }
    }
}

/// <summary>Marks a manager class that RDataLauncher starts at boot.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class FrimaManagerLauncherAttribute : Attribute
{
}
