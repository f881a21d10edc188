using System;
using System.Collections;
using allalor.common.log;
using UnityEngine;

namespace com.garrarel.snowstorm.versioning.unity.loaders.scripts
{
	/// <summary>
	/// Runs the downloads of census and template files as coroutines.
	/// </summary>
	public class JSONLoadingScript : MonoBehaviour
	{
		/// <summary>Downloads the file, trying again up to <paramref name="retries" /> times; calls back with its text or null.</summary>
		public void Download(string url, int retries, float retryDelay, Action<string> onLoaded)
		{
			StartCoroutine(DownloadRoutine(url, retries, retryDelay, onLoaded));
		}

		private IEnumerator DownloadRoutine(string url, int retries, float retryDelay, Action<string> onLoaded)
		{
			for (int attempt = 0; ; attempt++)
			{
				using (var www = new WWW(url))
				{
					while (!www.isDone)
						yield return null;
					if (string.IsNullOrEmpty(www.error))
					{
						onLoaded(www.text);
						yield break;
					}
					Log.Warning("Download of '{0}' failed: {1}", url, www.error);
				}
				if (attempt >= retries)
				{
					onLoaded(null);
					yield break;
				}
				yield return new WaitForSeconds(retryDelay);
			}
		}
	}
}
