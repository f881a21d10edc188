using System;

/// <summary>
/// Turns the sound names that templates carry (with or without their "SFX_" prefix) into the game's sounds.
/// </summary>
public static class SfxUtil
{
    private const string Prefix = "SFX_";

    /// <summary>The sound a template's name stands for; SFX_None when it names none.</summary>
    public static ESfx ConvertSfxName(string aName)
    {
        ESfx lSfx;
        if (string.IsNullOrEmpty(aName) || !Enum.TryParse(aName.StartsWith(Prefix) ? aName : Prefix + aName, out lSfx))
        {
            return ESfx.SFX_None;
        }
        return lSfx;
    }

    /// <summary>The name to play for a template's sound name.</summary>
    public static string ValidateSfxName(string aName)
    {
        return ConvertSfxName(aName).ToString();
    }
}
