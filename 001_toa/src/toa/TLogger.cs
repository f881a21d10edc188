using UnityEngine;

namespace toa
{
    /// <summary>
    /// Reports a state the game did not expect.
    /// </summary>
    public static class TLogger
    {
        public static void Fail(string aMessage)
        {
            Debug.LogError(aMessage);
        }
    }
}
