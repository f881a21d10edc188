/*
 * Counts seconds without key or mouse input. Once the count reaches AFKTimeout while a registered
 * channel is connected, it disconnects every connected channel and raises OnUserAFK.
 */
using System;
using System.Collections.Generic;
using com.garrarel.snowstorm.communication.channel;
using UnityEngine;

namespace com.garrarel.snowstorm.communication
{
	/// <summary>
	/// Watches the player's input; after <see cref="AFKTimeout" /> seconds without any, disconnects the registered
	/// channels and raises <see cref="OnUserAFK" />.
	/// </summary>
	public class CommunicationAFKHandler : MonoBehaviour
	{
		public float AFKTimeout = 600f;

		private readonly List<AbstractChannel> channels = new List<AbstractChannel>();
		private Vector3 lastMousePosition;
		private float idleTime;

		public event Action OnUserAFK;

		public void RegisterChannel(AbstractChannel channel)
		{
			if (!channels.Contains(channel))
				channels.Add(channel);
		}

		private void Update()
		{
			if (Input.anyKey || Input.mousePosition != lastMousePosition)
			{
				lastMousePosition = Input.mousePosition;
				idleTime = 0f;
				return;
			}
			// Unscaled time keeps counting when the game's time scale is zero.
			idleTime += Time.unscaledDeltaTime;
			// idleTime is not reset after firing, so only fresh input restarts the count.
			if (idleTime < AFKTimeout || !channels.Exists(c => c.Connected))
				return;
			foreach (var channel in channels)
			{
				if (channel.Connected)
					channel.Disconnect(() => { });
			}
			var handler = OnUserAFK;
			if (handler != null)
				handler();
		}
	}
}
