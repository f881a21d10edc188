using System;
using System.Collections.Generic;
using System.Linq;
using com.garrarel.snowstorm.core.module.versioning.messaging;
using com.garrarel.snowstorm.rpc.request;
using com.garrarel.snowstorm.rpc.attributes;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using com.garrarel.snowstorm.versioning;
using com.garrarel.snowstorm.versioning.census;
using com.garrarel.snowstorm.versioning.loaders;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.template.loaders;
using allalor.common.log;
using allalor.common.patterns;

namespace com.garrarel.snowstorm.core.module.versioning
{
	/// <summary>
	///     Module that helps using the versioning service.
	/// </summary>
	public class VersioningModule : BaseModule
	{
		/// <summary>
		/// Built by casting the server's cacheLockState. Only Locked puts off loading.
		/// </summary>
		public enum ServerCacheLockState : byte
		{
			Locked,
			Invalidate,
			Unlocked
		}

		protected com.garrarel.snowstorm.versioning.loaders.JSONLoader JsonLoader;
		protected TemplateLoader TemplateLoader;
		private string _rpcLockToken;
		
		protected List<QueuedLoadingState> QueuedLoadingStates = new List<QueuedLoadingState>();

		/// <summary>
		/// Event fired when a 'HotReloadIncoming' notification is received by the client.
		/// </summary>
		public event Action OnHotReloadingIncoming;
		protected virtual void RaiseHotReloadingIncoming()
		{
			// Copying the delegate to a local keeps the null check and the call on the same set of
			// handlers.
			var evt = OnHotReloadingIncoming;
			if (evt != null)
			{
				evt();
			}
		}

		public delegate void NewVersionPushedDelegate(int newCensusVersion);
		/// <summary>
		/// Event fired when a 'NewVersionPushed' notification is received by the client.
		/// </summary>
		public event NewVersionPushedDelegate OnNewVersionPushed;
		protected virtual void RaiseNewVersionPushed(int newCensusVersion)
		{
			var evt = OnNewVersionPushed;
			if (evt != null)
			{
				evt(newCensusVersion);
			}
		}


		public delegate void NewVersionReloadCompleteDelegate(bool success);
		/// <summary>
		/// Event fired when we get the new version and templates have been reloaded.
		/// </summary>
		public event NewVersionReloadCompleteDelegate OnNewVersionReloadComplete;
		protected virtual void RaiseNewVersionReloadComplete(bool success)
		{
			var evt = OnNewVersionReloadComplete;
			if (evt != null)
			{
				evt(success);
			}
		}

		public delegate void NewOrUpdatedCensusItemsReadyDelegate(IEnumerable<CensusItem> censusItems);
		/// <summary>
		/// Event fired when new or updated census items have been added to the local census cache and are ready to be used.
		/// </summary>
		public event NewOrUpdatedCensusItemsReadyDelegate OnNewOrUpdatedCensusItemsReady;
		protected virtual void RaiseNewOrUpdatedCensusItemsReady(IEnumerable<CensusItem> censusItems)
		{
			var evt = OnNewOrUpdatedCensusItemsReady;
			if (evt != null)
			{
				evt(censusItems);
			}
		}

		/// <summary>
		/// Indicates if the various loaders used by this module have been set.
		/// Will return 'false' if any of the loaders used by this module is null.
		/// See the 'SetLoaders' method for more information.
		/// </summary>
		public bool AreLoadersSet { get { return TemplateLoader != null && JsonLoader != null; } }

		/// <summary>
		/// One entry per caller of RequestVersionAndLoadCensusAndTemplates; either callback may be
		/// null.
		/// </summary>
		protected class QueuedLoadingState
		{
			public Action<bool> CompletionCallback;
			public Action<CensusItem, Template> TemplateLoadedCallback;
		}

		protected VersionData LastReceivedVersionData { get; set; }
		public string CdnPath
		{
			get { return LastReceivedVersionData != null ? LastReceivedVersionData.cdnPath : null; }
		}
		public int? CurrentVersion
		{
			get { return LastReceivedVersionData != null ? LastReceivedVersionData.version : (int?) null; }
		}
		/// <summary>
		/// Stays null until a load or reload finishes for the first time.
		/// </summary>
		public int? CurrentLoadedVersion { get; protected set; }
		protected bool GotVersionDuringServerReload { get; set; }

		/// <summary>
		/// Set the various loaders (in this module, a template loader and a json loader) used by this module.
		/// </summary>
		/// <remarks>This method must be called before using other methods of this class.</remarks>
		public virtual void SetLoaders(TemplateLoader templateLoader, com.garrarel.snowstorm.versioning.loaders.JSONLoader jsonLoader)
		{
			if (templateLoader == null) throw new ArgumentNullException("templateLoader");
			if (jsonLoader == null) throw new ArgumentNullException("jsonLoader");

			TemplateLoader = templateLoader;
			JsonLoader = jsonLoader;
		}

