/*
 * Tracks a vertical fog boundary along the battleground's x axis for one player side, and hides
 * opponent actors and enemy spells that lie beyond it. Each UpdateFog call first places the
 * boundary at the furthest reach (x plus field of view) of the side's own actors. It then lets the
 * side's furthest-reaching active spell push it further, and finally tests every opponent actor
 * and enemy spell against it. Player_01 sees toward increasing x and Player_02 toward decreasing
 * x, so the fog prefab is mirrored for Player_02. A game-over event hides the fog and makes every
 * position count as visible.
 */
using UnityEngine;
using System.Collections.Generic;
using toa;
using FrimaEngine;

public class FogOfWar
{
	/// <summary>
	/// Fog tints per enemy faction, all at 0.7 alpha; any faction other than Nature and Undead gets
	/// the neutral black tint.
	/// </summary>
	public readonly Color COLOR_FACTION_NATURE = new Color(0.11f, 0.22f, 0.05f, 0.7f);
	public readonly Color COLOR_FACTION_NEUTRAL = new Color(0, 0, 0, 0.7f);
	public readonly Color COLOR_FACTION_UNDEAD = new Color(0.07f, 0.17f, 0.27f, 0.7f);

    /// <summary>
    /// First child of the fog prefab instance; it is tinted and shown together with mFogVisual.
    /// </summary>
    private GameObject		mFogHead;
    /// <summary>
    /// Current boundary. Only its x drives visibility tests, while y and z come from the actor that
    /// last set it and move the fog visual along with it.
    /// </summary>
    private Vector3			mFogPosition;
    private GameObject		mFogVisual;
    /// <summary>
    /// Extra reach added to each spell's half-width when sorting spells or pushing the boundary;
    /// fixed at 2 in Initialize.
    /// </summary>
    private float			mGlobalSpellFoV;
    private EPlayer			mOpponentSide;
    private EPlayer			mPlayerSide;
    private bool			mIsGameOver;

    /// <summary>
    /// Tints the fog for the enemy faction; the one-argument constructor keeps the prefab's own
    /// colours.
    /// </summary>
    public FogOfWar(EPlayer aPlayerSide, EFaction aEnemyFaction)
	{
        this.Initialize(aPlayerSide);
        this.SetTint(aEnemyFaction);
    }

    public FogOfWar(EPlayer aPlayerSide)
	{
        this.Initialize(aPlayerSide);
    }

