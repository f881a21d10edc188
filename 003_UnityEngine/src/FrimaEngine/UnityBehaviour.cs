using UnityEngine;

namespace FrimaEngine
{
    /// <summary>
    /// Base behaviour of the maker's framework. Subclasses declare their own Awake/Start/Update;
    /// OnDestroy is virtual so the framework classes can clean up under the game's overrides.
    /// </summary>
    public class UnityBehaviour : MonoBehaviour
    {
        /// <summary>Called by the engine when the component is destroyed.</summary>
        protected virtual void OnDestroy()
        {
        }
    }
}
