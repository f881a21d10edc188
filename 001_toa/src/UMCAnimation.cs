/*
 * UMCAnimation wraps a RuntimeMovieClip. Init loads a clip asset, picks a skeleton and builds an
 * id-to-name table of animations, or Create adopts an existing clip. After that it exposes
 * playback, time scale, clip events, shader setup and bone anchor positions. Most members use
 * mRTMovieClip without checking it, so Init or Create must run before they are called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using FrimaEngine;

public class UMCAnimation : FrimaEngine.UnityBehaviour
{
	private UMCMaterialProperty 	mCustomShaderProperty;
	private FrimaEngine.MovieClipAsset 	mMCAsset;
	private FrimaEngine.RuntimeMovieClip 	mRTMovieClip;
	/// <summary>
	/// The armature index used for animation lookups; it comes from the skeleton name in
	/// InternalInit or from the clip's skeletonDataId in Create.
	/// </summary>
	private Byte 						mSkeletonID;

	/// <summary>
	/// Maps animation data id to name; it is filled by BuildLookupTable, and names equal to
	/// "unnamed" are excluded.
	/// </summary>
	private Dictionary<byte, string> 		mAnimationLookup	 = new Dictionary<byte, string>();

	/// <summary>
	/// CurrentDuration and CurrentTotalTimeSec both convert the total milliseconds to seconds, so
	/// 2500 ms gives 2.5; CurrentTime and CurrentTotalTime return raw milliseconds.
	/// </summary>
	public float CurrentDuration {
		get {
			return mRTMovieClip.totalTimeMilSec * 0.001f;
		}
	}
	public float CurrentTime {
		get {
			return mRTMovieClip.currentTimeMilSec;
		}
	}
	public float CurrentTimeScale {
		get { return mRTMovieClip.timeScale; }
		set { mRTMovieClip.timeScale = value; }
	}
	public float CurrentTimeSec {
		get {
			return mRTMovieClip.currentTimeMilSec * 0.001f;
		}
	}
	public float CurrentTotalTime {
		get {
			return mRTMovieClip.totalTimeMilSec;
		}
	}
	public float CurrentTotalTimeSec {
		get {
			return mRTMovieClip.totalTimeMilSec * 0.001f;
		}
	}

	public UMCMaterialProperty CustomShader {
		get { return mCustomShaderProperty; }
	}
	public bool Flip {
		get { return mRTMovieClip.flipY; }
		set { mRTMovieClip.flipY = value; }
	}
	public bool IsPlaying {
		get { return mRTMovieClip.isPlaying; }
	}
	public byte SkeletonID {
		get { return mSkeletonID; }
	}

	public void AddCompletedEventHandler(FrimaEngine.MovieClipSkeleton.EventHandler aHandler)
	{
		mRTMovieClip.Completed += aHandler;
	}
	public void AddFrameEventHandler(FrimaEngine.MovieClipSkeleton.FrameEventHandler aHandler)
	{
		mRTMovieClip.FrameEvent += aHandler;
	}
	public void AddLoopCompletedEventHandler(FrimaEngine.MovieClipSkeleton.EventHandler aHandler)
	{
		mRTMovieClip.LoopCompleted += aHandler;
	}
	public void AddStartEventHandler(FrimaEngine.MovieClipSkeleton.EventHandler aHandler)
	{
		mRTMovieClip.Started += aHandler;
	}

	/// <summary>
	/// Switches an existing clip to the "Toa/Tint" shader, then adds a new UMCMaterialProperty on
	/// every call and caches it as CustomShader.
	/// </summary>
	public UMCMaterialProperty AddUMCMaterialProperty()
	{
		if(mRTMovieClip)
			mRTMovieClip.shaderId = FrimaEngine.MovieClipSystem.instance.InitShaders("Toa/Tint", true);

		mCustomShaderProperty = gameObject.AddComponent<UMCMaterialProperty>();

		return mCustomShaderProperty;
	}

	/// <summary>
	/// Caches a material property component already on the object, or null if there is none.
	/// </summary>
	public void Awake()
	{
		mCustomShaderProperty = gameObject.GetComponent<UMCMaterialProperty>();
	}

	public bool ContainAnimation(string aAnimName)
	{
		return mRTMovieClip.library.skeletons.armatures[mSkeletonID].animLookup.ContainsKey(aAnimName);
	}

	/// <summary>
	/// An already created clip is adopted and the callback runs at once. Otherwise the same steps
	/// wait for the Created event. The handler is first declared null so the lambda can refer to
	/// itself and unsubscribe after its first run.
	/// </summary>
	public void Create(RuntimeMovieClip aMovieClip, FrimaEngine.MovieClipSkeleton.EventHandler aCallback)
	{
		if(aMovieClip.isCreated)
		{
			mRTMovieClip = aMovieClip;
			mRTMovieClip.updateWhenOffscreen = true;
			mSkeletonID = mRTMovieClip.skeletonDataId;

			BuildLookupTable();
			aCallback(aMovieClip);
		}
		else
		{
			FrimaEngine.MovieClipSkeleton.EventHandler wrap = null;
			wrap = (lMC) => {
				mRTMovieClip = aMovieClip;
				mRTMovieClip.updateWhenOffscreen = true;
				mSkeletonID = mRTMovieClip.skeletonDataId;

				BuildLookupTable();
				aCallback(aMovieClip);

				aMovieClip.Created -= wrap;
			};
			aMovieClip.Created += wrap ;
		}

	}

	/// <summary>
	/// The bone index comes from TryGetBoneId with its bool result unchecked, and only the bounds
	/// check guards the array. Y is negated, both axes are divided by 100, and the transform
	/// position is added. For example, a bone at (150, 200) becomes (1.5, -2, 0) plus the position.
	/// Vector3.zero is returned when there is no clip, no skeleton (UInt16.MaxValue) or the bone is
	/// out of range.
	/// </summary>
	public Vector3 GetAnchorPosition(string aAnchorName, bool aIsGlobal = false)
	{
		if(mRTMovieClip)
		{
			Byte lBoneID;
			mRTMovieClip.TryGetBoneId(aAnchorName, out lBoneID);
			if(mRTMovieClip.skeletonId != UInt16.MaxValue)
			{
				FrimaEngine.Bone[] lBoneArr = FrimaEngine.MovieClipSystem.instance.GetBones(mRTMovieClip.skeletonId);
				if(lBoneID < lBoneArr.Length)
				{
					Vector3 lPos;
					if(aIsGlobal)
						lPos = new Vector3(lBoneArr[lBoneID].globalTransformBone.x, -lBoneArr[lBoneID].globalTransformBone.y, 0);
					else
						lPos = new Vector3(lBoneArr[lBoneID].originTransformBone.x, -lBoneArr[lBoneID].originTransformBone.y, 0);

					lPos.x = lPos.x / 100;
					lPos.y = lPos.y / 100;
					return lPos + transform.position;
				}
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// 57.29578 converts radians to degrees, and the Z angle is 270 minus that. A bone rotation of
	/// 0 gives 270 degrees, and π/2 gives 180 degrees.
	/// </summary>
	public Vector3 GetAnchorRotation(string aAnchorName, bool aIsGlobal = false)
	{
		if(mRTMovieClip)
		{
			Byte lBoneID;
			mRTMovieClip.TryGetBoneId(aAnchorName, out lBoneID);
			if(mRTMovieClip.skeletonId != UInt16.MaxValue)
			{
				FrimaEngine.Bone[] lBoneArr = FrimaEngine.MovieClipSystem.instance.GetBones(mRTMovieClip.skeletonId);
				if(lBoneID < lBoneArr.Length)
				{
					Quaternion lQuat;
					if(aIsGlobal)
						lQuat = Quaternion.AngleAxis( 270 - 57.29578f * lBoneArr[lBoneID].globalTransformBone.rotation, Vector3.forward);
					else
						lQuat = Quaternion.AngleAxis( 270 - 57.29578f * lBoneArr[lBoneID].originTransformBone.rotation, Vector3.forward);

					return lQuat.eulerAngles;
				}
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Searches the given armature's lookup for the name mapped to the id, and throws when no name
	/// matches.
	/// </summary>
	public string GetAnimName(Byte aDataId, Byte aAnimId)
	{
		foreach(var kvp in mRTMovieClip.library.skeletons.armatures[aDataId].animLookup)
		{
			if(kvp.Value == aAnimId)
				return kvp.Key;
		}

		throw new System.Exception("UMCAnimation - Missing animation");
	}

	/// <summary>
	/// Reads the cached table, so it returns an empty string for unknown ids and for animations
	/// named "unnamed".
	/// </summary>
	public string GetAnimNameById(byte aAnimDataId)
	{
		if (mAnimationLookup.ContainsKey(aAnimDataId))
			return mAnimationLookup[aAnimDataId];
		
		return string.Empty;
	}

	public BoneTransform3D GetBoneTransform(string aAnchorName)
	{
		return mRTMovieClip.GetBoneTransformInfo(aAnchorName);
	}
		
	public void Init(string aAssetName, bool aIsFlip = false)
	{
		InternalInit(aAssetName, string.Empty, aIsFlip);
	}

	public void Init(string aAssetName, string aSkeletonName, bool aIsFlip = false)
	{
		InternalInit(aAssetName, aSkeletonName, aIsFlip);
	}

	public bool IsAnchorExist(string aAnchorName)
	{
		Byte lBoneID;
		return mRTMovieClip && mRTMovieClip.TryGetBoneId(aAnchorName, out lBoneID);
	}

	/// <summary>
	/// Compares the looked-up value's hash code with the clip's current animation data id.
	/// </summary>
	public bool IsAnimPlaying(string aAnimName)
	{
		return mRTMovieClip.library.skeletons.armatures[mSkeletonID].animLookup[aAnimName].GetHashCode() == mRTMovieClip.animDataId;
	}

	/// <summary>
	/// Unlike Play, this passes ActionOnChildren.RESET and plays only names present in the current
	/// armature.
	/// </summary>
	public void PlayFromStart(string aAnimName)
	{
		ResetCurrentTimeScale();

		if(mRTMovieClip.library.skeletons.armatures!= null &&
			mRTMovieClip.library.skeletons.armatures.Length > mSkeletonID &&
			mRTMovieClip.library.skeletons.armatures[mSkeletonID].animLookup.ContainsKey(aAnimName))
			mRTMovieClip.GotoAndPlay(aAnimName, 0, -1, -1, ActionOnChildren.RESET, null);
	}

	/// <summary>
	/// Same as the other Play, but it also checks that skeletons is not null and passes aPlayTime
	/// where the other overloads pass -1.
	/// </summary>
	public void Play(string aAnimName, short aPlayTime)
	{
		ResetCurrentTimeScale();

		if(mRTMovieClip.library.skeletons != null &&
			mRTMovieClip.library.skeletons.armatures != null &&
			mRTMovieClip.library.skeletons.armatures.Length > mSkeletonID &&
			mRTMovieClip.library.skeletons.armatures[mSkeletonID].animLookup.ContainsKey(aAnimName))
			mRTMovieClip.GotoAndPlay(aAnimName, 0, -1, aPlayTime,  ActionOnChildren.NORMAL);
	}

	/// <summary>
	/// With aResetAnim false, an animation that is already current is not restarted.
	/// </summary>
	public void Play(string aAnimName, bool aResetAnim = true)
	{
		ResetCurrentTimeScale();

		if(mRTMovieClip.library.skeletons.armatures != null &&
			mRTMovieClip.library.skeletons.armatures.Length > mSkeletonID &&
			mRTMovieClip.library.skeletons.armatures[mSkeletonID].animLookup.ContainsKey(aAnimName))
			if(aResetAnim || !IsAnimPlaying(aAnimName))
				mRTMovieClip.GotoAndPlay(aAnimName, 0, -1, -1,  ActionOnChildren.NORMAL);
	}

	public void RemoveCompletedEventHandler(FrimaEngine.MovieClipSkeleton.EventHandler aHandler)
	{
		mRTMovieClip.Completed -= aHandler;
	}
	public void RemoveFrameEventHandler(FrimaEngine.MovieClipSkeleton.FrameEventHandler aHandler)
	{
		mRTMovieClip.FrameEvent -= aHandler;
	}
	public void RemoveLoopCompletedEventHandler(FrimaEngine.MovieClipSkeleton.EventHandler aHandler)
	{
		mRTMovieClip.LoopCompleted -= aHandler;

	}
	public void RemoveStartEventHandler(FrimaEngine.MovieClipSkeleton.EventHandler aHandler)
	{
		mRTMovieClip.Started -= aHandler;
	}

	public void ResetAndScaleTime(float aValue)
	{
		ResetCurrentTimeScale();
		CurrentTimeScale  = aValue;
	}

	public void ResetCurrentTimeScale()
	{
		if (mRTMovieClip != null)
			mRTMovieClip.ResetTimeScale();
	}

	public void Resume()
	{
		if (!mRTMovieClip.isPlaying)
			mRTMovieClip.Play();
	}

	public void SetFeatures(string[] aFeatureName)
	{
		if (mRTMovieClip != null)
			mRTMovieClip.SetFeatures(aFeatureName);
	}

	public void Stop()
	{
		mRTMovieClip.Stop();
	}

	public void UpdateTransform(string aAnchorName, Transform aTransform, bool aIsOriented = false)
	{
		mRTMovieClip.UpdateTransform(aAnchorName, aTransform, aIsOriented, false);
	}

	/// <summary>
	/// Adds entries without clearing, so a rebuild for another skeleton overwrites matching ids but
	/// keeps older ones.
	/// </summary>
	private void BuildLookupTable()
	{
		foreach (var animInfo in mRTMovieClip.library.skeletons.armatures[mSkeletonID].animLookup)
		{
			if (animInfo.Key != "unnamed")
				mAnimationLookup[animInfo.Value] = animInfo.Key;
		}
	}

	/// <summary>
	/// The RuntimeMovieClip is added only on the first init. The path is "MovieClips/" plus the
	/// asset name, with "SD" appended when BestResolutionIndex is 1 or more, and
	/// "MovieClips/Placeholder" is used when loading fails. An empty skeleton name keeps the
	/// current mSkeletonID, while an unknown name resets it to 0.
	/// </summary>
	private void InternalInit(string aAssetName, string aSkeletonName, bool aIsFlip = false)
	{
		if(mRTMovieClip == null)
			mRTMovieClip = gameObject.AddComponent<RuntimeMovieClip>();

		var lPath = "MovieClips/" + aAssetName;

		if(ResolutionManager.BestResolutionIndex >= 1)
			lPath += "SD";

		mMCAsset = Resources.Load<MovieClipAsset>(lPath);
		if(mMCAsset == null)
			mMCAsset = Resources.Load<MovieClipAsset>("MovieClips/Placeholder");

		if(!string.IsNullOrEmpty(aSkeletonName))
		{
			if(mMCAsset.library.skeletons.lookup.ContainsKey(aSkeletonName))
				mSkeletonID = mMCAsset.library.skeletons.lookup[aSkeletonName];
			else
				mSkeletonID = 0;
		}

		mRTMovieClip.Init(mMCAsset.library, mSkeletonID, 0, 0, 0, aIsFlip, true, true, float.NaN, -1, true, 0, true, true);

		BuildLookupTable();
	}
}
