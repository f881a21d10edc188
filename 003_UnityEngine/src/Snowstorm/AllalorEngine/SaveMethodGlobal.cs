/*
 * Keeps two registries of save entries grouped by file key (directory plus file name): one for
 * data shared by every user and one for the current user. Subclasses add entries through
 * RegisterDic. The bulk methods walk a registry, split each key back into directory and name, and
 * build the disk path from ProfileManager's persistent folders. They then pass that path and the
 * file's entry list to the static ReadWriteInstance storage object. Reset calls the callbacks
 * directly without touching storage. User work runs only while ProfileManager has a current user.
 */
using System.Collections.Generic;
using UnityEngine;


using System;


using System.IO;
using System.Linq;

using allalor.common.patterns;
namespace Snowstorm.AllalorEngine
{
    public abstract class SaveMethodGlobal
    {
        // Class info manager
        public class RegisteredDataFile
        {
            /// <summary>
            /// Warns about at most one null callback, checking Load, then Save, then Reset, so only
            /// the first missing one in that order is reported. Null callbacks are still stored and
            /// are handled later by the save, load and reset loops.
            /// </summary>
            private void ErrorMessageDataFile(Action<BinaryReader, int> a_Load, Action<BinaryWriter> a_Save, Action a_Reset)
            {
                if (a_Load == null)
                {
                    Debug.LogWarning("Callback Load is null.");
                }

                else if (a_Save == null)
                {
                    Debug.LogWarning("Callback Save is null.");
                }
                else if (a_Reset == null)
                {
                    Debug.LogWarning("Callback Reset is null.");
                }
            }
            public RegisteredDataFile(string a_File,
                                      string a_Path,
                                      string a_ManagerId,
                                      Action<BinaryReader, int> a_Load,
                                      Action<BinaryWriter> a_Save,
                                      Action a_Reset,
                                      int a_Version,
                                      bool a_Userfolder)
            {
                ErrorMessageDataFile(a_Load, a_Save, a_Reset);

                m_File = a_File;
                m_Path = a_Path;
                m_ManagerId = a_ManagerId;
                m_LoadFunction = a_Load;
                m_SaveFunction = a_Save;
                m_ResetFunction = a_Reset;
                m_Version = a_Version;
                m_UserFolder = a_Userfolder;
            }

            /// <summary>
            /// m_Path plus m_File form the registry key; m_ManagerId identifies the entry within
            /// that file's list and also ends the storage key used by ReadWriteDataWebPlayer.
            /// </summary>
            public string m_File = string.Empty;
            public Action<BinaryReader, int> m_LoadFunction = null;
            public string m_ManagerId = string.Empty;

            public string m_Path = string.Empty;
            public Action m_ResetFunction = null;
            public Action<BinaryWriter> m_SaveFunction = null;
            public bool m_UserFolder = false;
            /// <summary>
            /// Written ahead of the save callback's data and handed back to the load callback.
            /// </summary>
            public int m_Version = 0;


        }

        /// <summary>
        /// Keyed by directory plus file name, for example "/save_Qu". Each list keeps registration
        /// order, which is the order the callbacks run in. The user registry is processed only
        /// while ProfileManager has a current user.
        /// </summary>
        protected Dictionary<string, List<RegisteredDataFile>> m_DicDatasGlobal = new Dictionary<string, List<RegisteredDataFile>>();
        protected Dictionary<string, List<RegisteredDataFile>> m_DicDatasUser = new Dictionary<string, List<RegisteredDataFile>>();



        /// <summary>
        /// Static, so one storage object is shared by every instance of every subclass. The getter
        /// is private, so subclasses reach it only through the load and save helpers below, and it
        /// must be set before they can do anything but log.
        /// </summary>
        private static SaveLoadMethods s_ReadWriteInstance = null;
        protected List<string> m_Profiles = new List<string>();
        protected SaveMethodGlobal()
        {
        }
        public static SaveLoadMethods ReadWriteInstance
        {
            private get { return s_ReadWriteInstance; }
            set { s_ReadWriteInstance = value; }
        }


