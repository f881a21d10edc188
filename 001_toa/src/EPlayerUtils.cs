/// <summary>
/// Maps a player to the other one; any value but Player_01 yields Player_01.
/// </summary>
public class EPlayerUtils
{
	public static EPlayer GetOpponent(EPlayer aPlayer)
	{
		return aPlayer == EPlayer.Player_01 ? EPlayer.Player_02 : EPlayer.Player_01;
	}
}
