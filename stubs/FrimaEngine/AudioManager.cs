// Stands in for the sound device (not the maker's audio engine): nothing is heard; sounds and music are
// silent placeholders, and the sound banks load and complete.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FrimaEngine
{
    /// <summary>A playing sound or music.</summary>
    public interface IAudioObject
    {
        float Volume { get; set; }
    }

    /// <summary>A silent sound: its volume.</summary>
    internal class AudioObject : IAudioObject
    {
        public float Volume { get; set; }
    }

    /// <summary>
    /// Audio is inert headless: nothing is heard. The manager keeps the current music;
    /// LoadSoundBanks loads the bank assets and completes.
    /// </summary>
    public class AudioManager : MonoSingleton<AudioManager>
    {
        /// <summary>The music asked last (null when none).</summary>
        internal IAudioObject CurrentMusic { get; private set; }

        public IAudioObject PlaySound(string aName, float aVolume = 1f, float aDelay = 0f, float aPitchOffset = 0f)
        {
            return new AudioObject { Volume = aVolume };
        }

        public IAudioObject PlayMusic(string aName, float aVolume = 1f, float aDelay = 0f, float aFadeTime = 0f)
        {
            CurrentMusic = new AudioObject { Volume = aVolume };
            return CurrentMusic;
        }

        public void StopSound(string aName)
        {
        }

        public void SetCategoryVolume(string aCategory, float aVolume)
        {
        }

        /// <summary>Loads each bank's asset; yield on the result to wait.</summary>
        public Coroutine LoadSoundBanks<TEnum>(List<RDataAndEnum<TEnum>> aBanks)
        {
            return StartCoroutine(LoadBanks(aBanks));
        }

        private IEnumerator LoadBanks<TEnum>(List<RDataAndEnum<TEnum>> aBanks)
        {
            foreach (RDataAndEnum<TEnum> bank in aBanks)
            {
                bank.Load<Object>();
            }
            yield return null;
        }
    }
}

/// <summary>The audio toolkit under AudioManager: only the current music is asked for.</summary>
public static class AudioController
{
    /// <summary>The music playing (a silent placeholder when none).</summary>
    public static FrimaEngine.IAudioObject GetCurrentMusic()
    {
        FrimaEngine.IAudioObject music = FrimaEngine.AudioManager.IsInstantiated ? FrimaEngine.AudioManager.Instance.CurrentMusic : null;
        return music ?? new FrimaEngine.AudioObject { Volume = 1f };
    }
}

namespace FrimaEngine
{
    /// <summary>The volume groups sounds belong to.</summary>
    public enum SoundCategory
    {
        Sfx,
        Music
    }
}
