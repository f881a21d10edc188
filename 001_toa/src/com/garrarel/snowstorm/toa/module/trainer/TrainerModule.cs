/*
 * Fetches the trainer list and unlocks trainers through server calls, then rebuilds the returned
 * entities with the prefab manager. Calls made while offline are queued and run again on
 * reconnection. IsLoaded stays false from Load until the list reply has been rebuilt.
 */
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.rpc.attributes;
using System.Collections.Generic;
using System;
using allalor.common.patterns;
using com.garrarel.snowstorm.toa.module.trainer.component;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.entitysystem.entity.messaging;
using com.garrarel.entitysystem.entity;
using com.garrarel.entitysystem.prefab;
using toa;

namespace com.garrarel.snowstorm.toa.module.trainer {
  public class TrainerModule : BaseModule, IModuleLoad {
    bool mIsLoaded;
    /// <summary>
    /// Only one callback is held: a second UnlockTrainer sent before the first reply overwrites the
    /// earlier callback.
    /// </summary>
    Action<CTrainer> mUnlockTrainerCallback;

    public TrainerModule() { }

    public bool IsLoaded() { return mIsLoaded; }
    public void Load() {
      mIsLoaded = false;

      LoadTrainerList();
    }

    public void LoadTrainerList() {
      if (ConnectionManager.Instance.IsConnected) {
        RPC(RequestInfo.OnlineOnly("LoadTrainerList"));
      } else {
        // Queues this same method, so the connection check is repeated when the action runs.
        ConnectionManager.Instance.AddActionToReconnectionQueue(new NoParamAction(LoadTrainerList));
      }
    }

    public void UnlockTrainer(string trainerTemplateId,Action<CTrainer> aCallback) {
      if (ConnectionManager.Instance.IsConnected) {
        // Stored only on the online path; the offline path carries the callback inside the queued
        // action instead.
        mUnlockTrainerCallback = aCallback;
        RPC(RequestInfo.OnlineOnly("UnlockTrainer",trainerTemplateId));
      } else {
        ConnectionManager.Instance.AddActionToReconnectionQueue(new UnlockTrainerAction(UnlockTrainer, trainerTemplateId, aCallback));
      }
    }

    [Response("LoadTrainerList")]
    void OnLoadTrainerList(List<TransportEntity> aTrainerList) {
      Singleton<PrefabManager>.Instance.Reconstruct(aTrainerList);

      mIsLoaded = true;
    }

    [Response("UnlockTrainer")]
    void OnUnlockTrainer(TransportEntity aTrainer) {
      var tEntity = Singleton<PrefabManager>.Instance.Reconstruct(aTrainer);

      if (mUnlockTrainerCallback != null) {
        var tCTrainer = tEntity.GetComponentByType<CTrainer>();
        mUnlockTrainerCallback(tCTrainer);
        // Cleared after use, so a later reply with no new request calls nothing.
        mUnlockTrainerCallback = null;
      }
    }
  }
}
