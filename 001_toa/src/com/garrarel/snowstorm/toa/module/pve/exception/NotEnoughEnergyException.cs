/*
 * Exception type with no data of its own, derived from the messaging layer's client exception.
 */
using allalor.common.log;
using allalor.common.patterns;
using FrimaEngine;

namespace com.garrarel.snowstorm.toa.module.pve.exception
{
	public class NotEnoughEnergyException : com.garrarel.snowstorm.communication.messaging.exceptions.ClientException
	{
	    public NotEnoughEnergyException()
	    {
	    }
	}
	
}
