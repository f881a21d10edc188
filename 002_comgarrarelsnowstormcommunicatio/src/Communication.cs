using System;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.session;

namespace com.garrarel.snowstorm.communication
{
	/// <summary>
	/// The goal of this class is to easily expose definitions of general methods that need static access.
	/// </summary>
	public static class Communication
	{
		#region State

		private static CommunicationDriverBase _mainDriver;

		/// <summary>
		/// The driver that will be main by default all the time. Change this driver to have change in every part of the project.
		/// When changed for another driver, the session information of the current driver are not copied automatically to the new
		/// driver. Make sure to take them by yourself if you need it.
		/// </summary>
		public static CommunicationDriverBase MainDriver
		{
			get
			{
				return _mainDriver;
			}
			set
			{
				_mainDriver = value;
                // Taking a local copy means a handler that subscribes during the call will not run
                // in this same call.
                var handler = OnMainDriverSet;
                if (handler != null)
                {
                    handler(_mainDriver);
                }
                // Subscribers run only once, for the next assignment; afterwards the event is
                // reset to an empty delegate so it is never null.
                OnMainDriverSet = delegate {};
			}
		}

        public static event Action<CommunicationDriverBase> OnMainDriverSet;
		public static AbstractChannel MainChannel { get; set; }

		#endregion
	}
}
