/*
 * Decides whether the rating prompt may appear, checking a parameter switch, the saved rated or
 * denied choices, and a 24-hour gap.
 */
using UnityEngine;
using System;
using FrimaEngine;

namespace toa
{
	public class AppRating : MonoSingleton<AppRating> 
	{
		protected override void Init ()
		{
		}
		
		public bool PlayerHasWonLastMatch { set; get; }
		public bool CheckAppRatingEligibility()
		{
			//check parameter
			if(!MonoSingleton<ParameterManager>.Instance.IsAppRatingEnabled())
				return false;
			if(UserSavedInfo.mCurrent.AppHasBeenRated || UserSavedInfo.mCurrent.UserDeniedAppRating)
				return false;
			DateTime twentyFourHoursAgo = DateTime.Now.AddHours(-24);
			// For example, if the popup was last shown 23 hours ago, the cutoff is earlier than
			// that time, so this returns false.
			if(twentyFourHoursAgo < UserSavedInfo.mCurrent.AppRatePopupLastTimeShown)
				return false;
			
			return true;
		}
	}
}
