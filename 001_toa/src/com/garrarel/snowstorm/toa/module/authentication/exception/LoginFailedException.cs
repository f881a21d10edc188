/*
 * Exception type for a failed login, adding nothing to UserException.
 */
using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.toa.module.authentication.exception
{

    public class LoginFailedException : UserException
    {
        public LoginFailedException()
        { }
    }
}