        /// <summary>
        /// Builds the key by plain concatenation with no separator added: m_Path "saves/" and
        /// m_File "slot_Ad" give "saves/slot_Ad".
        /// </summary>
        protected void RegisterDic(Dictionary<string, List<RegisteredDataFile>> a_Dico, RegisteredDataFile a_InfoRegistration)
        {
            string l_Path = a_InfoRegistration.m_Path + a_InfoRegistration.m_File;
            RegisterDic(a_Dico, l_Path, a_InfoRegistration);
        }

        protected void RegisterDic(Dictionary<string, List<RegisteredDataFile>> a_Dico, string a_Path, RegisteredDataFile a_InfoRegistration)
        {
            // A duplicate manager id under the same key is logged as an error but is still
            // appended, so the list can hold two entries with that id.
            if (a_Dico.ContainsKey(a_Path) && a_Dico[a_Path].Find(x => x.m_ManagerId == a_InfoRegistration.m_ManagerId) != null)
            {
                Debug.LogError(" you already have a manager " + a_InfoRegistration.m_ManagerId + " register to the filepath => " + a_Path);
            }
            if (!a_Dico.ContainsKey(a_Path))
            {
                a_Dico.Add(a_Path, new List<RegisteredDataFile>());
            }

            a_Dico[a_Path].Add(a_InfoRegistration);
        }

