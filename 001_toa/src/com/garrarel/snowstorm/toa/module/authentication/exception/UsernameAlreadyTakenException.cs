/*
 * Exception type with only a parameterless constructor, derived from the messaging layer's user
 * exception.
 */
using allalor.common.log;
using allalor.common.patterns;
using FrimaEngine;

namespace com.garrarel.snowstorm.toa.module.authentication.exception
{
	public class UsernameAlreadyTakenException  : com.garrarel.snowstorm.communication.messaging.exceptions.UserException
	{
	    public UsernameAlreadyTakenException()
	    {
	    }
	}
	
}
