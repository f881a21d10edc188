using System;
using System.Collections.Generic;
using System.IO;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.rpc.messaging;
using com.garrarel.snowstorm.rpc.messaging.rpc;
using com.garrarel.snowstorm.rpc.utils;
using com.garrarel.snowstorm.rpcs;
using allalor.common.log;
using allalor.common.patterns;
using Snowstorm.AllalorEngine;
using Snowstorm.Serialization.Amf;

namespace UnityEngine
{
	/// <summary>
	/// Keeps RPC requests that could not be sent in the selected profile's save file. They are
	/// restored on load and resent when the dequeue condition returns true.
	/// </summary>
	[AddComponentMenu("SnowStorm/OfflineRequestQueue")]
	public class OfflineRequestQueue : MonoBehaviour
	{
		#region Variables

		/// <summary>
		/// Data loaded from the profile is held here until the next Update deserialises it on the
		/// main thread.
		/// </summary>
		private byte[] bytebuff;

		private RemoteProcedureRequestQueue rpcRequestQueue;

		public DequeueMode dequeueMode = DequeueMode.Manually;
		private SendRequestCondition sendRequestCondition;
		public event Action<Exception> OnDeserializationError;

		/// <summary>
		/// Key of this queue's record in ProfileManager; changing it orphans data saved under the
		/// old key.
		/// </summary>
		public string fileName = "69672B63-C0EA-42D0-B488-971E32C3DDFC";
		public int version = 1;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the current instance of the OfflineRequestQueue, if it exists.
		/// The OfflineRequestQueue can only be created via Unity3D editor and will happen automatically along with RPCManager
		/// when Use Offline Queue option is checked in the CommunicationManager.
		/// </summary>
		public static OfflineRequestQueue Instance { get; private set; }

		public bool isReady { get; private set; }

		#endregion

		[Serializable]
		public enum DequeueMode
		{
			Manually,
			CustomCondition
		}

		private void Awake()
		{
			// Only the first instance survives; any later copy destroys its whole GameObject.
			if (Instance == null)
			{
				Instance = this;
			}
			else
			{
				DestroyImmediate(gameObject);
				return;
			}

			rpcRequestQueue = Singleton<RPCManager>.Instance.RPCRequestQueue;
			sendRequestCondition=  ()=> false;     // By default should not trigger the dequeue condition. User can set it up with AddCustomCondition.
		}

		private void Start()
		{
			// Create a record in the ProfileManager.
			ProfileManager.InstanceQuick.Register(fileName, Load, Save, Reset, version, true);
		}

		/// <summary>
		/// The name is lower-cased, so names differing only in case map to the same profile. Saving
		/// and sending stay off until this has been called.
		/// </summary>
		public void SelectProfile(string profileName)
		{
			profileName = profileName.ToLower();
			Singleton<ProfileManager>.Instance.SelectProfile(profileName);
			ProfileManager.InstanceQuick.LoadDataFromFile(fileName, true);

			// Only fire condition detection after profile has been selected
			isReady = true;
		}

		/// <summary>
		/// The condition is ignored, with a warning, unless dequeueMode was already CustomCondition
		/// when this is called.
		/// </summary>
		public void AddCustomCondition(SendRequestCondition condition)
		{
			if (dequeueMode != DequeueMode.CustomCondition)
			{
				Log.Warning("AddCustomCondition is only available when the Dequeue Mode of OfflineRequestQueue is set to CustomCondition.");
			}
			else
				sendRequestCondition = condition;
		}

		private void Update()
		{
			if (bytebuff != null)
			{
				DeserializeAndEnqueue();
			}

			TriggerSave();
		}

		/// <summary>
		/// Saves whenever the queue has changed. When the condition holds and the queue is not
		/// empty, it sends queued requests and saves straight away.
		/// </summary>
		private void TriggerSave()
		{
			if (!isReady)
				return;

			if (rpcRequestQueue.IsDirty)
			{
				ProfileManager.InstanceQuick.SaveDataToFile(fileName, true);
				rpcRequestQueue.IsDirty = false;
			}
			if ( sendRequestCondition() && !rpcRequestQueue.IsEmpty())
			{
				Singleton<RPCManager>.Instance.SendQueuedRequest();

				// We can't wait for the AllalorSnowStormEvent.RequestSent to trigger because that event
				// may never be fired if there is a serialization exception.

				// This is a work-around because the request queue by default does not remove its requests on failed serialization.
				// This can be resolved from the BinarySerializer class.
				ProfileManager.InstanceQuick.SaveDataToFile(fileName, true);
			}
		}

		/// <summary>
		/// Any read failure drops the data, so nothing is restored for this profile.
		/// </summary>
		private void Load(BinaryReader binaryReader, int version)
		{
			try
			{
				OptimizedSerialization.OptzSerializer<byte[]>.Read(binaryReader, ref bytebuff);
			}
			catch (Exception ex)
			{
				var str = "OfflineRequestQueue is not currently supported on the web player. Feature coming soon.\n";
				var exc = new NotSupportedException(str, ex);
				Log.Error((exc).ToString());
				bytebuff = null;
			}
		}

		/// <summary>
		/// Replaces the live queue with the saved requests. If parsing fails, the queue is cleared
		/// and the empty state is written back to the profile, discarding the saved file's
		/// contents.
		/// </summary>
		private void DeserializeAndEnqueue()
		{
			if (bytebuff == null)
				return;

			List<RemoteProcedureRequest> result = null;
			try
			{
				result = AmfUtils.Deserialize<List<RemoteProcedureRequest>>(bytebuff);
			}
			catch (Exception deserializeEx)
			{
				Log.Error("Failed to deserialize offline request queue -> {0}", deserializeEx);
				var handler = OnDeserializationError;
				if (handler != null)
				{
					handler(deserializeEx);
				}				
				bytebuff = null;
				rpcRequestQueue.Clear();
				ProfileManager.InstanceQuick.SaveDataToFile(fileName, true);
				Log.Debug("Since deserialization exception occured, offline request file has been deleted.");
			}
			finally
			{
				// Reset state
				bytebuff = null;
				rpcRequestQueue.Clear();
				if (result != null && result.Count > 0)
				{
					rpcRequestQueue.Enqueue(result);
				}
				rpcRequestQueue.IsDirty = false;
			}
		}

		private void Save(BinaryWriter binaryWriter)
		{
			var remoteProcedureRequests = new List<RemoteProcedureRequest>(rpcRequestQueue.ToArray());
			var bytebuff = AmfUtils.Serialize(remoteProcedureRequests);
			OptimizedSerialization.OptzSerializer<byte[]>.Write(binaryWriter, bytebuff);
		}
		
		private void Reset()
		{
			Log.Info("OfflineRequestQueue.Reset() => Not implemented.");
		}

		public delegate bool SendRequestCondition();
	}
}
