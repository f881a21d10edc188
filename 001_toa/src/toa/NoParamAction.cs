/*
 * Queued action wrapper that runs a stored parameterless delegate when processed.
 */
using System;

namespace toa{
  class NoParamAction : BaseToaAction {
    Action mAction;

    public NoParamAction(Action aAction) {
      mAction = aAction;
    }

    public override void ProcessAction() {
      mAction();
    }
  }
}