		protected virtual string BuildCensusPath(int censusVersion, string censusFileName)
		{
			// For example, version 12 and "census.json" give "versioning/V12/census.json".
			return string.Format("versioning/V{0}/{1}", censusVersion, censusFileName);
		}

		protected static void NotifyLoadComplete(IEnumerable<QueuedLoadingState> toNotify, bool success)
		{
			foreach (QueuedLoadingState queueState in toNotify)
			{
				if (queueState.CompletionCallback != null)
				{
					queueState.CompletionCallback(success);
				}
			}
		}

		protected static void NotifyItemLoadComplete(IEnumerable<QueuedLoadingState> toNotify, CensusItem censusItem, Template template)
		{
			foreach (QueuedLoadingState queueState in toNotify)
			{
				if (queueState.TemplateLoadedCallback != null)
				{
					queueState.TemplateLoadedCallback(censusItem, template);
				}
			}
		}

		/// <summary>
		/// An item counts when its id is absent from the old items or its version is strictly
		/// higher. For example, old {A:3, C:2} and new {A:4, B:1, C:2} yield A and B. The old ids
		/// must be unique, because ToDictionary throws on duplicate keys.
		/// </summary>
		protected virtual IEnumerable<CensusItem> FilterNewAndAddedCensusItems(IEnumerable<CensusItem> oldCensusItems, IEnumerable<CensusItem> newCensusItems)
		{
			var oldVersionsById = oldCensusItems.ToDictionary(ci => ci.Id, ci => ci.Version);

			return newCensusItems.Where(item =>
			{
				int oldVersion;
				if (oldVersionsById.TryGetValue(item.Id, out oldVersion))
				{
					return item.Version > oldVersion;
				}
				return true;
			});
		}

		protected void GetTemplateVersion()
		{
			// The lock state is read before the temporary unlock, so the lock is taken again only
			// if it was held.
			bool isRpcLocked = IsRPCLocked;
			// As this rpc can be called during the initialization sequence, 
			// the rpc lock needs to be unlocked temporarily if it's locked, 
			// so that the versising module rpc requests can proceed. 
			// The lock will be re-locked during the version and template census loading to make sure template loading 
			// completes before allowing new rpcs to proceed.
			if (isRpcLocked)
			{
				RPCLock.Unlock(_rpcLockToken);
			}

			RPC(RequestInfo.OnlineOnly("GetVersion"));

			if (isRpcLocked)
			{
				_rpcLockToken = RPCLock.Lock();
			}
		}

		[Response("GetVersion")]
		protected virtual void OnGetTemplateVersion(VersionData serverVersionInfo)
		{
			LastReceivedVersionData = serverVersionInfo;
			var serverCacheState = (ServerCacheLockState) serverVersionInfo.cacheLockState;
			// Locked means the server is in the middle of a reload. Loading is then put off until
			// the NewVersionPushed notification brings the version to use.
			GotVersionDuringServerReload = serverCacheState == ServerCacheLockState.Locked;

			// Set before any load, so census paths resolve against the CDN path from this
			// response.
			JsonLoader.SetBasepath(CdnPath);

			if (!GotVersionDuringServerReload)
			{
				LoadTemplates(serverVersionInfo.version);
			}
		}

		[ExceptionHandler("GetVersion")]
		protected virtual void OnGetTemplateException(AppException exception)
		{
			Log.Fatal("Failed to request template version # from server :: {0}", exception);
			// Ends like a failed load: every waiting caller is told, and the lock GetTemplateVersion
			// took again is released.
			OnTemplateLoadComplete(false);
		}

		[Notification("HotReloadIncoming")]
		protected virtual void OnHotReloadIncomingNotification()
		{
			// Lock rpc system temporarily
			_rpcLockToken = RPCLock.Lock();

			RaiseHotReloadingIncoming();
		}

		[Notification("NewVersionPushed")]
		protected virtual void OnNewVersionPushedNotification(int newCensusVersion)
		{
			// Before any GetVersion response there is no census name to load from; the pending or
			// the next GetVersion brings the version in use.
			if (LastReceivedVersionData == null)
			{
				return;
			}

			// Keeps CurrentVersion in step with the pushed version, while CdnPath and the census
			// name stay from the last response.
			LastReceivedVersionData.version = newCensusVersion;

			// A version received during a server reload was never loaded, so this takes the
			// first-load path: queued callers are notified and no NewVersionPushed event is
			// raised. Otherwise the running game reloads through the hot-reload path.
			if (GotVersionDuringServerReload)
			{
				GotVersionDuringServerReload = false;

				LoadTemplates(newCensusVersion);
			}
			else
			{
				RaiseNewVersionPushed(newCensusVersion);
				ReloadTemplates(newCensusVersion);
			}
		}

