using System.Collections.Generic;
using com.garrarel.snowstorm.communication.driver;
using UnityEngine;

namespace com.garrarel.snowstorm.communication
{
	/// <summary>
	/// Updates the drivers added to it once per frame, so their inbound messages are handled on the main thread.
	/// </summary>
	public class CommunicationUpdaterScript : MonoBehaviour
	{
		private readonly List<CommunicationDriverBase> drivers = new List<CommunicationDriverBase>();

		public void AddDriver(CommunicationDriverBase driver)
		{
			if (!drivers.Contains(driver))
				drivers.Add(driver);
		}

		private void Update()
		{
			foreach (var driver in drivers.ToArray())
				driver.Update();
		}
	}
}
