/*
 * Layouts that PopupTextPrompt.SetStyle uses to choose which buttons appear and where.
 */
using UnityEngine;

namespace toa
{
	public enum EPopupStyle
	{
		Ok,
		Yes_No,
		Red_Confirm,
		Red_Cancel 
	}
}
