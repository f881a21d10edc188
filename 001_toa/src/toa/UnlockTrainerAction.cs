/*
 * Queued action that replays an unlock request. When processed, it hands the stored delegate the
 * trainer template id and result callback captured at construction.
 */
using com.garrarel.snowstorm.toa.module.trainer.component;
using System;

namespace toa{
  class UnlockTrainerAction : BaseToaAction {
    Action<string, Action<CTrainer>> mAction;
    string mTrainerTemplateId;
    Action<CTrainer> mCallback;

    public UnlockTrainerAction(Action<string, Action<CTrainer>> aAction, string aTrainerTemplateId, Action<CTrainer> aCallback) {
      mAction = aAction;
      mTrainerTemplateId = aTrainerTemplateId;
      mCallback = aCallback;
    }

    public override void ProcessAction() {
      mAction(mTrainerTemplateId,mCallback);
    }
  }
}
