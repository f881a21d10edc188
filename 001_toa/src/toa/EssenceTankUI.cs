/*
 * A click, when battleground touch is active, asks the current player to upgrade essence, and
 * OnUpgradePressed is raised only if that upgrade succeeds.
 */
using UnityEngine;
using FrimaEngine;

namespace toa {
	public class EssenceTankUI : MonoBehaviour
	{
		///////////
		// EVENT //
		///////////
		
		public delegate void EssenceTankUIDelegate();
		
		public event EssenceTankUIDelegate OnUpgradePressed;

	    /////////////////
	    // PUBLIC METHOD
	    /////////////////

		public void OnMouseDown() 
		{
			if(MonoSingleton<Battleground>.Instance.TouchActivated)
	      	{
				Player lPlayer = Player.CurrentPlayer;
				if(lPlayer != null)
				{
					// A cost of -1 means there is no further level to buy.
					if(lPlayer.EssenceTank.UpgradeCost > -1)
					{
						if(lPlayer.UpgradeEssence())
						{
							if(OnUpgradePressed != null)
							OnUpgradePressed();
						}
					}
				}
			}
		}
		
		public void OnMouseUp() 
		{
		}
	}
}
