using System;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// The device notifications of the game: "energy full" and "daily PvP reward ready". This
    /// platform has no notification service, so nothing reaches the system: the manager only
    /// keeps when each notification is due.
    /// </summary>
    public class LocalNotification : MonoSingleton<LocalNotification>
    {
        /// <summary>
        /// When the energy notification would fire; null when none is scheduled.
        /// </summary>
        public DateTime? EnergyNotificationTime { get; private set; }

        /// <summary>
        /// When the daily reward notification would fire; null when none is scheduled.
        /// </summary>
        public DateTime? DailyNotificationTime { get; private set; }

        /// <summary>
        /// The player spent energy, so a pending "energy full" notification no longer holds.
        /// </summary>
        public void CancelEnergyNotification()
        {
            EnergyNotificationTime = null;
        }

        /// <summary>
        /// Schedules the daily reward notification aSecondsLeft from now, replacing the previous
        /// one; none when the reward is already available.
        /// </summary>
        public void RefreshDailyNotification(int aSecondsLeft)
        {
            DailyNotificationTime = aSecondsLeft > 0 ? DateTime.UtcNow.AddSeconds(aSecondsLeft) : (DateTime?)null;
        }
    }
}
