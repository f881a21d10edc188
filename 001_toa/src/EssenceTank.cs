/*
 * Tracks one tank of essence (a spendable resource), whose cap, regeneration per second and
 * upgrade cost come from level templates. Start calls Reset, which loads and sorts the templates,
 * sets level 1, copies that level's values, fills the tank or sets the starting amount, and then
 * raises OnDataReset. UpdateFillRatio scales its gain by Time.deltaTime, so each call adds one
 * frame's regeneration. UseEssence, Upgrade, CapEssence, FullTank and EmptyTank change the amount
 * directly and then recompute the cached fill ratio. Upgrade spends the cost and loads the next
 * level's values.
 */
using System.Collections.Generic;
using UnityEngine;
using FrimaEngine;
using com.garrarel.snowstorm.toa.module.pve.component.data;

public class EssenceTank : MonoBehaviour 
{	
	/////////
	// FIELD
	/////////
	int mCurrentLevel;
	float mEssence;
	int mEssenceCap;
	List<Essence> mEssenceData;
	float mEssencePerSec;
	int mUpgradeCost;
	float mFillRatio;	
	public delegate void ResetEssenceDataDelegate();
	public event ResetEssenceDataDelegate OnDataReset;
	
    /////////////
    // PROPERTIES
    /////////////
    public float Cap { get { return mEssenceCap; } }
	public float Essence { get { return mEssence; } }
	public int UpgradeCost { get { return  mUpgradeCost; } }	
	/// <summary>
	/// True when no upgrade can be bought: either the cost is -1, or the cost is above the cap. For
	/// example, with cap 100 and cost 150, the tank can never hold enough essence.
	/// </summary>
	public bool IsCap { get { return mUpgradeCost == -1 || mUpgradeCost > mEssenceCap; } }
	public bool IsFull { get { return mEssence >= mEssenceCap; } }
	public int Level { get { return mCurrentLevel; } }
	
	//////////////////
	// PUBLIC METHODS
	//////////////////
	public bool CanUseEssence(float aCost)
	{
		return mEssence >= aCost;
	}
	
	/// <summary>
	/// The new cap holds only until GetNextEssenceLevelData runs again, because that method
	/// overwrites mEssenceCap from the templates.
	/// </summary>
	public void CapEssence(int aCapValue)
	{
		mEssenceCap = aCapValue;
		if(mEssence > mEssenceCap)
			mEssence = mEssenceCap;
		RefreshFillRatio();
	}
	
	/// <summary>
	/// Like CapEssence, this rate is replaced by the template value on the next level change.
	/// </summary>
	public void CapEssenceRegen(float aCapValue)
	{
		mEssencePerSec = aCapValue;
	}
	
	public void Reset()
	{
		mEssenceData = MonoSingleton<DataManager>.Instance.GetEssenceTemplates();
		EssenceComparer lEC = new EssenceComparer();
		// GetNextEssenceLevelData reads level N from index N-1, so the templates must be in level
		// order before the level is set.
		mEssenceData.Sort(lEC);
		
		mCurrentLevel = 1;
		// Must run before FullTank so that the tank fills to the level-1 cap and not to a previous
		// cap.
		GetNextEssenceLevelData();
		if(MonoSingleton<toa.TutorialManager>.Instance.IsInTutorial)
		{
			FullTank();
		}	
		else
		{
			mEssence = MonoSingleton<ParameterManager>.Instance.GetEssenceStart();
			RefreshFillRatio();
		}
		
		// Listeners run only after level, cap and essence hold their reset values.
		if(OnDataReset != null)
		{
			OnDataReset();	
		}
	}
	
	public void FullTank()
	{
		mEssence = mEssenceCap;
	    RefreshFillRatio();
	}
	
	public float GetFillRatio()
	{	
		return mFillRatio;
	}
	
	public void Start()
	{
		Reset();
	}
	
