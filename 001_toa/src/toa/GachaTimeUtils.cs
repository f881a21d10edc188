using System;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    /// <summary>
    /// The server's clock, in seconds, and the countdown of the free arena pack. The clock is set
    /// at each login (GetServerTime) and runs on locally from there. The countdown runs from the
    /// pack's last opening plus the PvP gacha timer; GachaTime is the seconds left, or -1 once
    /// the pack is available, when OnFreeGachaTimerDone is sent.
    /// </summary>
    public static class GachaTimeUtils
    {
        /// <summary>
        /// Any larger server time is taken as milliseconds (10^11 s is past year 5000, 10^11 ms
        /// is 1973).
        /// </summary>
        private const long MILLISECONDS_THRESHOLD = 100000000000L;

        private static long sServerTimeAtSync;
        private static float sSyncTime;
        private static bool sIsServerTimeSet;

        private static bool sIsTimerRunning;
        private static long sGachaAvailableAt;
        private static float sGachaTime = -1f;

        private static GachaTimeTicker sTicker;

        /// <summary>
        /// Server time in seconds: the last time received plus the (unscaled) time gone since.
        /// </summary>
        public static long ServerTime
        {
            get
            {
                if (!sIsServerTimeSet)
                {
                    return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
                return sServerTimeAtSync + (long)(Time.unscaledTime - sSyncTime);
            }
        }

        /// <summary>
        /// Seconds left before the free arena pack, or -1 when it is available.
        /// </summary>
        public static float GachaTime
        {
            get
            {
                UpdateGachaTimer();
                return sGachaTime;
            }
        }

        /// <summary>
        /// Takes the server's time (seconds, or milliseconds), then sends OnServerTimeUpdated.
        /// </summary>
        public static void SetServerTime(long aServerTime)
        {
            sServerTimeAtSync = aServerTime > MILLISECONDS_THRESHOLD ? aServerTime / 1000L : aServerTime;
            sSyncTime = Time.unscaledTime;
            sIsServerTimeSet = true;

            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnServerTimeUpdated);
            UpdateGachaTimer();
        }

        /// <summary>
        /// (Re)starts the countdown from the PvP stats' last arena pack opening.
        /// </summary>
        public static void StartGachaTimer()
        {
            var lStats = MonoSingleton<DataManager>.Instance.GetPVPStats();
            if (lStats == null)
            {
                return;
            }

            sGachaAvailableAt = lStats.pvpGachaLastOpening / 1000L + MonoSingleton<ParameterManager>.Instance.GetPvpGachaOpeningMinutesTimer() * 60L;
            sIsTimerRunning = true;
            sGachaTime = 0f;

            if (sTicker == null)
            {
                GameObject lObject = new GameObject("GachaTimeUtils");
                UnityEngine.Object.DontDestroyOnLoad(lObject);
                sTicker = lObject.AddComponent<GachaTimeTicker>();
            }

            UpdateGachaTimer();
        }

        /// <summary>
        /// Moves the countdown on; when it ends, marks the pack available and tells the screens.
        /// </summary>
        internal static void UpdateGachaTimer()
        {
            if (!sIsTimerRunning)
            {
                return;
            }

            long lRemaining = sGachaAvailableAt - ServerTime;
            if (lRemaining > 0)
            {
                sGachaTime = lRemaining;
                return;
            }

            sIsTimerRunning = false;
            sGachaTime = -1f;
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnFreeGachaTimerDone);
        }
    }

    /// <summary>
    /// Runs the arena pack countdown every frame, so its end is sent even when no screen asks.
    /// </summary>
    internal sealed class GachaTimeTicker : MonoBehaviour
    {
        private void Update()
        {
            GachaTimeUtils.UpdateGachaTimer();
        }
    }
}
