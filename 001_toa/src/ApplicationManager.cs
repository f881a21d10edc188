/*
 * Resets the static launch flag and keeps this object across scene loads.
 */
using UnityEngine;

[FrimaManagerLauncher]
public class ApplicationManager : FrimaEngine.UnityBehaviour {

	public static bool mIsAppLaunched = false;

	void Awake ()
	{
		mIsAppLaunched = false;
		GameObject.DontDestroyOnLoad(this.gameObject);
	}
}