	public override string ToString ()
	{
		return string.Format ("[level:{0}, essence:{1}, cap:{2}, EPS:{3}, cost:{4}]", mCurrentLevel, mEssence, mEssenceCap, mEssencePerSec, mUpgradeCost);
	}
	
	public void UpdateFillRatio()
	{
		// The ratio grows by each frame's gain rather than being recomputed, and filling stops
		// once the essence reaches the cap (the ratio's rounding can reach 1 first). The last step
		// can leave mEssence slightly above the cap. Example: 2 per second over 0.5 s with cap 10
		// adds 1 essence and 0.1 ratio.
		if (mEssence < mEssenceCap)
		{
			float lEssenceGain = mEssencePerSec * Time.deltaTime;
			float lFillRatio = lEssenceGain / mEssenceCap;
			
			mFillRatio = Mathf.Clamp(mFillRatio + lFillRatio, 0, 1);
			
			mEssence += lEssenceGain;
		}
	}
	
	public bool CanUpgrade()
	{
        if (MonoSingleton<toa.TutorialManager>.Instance.IsInTutorial
            && MonoSingleton<toa.TutorialManager>.Instance.Step == toa.TutorialManager.ETutorialStep.STEP_STAGE_02_ESSENCE)
        {
            return MonoSingleton<toa.TutorialManager>.Instance.IsTapFingerEnabled;
        }

        // The step check relies on enum order, so every step from STEP_STAGE_02_REPLACE onward
        // allows upgrades. Level 3 with 3 templates blocks an upgrade, because there is no next
        // template.
        return MonoSingleton<toa.TutorialManager>.Instance.Step >= toa.TutorialManager.ETutorialStep.STEP_STAGE_02_REPLACE
               && mCurrentLevel < mEssenceData.Count && mEssence >= mUpgradeCost;
  	}
	
	public bool Upgrade(bool playSound = true)
	{ 
		if (CanUpgrade())
        {
            if (playSound)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_EssenceUpgrade.ToString());
            }

            // Spent before GetNextEssenceLevelData replaces mUpgradeCost. For example, 50 essence
            // with cost 30 leaves 20 at level 2, and the cost then becomes level 2's value.
            mEssence -= mUpgradeCost;
			mCurrentLevel++;
			GetNextEssenceLevelData();
			RefreshFillRatio();
            if (MonoSingleton<toa.TutorialManager>.Instance.Step == toa.TutorialManager.ETutorialStep.STEP_STAGE_02_ESSENCE)
            {
                MonoSingleton<toa.DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.stage2EssenceUpgrade, "None");
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnUpgradeTutorial, false);
            }
            
			return true; 
		}
		return false;
	}	
    
	/////////////////
	// PRIVATE METHOD
	/////////////////	
	void RefreshFillRatio()
	{
		float lFillRatio = mEssence / mEssenceCap;
		mFillRatio = Mathf.Clamp(lFillRatio, 0, 1);
	}
	
	public void UseEssence(float aCost)
	{
		if (CanUseEssence(aCost))
		{
			// The clamp keeps the amount within 0 and the cap, even when an earlier frame's gain
			// pushed it slightly above the cap.
			mEssence = Mathf.Clamp (mEssence - aCost, 0, mEssenceCap);
			
			RefreshFillRatio();	
		}
	}
	
	void GetNextEssenceLevelData()
	{
		// Level 3 reads index 2. Past the last template, the previous cap, rate and cost stay in
		// place.
		int lEssenceindex = mCurrentLevel - 1;
        
		if (mEssenceData.Count > lEssenceindex) 
		{
			Essence lNextEssenceLevel = mEssenceData[lEssenceindex];
			mUpgradeCost = lNextEssenceLevel.upgradeCost;
			mEssenceCap = lNextEssenceLevel.cap;
			mEssencePerSec = lNextEssenceLevel.eps;
		}
	}
	
	public void EmptyTank()
	{
		mEssence = 0;
		RefreshFillRatio();
	}
}