		protected virtual void LoadTemplates(int censusVersion)
		{
			// Each loaded template is passed to every queued caller. The reload path passes no
			// item callback.
			Action<CensusItem, Template> itemLoadCallback = (censusItem, template) => NotifyItemLoadComplete(QueuedLoadingStates, censusItem, template);

			LoadCensusAndTemplatesImpl(censusVersion, OnTemplateLoadComplete, itemLoadCallback);
		}

		protected virtual void ReloadTemplates(int censusVersion)
		{
			LoadCensusAndTemplatesImpl(censusVersion, OnTemplateReloadComplete);
		}

		protected virtual void LoadCensusAndTemplatesImpl(int censusVersion, Action<bool> completionCallback, Action<CensusItem, Template> itemLoadCallback = null)
		{
			// If this version is already loaded, report success at once without fetching the
			// census again.
			if (CurrentLoadedVersion == censusVersion)
			{
				completionCallback(true);
			}
			else
			{
				var censusCache = CensusCache.Instance;
				// Copy the values before loading, because the census load changes the cache. This
				// snapshot is the baseline used to find new or changed items.
				var oldCensusItems = new List<CensusItem>(censusCache.Cache.Values);

				CensusLoadingUtils.Load(BuildCensusPath(censusVersion, LastReceivedVersionData.censusName), censusVersion, JsonLoader, censusLoadSuccess =>
				{
					if (!censusLoadSuccess)
					{
						completionCallback(false);
					}
					else
					{
						var allCensusItems = censusCache.Cache.Values;
						var loadedCensusItems = FilterNewAndAddedCensusItems(oldCensusItems, allCensusItems).ToList();
						// Only items of type TEMPLATE go to the template loader.
						var toReload = loadedCensusItems.Where(ci => ci.CensusItemType == "TEMPLATE");

						// Raised before template loading starts. It covers every new or changed
						// item, not only templates.
						RaiseNewOrUpdatedCensusItemsReady(loadedCensusItems);

						// Captured by the per-item callback and set to false by any null template,
						// so the final completion reports whether every template loaded.
						var allSuccessful = true;
						TemplateLoader.Load(toReload, JsonLoader, loadState =>
						{
							// Set whenever the loader finishes, whether or not every template
							// loaded.
							CurrentLoadedVersion = censusVersion;
							completionCallback(allSuccessful);
						}, (censusItem, template) =>
						{
							if (template == null) allSuccessful = false;
							if (itemLoadCallback != null) itemLoadCallback(censusItem, template);
						});
					}
				});
			}
		}

		protected virtual void OnTemplateLoadComplete(bool success)
		{
			// The queue is emptied before the callers are told, so one may ask again from its
			// callback and start a new GetVersion.
			var toNotify = QueuedLoadingStates.ToList();
			QueuedLoadingStates.Clear();
			NotifyLoadComplete(toNotify, success);
			// The lock is held here only if GetTemplateVersion locked it again, so it is released
			// only in that case.
			if (IsRPCLocked)
			{
				// Release the lock, allowing rpc:s to proceed
				RPCLock.Unlock(_rpcLockToken);
			}
		}

		protected virtual void OnTemplateReloadComplete(bool success)
		{
			if (!success)
			{
				Log.Fatal("Template reloading failed, game is now probably in an unrecoverable state!");
			}

			// Listeners are told the outcome before the lock taken on HotReloadIncoming is
			// released.
			RaiseNewVersionReloadComplete(success);

			// Release the lock, allowing rpc:s to proceed
			RPCLock.Unlock(_rpcLockToken);
		}


		/// <summary>
		/// Retreive from server the current census version, then load the mentionned census along with its templates.
		/// 
		/// This method gets called by the host template module to know when and if the template loading went OK.
		/// </summary>
		/// <param name="completionCallback">A callback to notify that all the loading (including RPCs if changed in the meantime) is complete.</param>
		/// <param name="templateLoadedCallback">A callback to notify when a template has been loaded.</param>
		public virtual void RequestVersionAndLoadCensusAndTemplates(Action<bool> completionCallback, Action<CensusItem, Template> templateLoadedCallback = null)
		{
			// Both loaders are needed before anything is queued, so a missing loader never leaves
			// a caller waiting.
			if (TemplateLoader == null) throw new InvalidOperationException("'templateLoader' not set, 'SetLoaders' needs to be called before this.");
			if (JsonLoader == null) throw new InvalidOperationException("'jsonLoader' not set, 'SetLoaders' needs to be called before this.");

			var queueState = new QueuedLoadingState
			{
				CompletionCallback = completionCallback,
				TemplateLoadedCallback = templateLoadedCallback
			};
			QueuedLoadingStates.Add(queueState);
			
			// Only the first queued request sends GetVersion. Later callers wait in the queue and
			// are notified by the same completion, so several requests cause one server round
			// trip.
			if (QueuedLoadingStates.Count == 1)
			{
				GetTemplateVersion();
			}
		}
	}
}
