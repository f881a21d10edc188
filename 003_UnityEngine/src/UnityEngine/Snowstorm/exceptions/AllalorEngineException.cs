/*
 * Defines an Exception subclass whose three constructors only forward an optional message and
 * inner exception to the base.
 */
using System;

namespace UnityEngine.Snowstorm.exceptions
{
	public class AllalorEngineException : Exception
	{
		public AllalorEngineException()
		{
		}

		public AllalorEngineException(string message)
			: base(message)
		{
		}

		public AllalorEngineException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
