/// <summary>
/// Battle side. Player_01 and Player_02 index two-slot arrays and are looped as (EPlayer)i;
/// Player_None is no side.
/// </summary>
public enum EPlayer
{
    Player_01 = 0,
    Player_02 = 1,
    Player_None = 2
}
