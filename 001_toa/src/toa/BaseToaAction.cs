/*
 * Base for deferred work whose ProcessAction runs when ConnectionHandler completes a login.
 */
namespace toa
{
    public abstract class BaseToaAction
    {
        public abstract void ProcessAction();
    }
}
