/*
 * Listens to the versioning module's hot-reload events for as long as its GameObject lives, and
 * reloads the parameter configurations when a new version finishes reloading successfully.
 * Subscriptions are made in Start and removed in OnDestroy. The other three handlers are empty.
 */
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.core.module.versioning;
using FrimaEngine;
using allalor.common.log;
using allalor.common.patterns;
using UnityEngine;

public class HotReloadingHandler : MonoBehaviour {

	#region Private Variables

	VersioningModule mVersionningModule;

	#endregion

	#region Unity Life cycle

	void OnDestroy()
	{
		// The null check covers an object destroyed before Start ran, when no module had been
		// fetched.
		if(mVersionningModule != null)
		{
			mVersionningModule.OnHotReloadingIncoming -= OnHotReloadingIncoming;
			mVersionningModule.OnNewVersionPushed -= OnNewVersionPushed;
			mVersionningModule.OnNewOrUpdatedCensusItemsReady -= OnNewOrUpdatedCensusItemsReady;
			mVersionningModule.OnNewVersionReloadComplete -= OnNewVersionReloadComplete;
		}
	}

	#endregion MonoBehaviour

	#region Private methods

	void OnHotReloadingIncoming()
	{
	}

	void OnNewOrUpdatedCensusItemsReady(System.Collections.Generic.IEnumerable<com.garrarel.snowstorm.versioning.census.CensusItem> aCensusItems)
	{
	}

	void OnNewVersionPushed(int aNewCensusVersion)
	{
	}

	void OnNewVersionReloadComplete(bool aSuccess)
	{
		// After a failed reload the current configurations stay in place.
		if( aSuccess )
		{
			ParameterManager.Instance.LoadConfigurations();
		}
	}

	void Start()
	{
		// A null VersioningModule from the module manager would throw on the first subscription.
		mVersionningModule = Singleton<ModuleManager>.Instance.GetModule<VersioningModule>();
		mVersionningModule.OnHotReloadingIncoming += OnHotReloadingIncoming;
		mVersionningModule.OnNewVersionPushed += OnNewVersionPushed;
		mVersionningModule.OnNewOrUpdatedCensusItemsReady += OnNewOrUpdatedCensusItemsReady;
		mVersionningModule.OnNewVersionReloadComplete += OnNewVersionReloadComplete;
	}

	#endregion Private methods
}
