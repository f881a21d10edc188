/*
 * Developer screen whose handlers set the build mode in ToaConfiguration, reset the account
 * through ConnectionManager, or move to the title loading screen and open a server connection.
 */
using FrimaEngine;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class ScreenDev : UIScreen
    {
        #region Listeners

        /// <summary>
        /// Swaps screens before connecting. The server DNS, port and SSL flag are read at click
        /// time, so they reflect ToaConfiguration's state at that moment.
        /// </summary>
        public void OnClickButtonNext()
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.SCREEN_Dev);
            MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.SCREEN_TitleLoading, true);
            string tServerIp = MonoSingleton<ToaConfiguration>.Instance.GetGameServerDNS();
            string tServerPort = MonoSingleton<ToaConfiguration>.Instance.GetPort();
            bool tUseSSL = MonoSingleton<ToaConfiguration>.Instance.CanUseSSL();
            MonoSingleton<ConnectionManager>.Instance.Connect(tServerIp, tServerPort, tUseSSL);
        }

        public  void OnClickButtonRemoveAccount()
        {
            MonoSingleton<ConnectionManager>.Instance.ResetAccount();
        }

        /// <summary>
        /// Each toggle handler sets one EBuildMode value, and the last one called stays in effect.
        /// </summary>
        public  void OnToggleModeDebug()
        {
            MonoSingleton<ToaConfiguration>.Instance.SetBuildMode(global::EBuildMode.Debug);
        }

        public void OnToggleModeDev() {
            MonoSingleton<ToaConfiguration>.Instance.SetBuildMode(global::EBuildMode.Dev);
        }

        public void OnToggleModeQA() {
            MonoSingleton<ToaConfiguration>.Instance.SetBuildMode(global::EBuildMode.QA);
        }

        public void OnToggleModeStable() {
            MonoSingleton<ToaConfiguration>.Instance.SetBuildMode(global::EBuildMode.Stable);
        }

        public void OnToggleModeStaging() {
            MonoSingleton<ToaConfiguration>.Instance.SetBuildMode(global::EBuildMode.Staging);
        }

        #endregion
        
        public void Start()
        {
        }
    }
}
