/*
 * Plays a rarity-specific effect clip on a movie clip. Start builds the clip asynchronously and
 * OnCreated marks it loaded. PlayStartFx picks either the shared opening clip or the rarity "in"
 * clip. A one-shot completion handler then chains "in" into "idle".
 */
using allalor.common.utils;
using FrimaEngine;
using allalor.common.patterns;
using UnityEngine;

[RequireComponent(typeof(UMCAnimation))]
public class GachaFx : UnityBehaviour
{
	private UMCAnimation mAnimation;
	private ERarity mRarity;
	private bool mIsLoaded = false;

	private string mCurrentAnimName = string.Empty;

	public void Start()
	{
		mAnimation = UnityUtils.GetComponentSafe<UMCAnimation>(this.gameObject);
		mAnimation.Create(this.GetComponent<RuntimeMovieClip>(), OnCreated);
	}

	/// <summary>
	/// On a first opening this plays the shared opening clip, otherwise the rarity "in" clip. The
	/// completion handler is attached after either one and removes itself after a single
	/// completion.
	/// </summary>
	public void PlayStartFx(ERarity aRarity, bool aFirstTime)
	{
		mRarity = aRarity;
		if (!aFirstTime)
		{
			PlayRarityAnim("in");
		}
		else
		{
			mAnimation.Play("openning_in", true);
		}

		mAnimation.AddCompletedEventHandler(OnCompleted);
	}

	public void PlayEndFx()
	{
		PlayRarityAnim("out");
	}

	private void PlayRarityAnim(string aAnimName)
	{
		// Until OnCreated has run, nothing plays and mCurrentAnimName keeps its old value. An
		// unknown rarity also returns without updating it. Example: RARE with "in" plays
		// "rare_in".
		if (mIsLoaded)
		{
			switch (mRarity)
			{
				case ERarity.COMMON:
					mAnimation.Play("common_" + aAnimName, true);
					break;
				case ERarity.RARE:
					mAnimation.Play("rare_" + aAnimName, true);
					break;
				case ERarity.EPIC:
					mAnimation.Play("epic_" + aAnimName, true);
					break;
				case ERarity.LEGENDARY:
					mAnimation.Play("legendary_" + aAnimName, true);
					break;
				default:
					return;
			}

			mCurrentAnimName = aAnimName;
		}
	}

	private void OnCompleted(MovieClipSkeleton aSender)
	{
		if (mCurrentAnimName == "in")
		{
			PlayRarityAnim("idle");
		}

		mAnimation.RemoveCompletedEventHandler(OnCompleted);
	}

	private void OnCreated(MovieClipSkeleton aSender)
	{
		mIsLoaded = true;
	}
}
