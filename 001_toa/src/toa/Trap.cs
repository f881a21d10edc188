/*
 * Kills at once, via BrutalKill, any actor whose collider enters this trigger; objects without an
 * Actor component are ignored.
 */
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class Trap : UnityBehaviour
    {
        void OnTriggerEnter(Collider aOther)
        {
            GameObject gObj = aOther.gameObject;
            if (gObj)
            {
                Actor actor = gObj.GetComponent<Actor>();
                if (actor)
                {
                    actor.BrutalKill();
                }
            }
        }
    }
}
