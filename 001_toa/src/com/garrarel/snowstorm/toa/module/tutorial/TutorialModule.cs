/*
 * Loads and updates the player's tutorial step through server calls, and queues each call for
 * reconnection when offline. IsLoaded turns true only after the progression entity from the load
 * reply has been rebuilt.
 */
using com.garrarel.snowstorm.core.module;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.snowstorm.rpc.attributes;
using allalor.common.patterns;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.prefab;
using com.garrarel.snowstorm.rpc.request;
using toa;

namespace com.garrarel.snowstorm.toa.module.tutorial {
  public class TutorialModule : BaseModule, IModuleLoad {
    bool mIsLoaded;

    public TutorialModule() { }

    public bool IsLoaded() { return mIsLoaded; }
    public void Load() {
      // Reset first, so a reload reports not loaded until the new reply arrives.
      mIsLoaded = false;

      LoadTutorialProgression();
    }

    public void LoadTutorialProgression() {
      if (ConnectionManager.Instance.IsConnected) {
        RPC(RequestInfo.OnlineOnly("GetTutorialProgression"));
      } else {
        ConnectionManager.Instance.AddActionToReconnectionQueue(new NoParamAction(LoadTutorialProgression));
      }
    }

    [Response("GetTutorialProgression")]
    void OnLoadTutorialProgression(TransportEntity aTutorialProgression) {
      Singleton<PrefabManager>.Instance.Reconstruct(aTutorialProgression);
      mIsLoaded = true;
    }

    [Response("UpdateTutorialProgression")]
    void OnUpdateTutorialProgression() {
    }

    public void UpdateTutorialProgression(int aTutorialStep) {
      if (ConnectionManager.Instance.IsConnected) {
        RPC(RequestInfo.OnlineOnly("UpdateTutorialProgression", aTutorialStep));
      } else {
        // The step value is captured in the queued action and sent unchanged on reconnection.
        ConnectionManager.Instance.AddActionToReconnectionQueue(new IntParamAction(UpdateTutorialProgression,aTutorialStep));
      }
    }
  }
}