    /// <summary>
    /// Drops the game-over listener for objects discarded before the game ends; OnGameOver removes
    /// it by itself otherwise.
    /// </summary>
    public void Clear()
	{
        MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, new System.Action<bool>(this.OnGameOver));
    }

    /// <summary>
    /// A position exactly on the boundary counts as fogged for both sides. With a boundary at x 5,
    /// Player_01 sees x 4.9 but not x 5 or x 7, and Player_02 sees x 5.1. After game over nothing
    /// is fogged.
    /// </summary>
    public bool IsPosInsideFog(EPlayer aPlayerSide, Vector3 aPos)
	{
        if (this.mIsGameOver)
		{
            return false;
        }
        if (aPlayerSide == EPlayer.Player_01)
		{
            if (aPos.x < this.mFogPosition.x)
			{
                return false;
            }
            return true;
        }
        if (aPos.x > this.mFogPosition.x)
		{
            return false;
        }
        return true;
    }

    public void SetTint(EFaction aFaction)
	{
        Tint(mFogVisual.GetComponent<SpriteRenderer>(), aFaction);
        Tint(mFogHead.GetComponent<SpriteRenderer>(), aFaction);
    }

    public void Show(bool aIsShow)
	{
        this.mFogVisual.GetComponent<Renderer>().enabled = aIsShow;
        this.mFogHead.GetComponent<Renderer>().enabled = aIsShow;
    }

    /// <summary>
    /// Order matters: the actor pass sets the boundary, the spell pass can only extend it, and the
    /// last pass reads the result. With aApplyFoW false, opponent actors still get SetInFog with
    /// that flag, but enemy spells are left untouched.
    /// </summary>
    public void UpdateFog(bool aApplyFoW = true)
	{
        this.ProcessFieldOfViewActor();
        this.ProcessFieldOfViewSpell();
        this.ProcessFogOfWar(aApplyFoW);
    }

    private void Initialize(EPlayer aPlayerSide)
	{
        this.mPlayerSide = aPlayerSide;
        this.mOpponentSide = MonoSingleton<Battleground>.Instance.GetOpponentSide(aPlayerSide);
        var fogResource = Resources.Load<GameObject>("Prefabs/Game/Battleground/FogOfWar");
        this.mFogVisual = UnityEngine.Object.Instantiate<GameObject>(fogResource);
        this.mFogHead = this.mFogVisual.GetChild(0);
        // Player_02 looks toward decreasing x, so the prefab is turned 180 degrees about y to face
        // the other way.
        if (this.mPlayerSide == EPlayer.Player_02)
		{
            this.mFogVisual.transform.rotation = Quaternion.Euler(0, 180f, 0);
        }
        this.mFogVisual.transform.position = Vector3.zero;
        this.mGlobalSpellFoV = 2f;
        this.mIsGameOver = false;
        MonoSingleton<EventManager>.Instance.AddListener<bool>(EGlobalEvent.OnGameOver, new System.Action<bool>(this.OnGameOver));
    }

    /// <summary>
    /// Unregisters first so a repeated event does nothing, then hides both sprites. From here
    /// IsPosInsideFog returns false and enemy spells are set out of fog.
    /// </summary>
    private void OnGameOver(bool aIsWinner)
	{
        MonoSingleton<EventManager>.Instance.RemoveListener<bool>(EGlobalEvent.OnGameOver, new System.Action<bool>(this.OnGameOver));
        this.Show(false);
        this.mIsGameOver = true;
    }

    /// <summary>
    /// When the side has no actors, the boundary keeps its previous value, which is zero before any
    /// actor has set it.
    /// </summary>
    private void ProcessFieldOfViewActor()
	{
        List<Actor> actorList = MonoSingleton<Battleground>.Instance.GetPlayerActorList(this.mPlayerSide);
        if ((actorList != null) && (actorList.Count > 0))
		{
            // Sorts a copy, so the battleground's own list order is left alone.
            List<Actor> range = actorList.GetRange(0, actorList.Count);
			// Puts the actor with the furthest reach first: descending x plus fov for Player_01,
			// ascending x minus fov for Player_02. Example for Player_01: an actor at x 3 with fov
			// 2 (reach 5) sorts before one at x 4 with fov 0.5 (reach 4.5).
			range.Sort((Actor aActorA, Actor aActorB) => {
				float posA, posB;
				Vector3 position = aActorA.GetPosition(ECoordSpace.Global);
				posA = position.x;
				posB = aActorB.GetPosition(ECoordSpace.Global).x;
				if (this.mPlayerSide == EPlayer.Player_01)
				{
				    posA += aActorA.Info.fov;
				    posB += aActorB.Info.fov;
				    return -posA.CompareTo(posB);
				}
				posA -= aActorA.Info.fov;
				posB -= aActorB.Info.fov;
				return posA.CompareTo(posB);
			});

            // Takes the leading actor's whole position, then offsets x by its fov in the actor's
            // own direction; in the example the boundary x becomes 5.
            this.mFogPosition = range[0].GetPosition(ECoordSpace.Global);
            if (range[0].PlayerSide == EPlayer.Player_01)
			{
                this.mFogPosition.x += range[0].Info.fov;
            }
			else
			{
                this.mFogPosition.x -= range[0].Info.fov;
            }
            this.mFogVisual.transform.position = this.mFogPosition;
        }
    }

    private void ProcessFieldOfViewSpell()
	{
        // Sorts the shared ActiveSpells list in place, so its order also changes for every other
        // user of that list.
        List<Spell> activeSpells = GameController.Spell.ActiveSpells;
        if ((activeSpells != null) && (activeSpells.Count > 0))
		{
			// A spell's reach is its centre x plus or minus mGlobalSpellFoV and half its width,
			// ordered like the actor sort so the furthest-reaching spell comes first.
			activeSpells.Sort((Spell aSpellA, Spell aSpellB) => {
				float posA, posB, sizeA, sizeB;
				Vector3 position = aSpellA.transform.position;
				posA = position.x;
				position = aSpellB.transform.position;
				posB = position.x;
				sizeA = aSpellA.GetSize().x * 0.5f;
				sizeB = aSpellB.GetSize().x * 0.5f;

                if (this.mPlayerSide == EPlayer.Player_01)
				{
                    posA += this.mGlobalSpellFoV + sizeA;
                    posB += this.mGlobalSpellFoV + sizeB;
                    return -posA.CompareTo(posB);
                }
				posA -= this.mGlobalSpellFoV + sizeA;
				posB -= this.mGlobalSpellFoV + sizeB;
                return posA.CompareTo(posB);
			});

            // Only the first spell of this side in sorted order is used, and it moves the boundary
            // only if it reaches further. Example for Player_01: a spell at x 6 with width 2
            // reaches 6 + 2 + 1 = 9, so a boundary at 5 moves to 9 while one at 10 stays.
            for (int i = 0; i < activeSpells.Count; i++)
			{
                if (activeSpells[i].PlayerSide == this.mPlayerSide)
				{
					float posX = activeSpells[i].transform.position.x;

                    if (activeSpells[i].PlayerSide == EPlayer.Player_01)
					{
                        posX += this.mGlobalSpellFoV + (activeSpells[i].GetSize().x * 0.5f);
						if (posX > this.mFogPosition.x)
						{
							this.mFogPosition.x = posX;
							this.mFogVisual.transform.position = this.mFogPosition;
						}
                        break;
                    }
					else
					{
                        posX -= this.mGlobalSpellFoV + (activeSpells[i].GetSize().x * 0.5f);
                        if (posX < this.mFogPosition.x)
						{
							this.mFogPosition.x = posX;
							this.mFogVisual.transform.position = this.mFogPosition;
						}
                        break;
                    }
                }
            }
        }
    }

    private void ProcessFogOfWar(bool aApplyFoW)
	{
        // Every opponent actor is re-tested on each call, so one that falls behind the boundary
        // again goes back into fog.
        List<Actor> actors = MonoSingleton<Battleground>.Instance.GetActors(this.mOpponentSide, ETagFilter.ANY, !this.mIsGameOver, new string[] { Tags.Actor });
        if (actors != null)
		{
            for (int i = 0; i < actors.Count; i++)
			{
				// Hideouts are tested with Hideout.GetPositionWithWidth rather than
				// their centre.
				if (actors[i].Info.role == (int)EActorRole.HIDEOUT)
				{
	                    actors[i].SetInFog(this.IsPosInsideFog(this.mPlayerSide, (actors[i] as Hideout).GetPositionWithWidth()), aApplyFoW);
				}
				else
				{
	                    actors[i].SetInFog(this.IsPosInsideFog(this.mPlayerSide, actors[i].GetPosition(ECoordSpace.Global)), aApplyFoW);
				}
            }
        }

        if (aApplyFoW)
		{
            List<Spell> activeSpells = GameController.Spell.ActiveSpells;
            if (activeSpells != null)
			{
                for (int j = 0; j < activeSpells.Count; j++)
				{
					float posX = activeSpells[j].transform.position.x;
                    if (activeSpells[j].PlayerSide != this.mPlayerSide)
					{
                        // After game over, enemy spells are forced out of fog.
                        if (this.mIsGameOver)
						{
                            activeSpells[j].SetInFog(false);
							continue;
                        }

						// Spells are tested by the edge facing the viewer rather than their
						// centre, so a spell shows as soon as any part crosses the boundary.
						float size = (activeSpells[j].GetSize().x * 0.5f);

						// Determine weather the spell is in fog or not
                        if (activeSpells[j].PlayerSide == EPlayer.Player_01)
						{
							// Player_01 spells are watched by Player_02, whose clear side is below
							// the boundary. With the boundary at 5, a spell at x 3 with width 2
							// has its right edge at 4 and is shown, while one at x 5.5 has it at
							// 6.5 and is hidden.
							if (posX + size < this.mFogPosition.x)
							{
								activeSpells[j].SetInFog(true);
							}
							else
							{
								activeSpells[j].SetInFog(false);
							}
                        }
						else
						{
                            // Mirror case for Player_02 spells watched by Player_01: shown when
                            // the left edge is below the boundary.
                            if (posX - size < this.mFogPosition.x)
							{
                                activeSpells[j].SetInFog(false);
                            }
							else
							{
                                activeSpells[j].SetInFog(true);
                            }
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Unity's object check skips a missing renderer, so a prefab part without a SpriteRenderer is
	/// left untinted.
	/// </summary>
	private void Tint(SpriteRenderer aRenderer, EFaction aFaction)
	{
		if (aRenderer)
		{
			switch (aFaction)
			{
			case EFaction.Nature:
				aRenderer.color = COLOR_FACTION_NATURE;
				break;

			case EFaction.Undead:
				aRenderer.color = COLOR_FACTION_UNDEAD;
				break;

			default:
				aRenderer.color = COLOR_FACTION_NEUTRAL;
				break;
			}
		}
	}
}