        protected void UnregisterDic(Dictionary<string, List<RegisteredDataFile>> a_Dico, string a_Path, string a_ManagerId)
        {
            if (a_Dico.ContainsKey(a_Path))
            {
                List<RegisteredDataFile> l_RegsData = a_Dico[a_Path];
                // The count is read once, so the break after Remove is what stops the loop from
                // indexing past the shortened list. Only the first entry with a_ManagerId is
                // removed. An unknown key or id changes nothing, and a list emptied here stays in
                // the dictionary.
                int l_Length = a_Dico[a_Path].Count;
                for (int index = 0; index < l_Length; index++)
                {
                    if (l_RegsData[index].m_ManagerId == a_ManagerId)
                    {
                        l_RegsData.Remove(l_RegsData[index]);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Load all files registered
        /// </summary>
        public void LoadAllFiles()
        {
            // Global files load before user files.
            LoadGlobalFiles();
            if (ProfileManager.Instance.CurrentUser != null)
            {
                LoadUserFiles();
            }
        }

        /// <summary>
        /// Load all global registered Files
        /// </summary>
        public void LoadGlobalFiles()
        {
            // Iterates the live key collection, so a load callback that registers a file under a
            // new key during this loop makes the enumeration throw InvalidOperationException.
            foreach (string item in m_DicDatasGlobal.Keys)
            {
                // The key is split back into directory, with its trailing separator, and name.
                // Example: "/save_Ad" gives "/" + "save_Ad". Keys must round-trip through
                // this split to match the dictionary again.
                LoadDataFromFileInternal(KeyDirectory(item), KeyFileName(item), false);
            }
        }

        /// <summary>
        /// Load all user registered Files
        /// </summary>
        public void LoadUserFiles()
        {
            foreach (string item in m_DicDatasUser.Keys)
            {
                // Same split as for global keys; LoadDataFromFileInternal checks again for a
                // current user.
                LoadDataFromFileInternal(KeyDirectory(item), KeyFileName(item), true);
            }
        }

        /// <summary>
        /// Rebuilds the key from a_Path + a_NameFile to fetch the entry list, and a key that is not
        /// registered makes the indexer throw KeyNotFoundException. With no current user the user
        /// branch does nothing.
        /// </summary>
        protected void LoadDataFromFileInternal(string a_Path, string a_NameFile, bool a_UserFile)
        {
            if (a_UserFile)
            {
                if (ProfileManager.Instance.CurrentUser != null)
                {
                    LoadDataFromFile(SetPathUser(a_Path, a_NameFile), m_DicDatasUser[a_Path + a_NameFile]);
                }
            }
            else
            {
                LoadDataFromFile(SetPath(a_Path, a_NameFile), m_DicDatasGlobal[a_Path + a_NameFile]);
            }
        }

        /// <summary>
        /// Load data from a file with a path
        /// </summary>
        protected void LoadDataFromFile(string a_Path, List<RegisteredDataFile> a_RegsData)
        {
            // With no storage object set this only logs, and none of the entries' load callbacks
            // run.
            if (ReadWriteInstance != null)
            {
                ReadWriteInstance.LoadFromFile(a_Path, a_RegsData);
            }
            else
            {
                DisplayErrorInterface();
            }
        }
        /// <summary>
        /// Load partial data from a file and a specific manager
        /// </summary>

        protected void LoadDataPartialFromFile(string a_Path, string a_ManagerId, List<RegisteredDataFile> a_RegsData)
        {
            if (ReadWriteInstance != null)
            {
                ReadWriteInstance.LoadPartialFromFile(a_Path, a_ManagerId, a_RegsData);
            }
            else
            {
                DisplayErrorInterface();
            }
        }

        /// <summary>
        /// Save all files registered
        /// </summary>
        public void SaveAll()
        {
            // Same order and user check as LoadAllFiles.
            SaveGlobalFiles();
            if (ProfileManager.Instance.CurrentUser != null)
            {
                SaveUserFiles();
            }
        }

        /// <summary>
        /// Save all global registered Files
        /// </summary>
        public void SaveGlobalFiles()
        {
            foreach (KeyValuePair<string, List<RegisteredDataFile>> item in m_DicDatasGlobal)
            {
                SaveDataToFileInternal(KeyDirectory(item.Key), KeyFileName(item.Key), false);
            }
        }
        /// <summary>
        /// Save all user registered Files
        /// </summary>

        public void SaveUserFiles()
        {
            foreach (KeyValuePair<string, List<RegisteredDataFile>> item in m_DicDatasUser)
            {
                SaveDataToFileInternal(KeyDirectory(item.Key), KeyFileName(item.Key), true);
            }
        }
        protected void SaveDataToFileInternal(string a_Path, string a_NameFile, bool a_UserFile)
        {
            if (a_UserFile)
            {
                if (ProfileManager.Instance.CurrentUser != null)
                {
                    SaveDataToFile(SetPathUser(a_Path, a_NameFile), m_DicDatasUser[a_Path + a_NameFile]);
                }
            }
            else
            {
                SaveDataToFile(SetPath(a_Path, a_NameFile), m_DicDatasGlobal[a_Path + a_NameFile]);
            }
        }

        /// <summary>
        /// Save data in file with path specified
        /// </summary>
        protected void SaveDataToFile(string a_Path, List<RegisteredDataFile> a_RegsData)
        {
            // Without a storage object nothing is written and only a log line is emitted.
            if (ReadWriteInstance != null)
            {
                ReadWriteInstance.SaveToFile(a_Path, a_RegsData);
            }
            else
            {
                DisplayErrorInterface();
            }
        }

        /// <summary>
        /// Save partial data in file with path specified
        /// </summary>
        protected void SaveDataPartialFile(string a_Path, string a_ManagerId, List<RegisteredDataFile> a_RegsData)
        {
            if (ReadWriteInstance != null)
            {
                ReadWriteInstance.SavePartialToFile(a_Path, a_ManagerId, a_RegsData);
            }
            else
            {
                DisplayErrorInterface();
            }
        }

        /// <summary>
        /// Reset all files registered
        /// </summary>
        public void ResetAllFiles()
        {
            ResetGlobalFiles();
            if (ProfileManager.Instance.CurrentUser != null)
            {
                ResetUserFiles();
            }
        }

        /// <summary>
        /// Reset files registered for all users
        /// </summary>
        public void ResetGlobalFiles()
        {
            // Passes the registry key rather than a disk path; ResetDataFile uses it only for the
            // file name in its warning.
            foreach (string item in m_DicDatasGlobal.Keys)
            {
                ResetDataFile(item, m_DicDatasGlobal[item]);
            }
        }
        /// <summary>
        /// Reset files registered only for users
        /// </summary>

        public void ResetUserFiles()
        {
            // Checks for a current user on its own, so a direct call with none does nothing, just
            // as through ResetAllFiles.
            if (ProfileManager.Instance.CurrentUser != null)
            {
                foreach (string item in m_DicDatasUser.Keys)
                {
                    ResetDataFile(item, m_DicDatasUser[item]);
                }
            }
        }

        /// <summary>
        /// Reset data of files with path specified
        /// </summary>
        protected void ResetDataFile(string a_Path, List<RegisteredDataFile> a_RegsData)
        {
            // Runs every reset callback in registration order, including duplicates of one manager
            // id; a null callback is logged and skipped.
            for (int index = 0; index < a_RegsData.Count; index++)
            {
                if (a_RegsData[index].m_ResetFunction != null)
                {
                    a_RegsData[index].m_ResetFunction();
                }
                else
                {
                    Debug.LogWarning("[ProfileManager] Reset Callback file (" + Path.GetFileNameWithoutExtension(a_Path) + ") and manager (" + a_RegsData[index].m_ManagerId + ") is NULL");
                }
            }
        }

        /// <summary>
        /// Reset partial file for specific manager by path
        /// </summary>
        protected void ResetPartialFile(string a_Path, string a_ManagerId, List<RegisteredDataFile> a_RegsData)
        {
            for (int index = 0; index < a_RegsData.Count; index++)
            {
                // Stops at the first entry with a_ManagerId, so a second entry with that id is not
                // reset; no match does nothing.
                if (a_RegsData[index].m_ManagerId == a_ManagerId)
                {
                    if (a_RegsData[index].m_ResetFunction != null)
                    {
                        a_RegsData[index].m_ResetFunction();
                    }
                    else
                    {
                        Debug.LogWarning("[ProfileManager] Reset Callback for file (" + Path.GetFileNameWithoutExtension(a_Path) + ") and manager (" + a_RegsData[index].m_ManagerId + ") is NULL");
                    }
                    return;
                }
            }
        }

        protected string SetPathUser(string a_Path, string a_NameFile)
        {
            if (a_Path == "/")
            {
                return (ProfileManager.Instance.PersistentUser + "@CurUser/" + a_NameFile + ProfileManager.Instance.m_ExtensionFile).Replace("@CurUser", ProfileManager.Instance.CurrentUser);
            }
            else
                return (ProfileManager.Instance.PersistentUser + "@CurUser/" + a_Path + a_NameFile + ProfileManager.Instance.m_ExtensionFile).Replace("@CurUser", ProfileManager.Instance.CurrentUser);
        }

        /// <summary>
        /// Example: Persistent "D", a_Path "saves/" and a_NameFile "slot_Ad" give "D/saves/slot_Ad"
        /// plus m_ExtensionFile, while a_Path "/" gives "D/slot_Ad" rather than "D//slot_Ad".
        /// Unlike SetPathUser, a "/" is always added after the base folder.
        /// </summary>
        protected string SetPath(string a_Path, string a_NameFile)
        {
            if (a_Path == "/")
            {
                return ProfileManager.Instance.Persistent + "/" + a_NameFile + ProfileManager.Instance.m_ExtensionFile;
            }
            else
                return ProfileManager.Instance.Persistent + "/" + a_Path + a_NameFile + ProfileManager.Instance.m_ExtensionFile;
        }

        /// <summary>
        /// Keeps everything up to and including the last slash or backslash, so "saves/slot_Ad"
        /// gives "saves/". A key with neither gives "" because LastIndexOfAny returns -1.
        /// </summary>
        private string KeyDirectory(string a_Key)
        {
            return a_Key.Substring(0, a_Key.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// The complement of KeyDirectory: "saves/slot_Ad" gives "slot_Ad" and a key with no
        /// separator is returned whole, so directory plus name always rebuilds the original key.
        /// </summary>
        private string KeyFileName(string a_Key)
        {
            return a_Key.Substring(a_Key.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// Logs at normal level, not as a warning or error.
        /// </summary>
        private void DisplayErrorInterface()
        {
            Debug.Log("No script ReadWriteData initialize, use SetReadWriteMethods from ProfileManager.");
        }
    }
}
