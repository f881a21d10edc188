/*
 * Asks the routing service for the game server address and status, waiting up to a time limit. It
 * then stores the server settings and either reports success to the caller or shows an update,
 * maintenance or connection error popup. Retry buttons and resuming the app rerun the same check,
 * and the stored callback is cleared only after a success.
 */
using FrimaEngine;
using I2.Loc;
using System;

namespace toa {
  public class RoutingServiceHandler : UnityBehaviour {
    /// <summary>
    /// Counted in seconds by summing frame deltaTime while the request is pending.
    /// </summary>
    const float TIMER_LIMIT = 65;
    Action<bool> mCallback;
    float mElapsed;

    public void ConnectToRoutingService(Action<bool> aCallback){
      mCallback = aCallback;
      StartCoroutine(ConnectToRoutingService());
    }

    System.Collections.IEnumerator ConnectToRoutingService() {
      // Without the configuration singleton, the coroutine ends at once and the callback is not
      // called.
      if (MonoSingleton<ToaConfiguration>.IsInstantiated) {
        mElapsed = 0;
        string tUrl = MonoSingleton<ToaConfiguration>.Instance.RoutingServiceAddress;
        UnityEngine.WWW tWww = new UnityEngine.WWW(tUrl);

        // mElapsed is shared by all running checks and reset at each start.
        while (!tWww.isDone && mElapsed < TIMER_LIMIT) {
          mElapsed += UnityEngine.Time.deltaTime;
          yield return null;
        }

        if (!tWww.isDone) {
          ShowConnectionErrorPopup();
        } else if (tWww.error == null) {
          var tNode = I2.Loc.SimpleJSON.JSON.Parse(tWww.text);
          // Only a field equal to true counts as set.
          bool tClientIsOutdated = string.Compare(tNode["isOutdated"], "true") == 0;
          bool tServerIsOnMaintenance = string.Compare(tNode["isOnMaintenance"], "true") == 0;
          var tServerURL = tNode["gameServerUrl"];
          var tPort = tNode["port"];

          // Stored before the status checks, so the server settings are updated even when a popup
          // is shown.
          MonoSingleton<ToaConfiguration>.Instance.SetServerConfig(tServerURL, tPort);

          if (tClientIsOutdated) {
            ShowUpdatePopup();
          } else if (tServerIsOnMaintenance) {
            ShowMaintenancePopup();
          } else if (mCallback != null){
            mCallback(true);
            mCallback = null;
          }
        }else{
          ShowConnectionErrorPopup();
        }
      }
    }

    /// <summary>
    /// Only the Ok answer retries.
    /// </summary>
    void OnConnectionDroppedPopupOk(EDialogResult aResult) {
      if (aResult == EDialogResult.Ok) {
        StartCoroutine(ConnectToRoutingService());
      }
    }

    void OnApplicationPause(bool aPaused) {
      if (!aPaused) {
        // A check made on resume keeps the stored callback, so only a still pending caller is notified.
        StartCoroutine(ConnectToRoutingService());
      }
    }

    void ShowConnectionErrorPopup() {
      string tTitle = ScriptLocalization.Get("UI/POPUP/CONNECTION_EVENT_MSG");
      string tMessage = ScriptLocalization.Get("UI/POPUP/CONNECTION_FAIL_MSG");
      string tOkButton = ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain");

      MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, tTitle, tMessage, OnConnectionDroppedPopupOk, tOkButton, string.Empty, false);
    }

    void ShowMaintenancePopup() {
      string tTitle = ScriptLocalization.Get("UI/POPUP/POPUP_Maintenance_Title");
      string tDesc = ScriptLocalization.Get("UI/POPUP/POPUP_Maintenance_Desc");
      string tOkButton = ScriptLocalization.Get("UI/BUTTON/BTN_TryAgain");

      MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Ok, tTitle, tDesc, OnMaintenanceTryAgain, tOkButton, string.Empty, false);
    }

    void ShowUpdatePopup() {
      MonoSingleton<SceneManager>.Instance.ShowPopup(EScreen.POPUP_Update, PopupUpdate.EUpdateMode.Update);
    }

    void OnMaintenanceTryAgain(EDialogResult aPopupAnswer) {
      if (aPopupAnswer == EDialogResult.Ok) {
        StartCoroutine(ConnectToRoutingService());
      }
    }
  }
}
