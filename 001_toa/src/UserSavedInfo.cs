/*
 * Persists a fixed set of player preferences and flags to a binary file under the persistent data
 * path and restores them. Load creates a single static instance and reads the file into
 * per-version blocks, and Save writes every block back. The file starts with a 32-bit format
 * number, followed by each block's fields in list order. Blocks newer than the stored format
 * number get defaults instead of being read. A failed read, or a format number newer than the
 * code, falls back to defaults for all blocks. Each public property forwards to a field of the
 * first block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[Serializable]
public class UserSavedInfo
{
    /// <summary>
    /// Format number written at the head of the file; on load, a stored value above this makes
    /// every block fall back to defaults.
    /// </summary>
    private const int CURRENT_VERSION = 0;
    /// <summary>
    /// Shared instance set by Load; it stays null until then, and Save does nothing while it is
    /// null.
    /// </summary>
    public static UserSavedInfo mCurrent;

    /// <summary>
    /// Same object as entry 0 of mVersions; every property reads and writes through it.
    /// </summary>
    private VersionInfo1 mVersion1;
    /// <summary>
    /// Blocks in file order; a block's index matches the format number from which it is stored, so
    /// with CURRENT_VERSION 0 only index 0 is read.
    /// </summary>
    private List<IVersionInfo> mVersions;

    /// <summary>
    /// Computed once, when the class is first used.
    /// </summary>
    public static string mSavePath = Application.persistentDataPath + "/userinfo.sav";

    public bool AppHasBeenRated
    {
        get { return mVersion1.m_AppHasBeenRated; }
        set { mVersion1.m_AppHasBeenRated = value; }
    }

    public DateTime AppRatePopupLastTimeShown
    {
        get { return mVersion1.m_AppRatePopupLastTimeShown; }
        set { mVersion1.m_AppRatePopupLastTimeShown = value; }
    }

    public bool ArenaPackUnlocked
    {
        get { return mVersion1.m_ArenaPackUnlocked; }
        set { mVersion1.m_ArenaPackUnlocked = value; }
    }

    public bool AutoCamEnabled
    {
        get { return mVersion1.m_AutoCamEnabled; }
        set { mVersion1.m_AutoCamEnabled = value; }
    }

    public bool BubbleEnabled
    {
        get { return mVersion1.m_BubbleEnabled; }
        set { mVersion1.m_BubbleEnabled = value; }
    }

    /// <summary>
    /// Guards against starting a load or save while another one on this instance is in progress;
    /// such a call returns without doing anything.
    /// </summary>
    private bool mIsOpened;

    /// <summary>
    /// Set once InternalLoad has filled the fields, from the file or from defaults.
    /// </summary>
    private bool mLoaded;

    public int LastCombatPoolPlayed
    {
        get { return mVersion1.m_LastCombatPoolPlayed; }
        set { mVersion1.m_LastCombatPoolPlayed = value; }
    }

    public bool MusicEnabled
    {
        get { return mVersion1.m_MusicEnabled; }
        set { mVersion1.m_MusicEnabled = value; }
    }

    public string PlayerName
    {
        get { return mVersion1.m_PlayerName; }
        set { mVersion1.m_PlayerName = value; }
    }

    public bool SFXEnabled
    {
        get { return mVersion1.m_SFXEnabled; }
        set { mVersion1.m_SFXEnabled = value; }
    }

    public string SocialId
    {
        get { return mVersion1.m_SocialId; }
        set { mVersion1.m_SocialId = value; }
    }

    public bool UserDeniedAppRating
    {
        get { return mVersion1.m_UserDeniedAppRating; }
        set { mVersion1.m_UserDeniedAppRating = value; }
    }

    public bool UserDeniedSocialSignIn
    {
        get { return mVersion1.m_UserDeniedSocialSignIn; }
        set { mVersion1.m_UserDeniedSocialSignIn = value; }
    }

    public string UserId
    {
        get { return mVersion1.m_UserId; }
        set { mVersion1.m_UserId = value; }
    }

    /// <summary>
    /// Blocks must be added in file order, since both reading and writing walk the list from index
    /// 0.
    /// </summary>
    public UserSavedInfo()
    {
        mVersions = new List<IVersionInfo>();
        mVersion1 = new VersionInfo1();
        mVersions.Add(mVersion1);
    }

    /// <summary>
    /// Loads only on the first call; later calls keep the instance in memory and do not reread the
    /// file.
    /// </summary>
    public static void Load()
    {
        if (mCurrent == null)
        {
            mCurrent = new UserSavedInfo();
            mCurrent.InternalLoad();
        }
    }

    public static void Save()
    {
        if (mCurrent != null)
        {
            mCurrent.InternalSave();
        }
    }

    /// <summary>
    /// FileMode.Create truncates any existing file, so the file is rewritten from scratch each
    /// time; exceptions are swallowed, so callers cannot tell whether the save succeeded.
    /// </summary>
    public void InternalSave()
    {
        if (!mIsOpened)
        {
            mIsOpened = true;
            BinaryWriter lWriter = null;
            try
            {
                // A first save with no file on an instance that was never loaded resets the fields
                // to defaults, discarding any values set before it.
                if (!mLoaded && !File.Exists(mSavePath))
                {
                    SetDefaults();
                }
                // UTF-32 sets how string fields are encoded after their length prefix; the reader
                // uses the same encoding, and both must match for strings to read back.
                lWriter = new BinaryWriter(File.Open(mSavePath, FileMode.Create), Encoding.UTF32);
                if (lWriter != null)
                {
                    lWriter.Write(CURRENT_VERSION);
                    for (int lIndex = 0; lIndex < mVersions.Count; ++lIndex)
                    {
                        mVersions[lIndex].Save(lWriter);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (lWriter != null)
                {
                    lWriter.Close();
                }
            }
            // Reached even after a failure, because the catch swallows the exception.
            mIsOpened = false;
        }
    }

    private void InternalLoad()
    {
        if (!mIsOpened)
        {
            mIsOpened = true;
            if (File.Exists(mSavePath))
            {
                BinaryReader lReader = null;
                try
                {
                    lReader = new BinaryReader(File.Open(mSavePath, FileMode.Open), Encoding.UTF32);
                    // Example: a file saved with format 0 gives lVersion 0, so block 0 is read,
                    // and a block at index 1 would get defaults.
                    int lVersion = lReader.ReadInt32();
                    if (lVersion <= CURRENT_VERSION)
                    {
                        for (int lIndex = 0; lIndex < mVersions.Count; ++lIndex)
                        {
                            // Blocks newer than the file's format were never written to it, so
                            // they are defaulted rather than read.
                            if (lIndex > lVersion)
                            {
                                mVersions[lIndex].SetDefault();
                            }
                            else
                            {
                                mVersions[lIndex].Read(lReader);
                            }
                        }
                    }
                    else
                    {
                        SetDefaults();
                    }
                }
                catch (Exception)
                {
                    // Values already read before the failure are overwritten, so a partly read
                    // file never leaves a mix of file and default values.
                    SetDefaults();
                }
                finally
                {
                    if (lReader != null)
                    {
                        lReader.Close();
                    }
                }
            }
            else
            {
                SetDefaults();
            }
            // Set on every path, including defaults after a failed read, so a later InternalSave
            // will not reset the fields.
            mLoaded = true;
            mIsOpened = false;
        }
    }

    /// <summary>
    /// Resets every block, not only those newer than the stored format.
    /// </summary>
    private void SetDefaults()
    {
        for (int lIndex = 0; lIndex < mVersions.Count; ++lIndex)
        {
            mVersions[lIndex].SetDefault();
        }
    }
}

/// <summary>
/// First data block. Its fields are written and read in one fixed order, so any change to Save must
/// be mirrored in Read, and reordering makes existing files load into the wrong fields.
/// </summary>
public class VersionInfo1 : IVersionInfo
{

    public bool m_AppHasBeenRated;

    public DateTime m_AppRatePopupLastTimeShown;

    public bool m_ArenaPackUnlocked;

    public bool m_AutoCamEnabled;

    public bool m_BubbleEnabled;

    public int m_LastCombatPoolPlayed;

    public bool m_MusicEnabled;

    public string m_PlayerName;

    public bool m_SFXEnabled;

    public string m_SocialId;

    public bool m_UserDeniedAppRating;

    public bool m_UserDeniedSocialSignIn;
    public string m_UserId;

    /// <summary>
    /// The date comes back as six 32-bit integers, year through second, and is rebuilt after the
    /// remaining fields; sub-second parts of the saved time are not stored.
    /// </summary>
    public void Read(BinaryReader aReader)
    {
        m_UserId = aReader.ReadString();
        m_MusicEnabled = aReader.ReadBoolean();
        m_SFXEnabled = aReader.ReadBoolean();
        m_BubbleEnabled = aReader.ReadBoolean();
        m_AutoCamEnabled = aReader.ReadBoolean();
        m_ArenaPackUnlocked = aReader.ReadBoolean();
        m_AppHasBeenRated = aReader.ReadBoolean();
        m_UserDeniedAppRating = aReader.ReadBoolean();
        m_UserDeniedSocialSignIn = aReader.ReadBoolean();
        int lYear = aReader.ReadInt32();
        int lMonth = aReader.ReadInt32();
        int lDay = aReader.ReadInt32();
        int lHour = aReader.ReadInt32();
        int lMinute = aReader.ReadInt32();
        int lSecond = aReader.ReadInt32();
        // Keep the field order identical to Save.
        m_LastCombatPoolPlayed = aReader.ReadInt32();
        m_PlayerName = aReader.ReadString();
        m_SocialId = aReader.ReadString();
        m_AppRatePopupLastTimeShown = new DateTime(lYear, lMonth, lDay, lHour, lMinute, lSecond);
    }

    /// <summary>
    /// Strings use BinaryWriter's length-prefixed form; a null string makes the write throw, and
    /// InternalSave swallows that, leaving the file holding only what was written before it.
    /// </summary>
    public void Save(BinaryWriter aWriter)
    {
        aWriter.Write(m_UserId);
        aWriter.Write(m_MusicEnabled);
        aWriter.Write(m_SFXEnabled);
        aWriter.Write(m_BubbleEnabled);
        aWriter.Write(m_AutoCamEnabled);
        aWriter.Write(m_ArenaPackUnlocked);
        aWriter.Write(m_AppHasBeenRated);
        aWriter.Write(m_UserDeniedAppRating);
        aWriter.Write(m_UserDeniedSocialSignIn);
        aWriter.Write(m_AppRatePopupLastTimeShown.Year);
        aWriter.Write(m_AppRatePopupLastTimeShown.Month);
        aWriter.Write(m_AppRatePopupLastTimeShown.Day);
        aWriter.Write(m_AppRatePopupLastTimeShown.Hour);
        aWriter.Write(m_AppRatePopupLastTimeShown.Minute);
        aWriter.Write(m_AppRatePopupLastTimeShown.Second);
        aWriter.Write(m_LastCombatPoolPlayed);
        aWriter.Write(m_PlayerName);
        aWriter.Write(m_SocialId);
    }

    /// <summary>
    /// The default date is midnight on 1 January of year 1, which Save writes as 1, 1, 1, 0, 0, 0
    /// and Read rebuilds to the same value.
    /// </summary>
    public void SetDefault()
    {
        m_UserId = string.Empty;
        m_MusicEnabled = true;
        m_SFXEnabled = true;
        m_BubbleEnabled = false;
        m_AutoCamEnabled = true;
        m_ArenaPackUnlocked = false;
        m_AppHasBeenRated = false;
        m_UserDeniedAppRating = false;
        m_UserDeniedSocialSignIn = false;
        m_AppRatePopupLastTimeShown = new DateTime(1, 1, 1);
        m_LastCombatPoolPlayed = 0;
        m_PlayerName = string.Empty;
        m_SocialId = string.Empty;
    }
}
