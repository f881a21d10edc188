using FrimaEngine;

namespace toa
{
	/// <summary>
	/// Base of the game's own screens and popups. UIScreen already gives them what they use:
	/// InitInfos before Start, the virtual Start, Update and OnDestroy, and the back key, which
	/// calls OnBackPressed on the top screen until the screen sets BackPressed.
	/// </summary>
	public class ToaUIScreen : UIScreen
	{
	}
}
