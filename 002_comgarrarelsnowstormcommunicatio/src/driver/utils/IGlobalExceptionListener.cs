/*
 * Callback contract that receives user, client and server exceptions, each together with the
 * RequestTask it belongs to.
 */
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.communication.task;

namespace com.garrarel.snowstorm.communication.driver.utils
{
    public interface IGlobalExceptionListener
    {
        void OnUserException(UserException exception, RequestTask task);

        void OnClientException(ClientException exception, RequestTask task);

        void OnServerException(ServerException exception, RequestTask task);
    }
}
