using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// The device notifications of the game: "energy full" and "daily PvP reward ready". This
    /// platform has no notification service, so nothing reaches the system.
    /// </summary>
    public class LocalNotification : MonoSingleton<LocalNotification>
    {
        /// <summary>
        /// The player spent energy, so a pending "energy full" notification no longer holds.
        /// </summary>
        public void CancelEnergyNotification()
        {
        }

        /// <summary>
        /// Schedules the daily reward notification aSecondsLeft from now, replacing the previous
        /// one; none when the reward is already available.
        /// </summary>
        public void RefreshDailyNotification(int aSecondsLeft)
        {
        }
    }
}
