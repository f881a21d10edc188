/*
 * Closes the generic RDataAndEnum over SoundCategory as a concrete serializable type.
 */
using FrimaEngine;

[System.Serializable]
public class RDataAndSoundCategory : RDataAndEnum<SoundCategory>
{
}
