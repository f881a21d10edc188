/*
 * Queued action wrapper that calls a stored string delegate with the parameter captured at
 * construction.
 */
using System;
using toa;
using allalor.common.log;

namespace toa{
  class StringAction : BaseToaAction {
    Action<string> mAction;
    string mParameter;

    public StringAction(Action<string> aAction, string aStringParam) {
      mAction = aAction;
      mParameter = aStringParam;
    }

    public override void ProcessAction() {
      mAction(mParameter);
    }
  }
}
