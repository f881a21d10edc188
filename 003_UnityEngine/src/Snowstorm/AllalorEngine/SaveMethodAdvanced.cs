using UnityEngine;


using System;


using System.IO;

namespace Snowstorm.AllalorEngine
{
    /// <summary>
    /// Registers files under their name plus "_Ad", with any path and several managers per file.
    /// The suffix keeps these keys apart from SaveMethodQuick files of the same name.
    /// </summary>
    public class SaveMethodAdvanced : SaveMethodGlobal
    {
        private const string m_SuffixeAdvanced = "_Ad";

        public SaveMethodAdvanced() : base()
        {
        }

        /// <summary>
        /// Regitster a file in Save System. 
        /// /!\Register a RegisteredDatafile not this one. Please use new one <see cref="Register(SaveMethodGlobal.RegisteredDataFile)"/> 
        /// Adds in Save System many callback : SaveFuntion, LoadFunction and ResetFunction. 
        /// Theses callback are responsable for the Save/Load/Reset, they should be used to save datas in your manager.
        /// Version of these datas are stored in the Save file.
        /// Callbacks can be removed, in this case any datas in your manager will be lost.
        /// Also can be specified in which folder the file will be register, in the persistance folder of the player or in the persisten folder of the current user.
        /// <param name="a_Path">Directory where is register register. Can be global path (<see cref="allalor.common.patterns.Singleton<ProfileManager>.Persistent"/> ) or user path (<see cref="allalor.common.patterns.Singleton<ProfileManager>.PersistentUser"/> )</param>
        /// <param name="a_NameFile">Name of the file register</param>
        /// <param name="a_InfoRegistration">All infos are contained into a class RegisteredDataFile - <see cref="SaveMethodGlobal.RegisteredDataFile"/></param>
        [ObsoleteAttribute]
        public void Register(string a_Path, string a_NameFile, SaveMethodGlobal.RegisteredDataFile a_InfoRegistration)
        {
            // Every public method appends the suffix before building the key, so callers always
            // pass the bare file name.
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_InfoRegistration.m_UserFolder)
            {
                RegisterDic(m_DicDatasUser, a_Path + l_NameFile, a_InfoRegistration);
            }
            else
            {
                RegisterDic(m_DicDatasGlobal, a_Path + l_NameFile, a_InfoRegistration);
            }
        }

        /// <summary>
        /// Regitster a file in Save System. 
        /// Adds in Save System many callback : SaveFuntion, LoadFunction and ResetFunction. 
        /// Theses callback are responsable for the Save/Load/Reset, they should be used to save datas in your manager.
        /// Version of these datas are stored in the Save file.
        /// Callbacks can be removed, in this case any datas in your manager will be lost.
        /// Also can be specified in which folder the file will be register, in the persistance folder of the player or in the persisten folder of the current user.
        /// <param name="a_InfoRegistration">All infos are contained into a class RegisteredDataFile - <see cref="SaveMethodGlobal.RegisteredDataFile"/></param>
        public void Register(SaveMethodGlobal.RegisteredDataFile a_InfoRegistration)
        {
            // This is the same object the caller passed in, so the caller's m_File also gains the
            // "_Ad" suffix.
            SaveMethodGlobal.RegisteredDataFile l_InfoRegistration = a_InfoRegistration;
            l_InfoRegistration.m_File += m_SuffixeAdvanced;

            // The user flag chooses which dictionary holds the entry. Unregister, load, save and
            // reset must be given the same flag, or the lookup fails.
            if (a_InfoRegistration.m_UserFolder)
            {
                RegisterDic(m_DicDatasUser, l_InfoRegistration);
            }
            else
            {
                RegisterDic(m_DicDatasGlobal, l_InfoRegistration);
            }
        }

        /// <summary>
        /// Unregitster a file in Save System. 
        /// <param name="a_Path">Directory where the file is registered</param>
        /// <param name="a_NameFile">Name of the file registered</param>
        /// <param name="a_ManagerId">Manager Id who was registered to the file</param>
        /// <param name="a_UserOnly">True if is User Folder</param>
        public void Unregister(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserOnly)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_UserOnly)
            {
                UnregisterDic(m_DicDatasUser, a_Path + l_NameFile, a_ManagerId);
            }
            else
            {
                UnregisterDic(m_DicDatasGlobal, a_Path + l_NameFile, a_ManagerId);
            }
        }

        /// <summary>
        /// Unregitster a file in Save System. From Path, to find the file if doesn't exist, nothing will be deleted .
        /// Adds in Save System many callback : SaveFuntion, LoadFunction and ResetFunction. 
        /// Theses callback are responsable for the Save/Load/Reset, they should be used to save datas in your manager.
        /// Version of these datas are stored in the Save file.
        /// Callbacks can be removed, in this case any datas in your manager will be lost.
        /// Also can be specified in which folder the file will be register, in the persistance folder of the player or in the persisten folder of the current user.
        /// <param name="a_InfoRegistration">All infos are contained into a class RegisteredDataFile - <see cref="SaveMethodGlobal.RegisteredDataFile"/></param>
        public void Unregister(SaveMethodGlobal.RegisteredDataFile a_InfoRegistration)
        {
            // Register already gave m_File its suffix, so the key is used as it is.
            UnregisterDic(a_InfoRegistration.m_UserFolder ? m_DicDatasUser : m_DicDatasGlobal,
                a_InfoRegistration.m_Path + a_InfoRegistration.m_File, a_InfoRegistration.m_ManagerId);
        }

        /// <summary>
        /// Load data from a file with a path
        /// </summary>
        public void LoadDataFromFile(string a_Path, string a_NameFile, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            // User files are silently skipped while no user is current. The indexer below throws
            // KeyNotFoundException if the file was never registered.
            if (a_UserFile)
            {
                if (Snowstorm.AllalorEngine.ProfileManager.Instance.CurrentUser!=null)
                { 
                    // The dictionary key is the unsuffixed-path form a_Path + name. The on-disk
                    // path is built from the same parts under the current user's folder.
                    LoadDataFromFile(SetPathUser(a_Path, l_NameFile), m_DicDatasUser[a_Path + l_NameFile]);
                }
            }
            else
            {
                // Global files live under the persistent folder, with no user part.
                LoadDataFromFile(SetPath(a_Path, l_NameFile), m_DicDatasGlobal[a_Path + l_NameFile]);
            }
        }

        /// <summary>
        /// Load Partial Data from a specific file from a manager
        /// </summary>
        /// <param name="a_Path">Path to the file</param>
        /// <param name="a_ManagerId">Manager Id who was registered to the file</param>
        /// <param name="a_NameFile">Name of the file</param>
        /// <param name="a_UserFile"></param>
        public void LoadPartialFromFile(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_UserFile)
            {
                if (Snowstorm.AllalorEngine.ProfileManager.Instance.CurrentUser != null)
                {
                    // The manager id only reaches the backend. The web-player backend still loads
                    // the whole file.
                    LoadDataPartialFromFile(SetPathUser(a_Path, l_NameFile), a_ManagerId, m_DicDatasUser[a_Path + l_NameFile]);
                }
            }
            else
            {
                LoadDataPartialFromFile(SetPath(a_Path, l_NameFile), a_ManagerId, m_DicDatasGlobal[a_Path + l_NameFile]);
            }
        }

        /// <summary>
        /// Save data in file with path specified
        /// </summary>
        public void SaveDataToFile(string a_Path, string a_NameFile, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_UserFile)
            {
                if (Snowstorm.AllalorEngine.ProfileManager.Instance.CurrentUser != null)
                {
                    SaveDataToFile(SetPathUser(a_Path, l_NameFile), m_DicDatasUser[a_Path + l_NameFile]);
                }
            }
            else
            {
                SaveDataToFile(SetPath(a_Path, l_NameFile), m_DicDatasGlobal[a_Path + l_NameFile]);
            }
        }


        /// <summary>
        /// Save Partial Data from a specific file from a manager
        /// </summary>
        /// <param name="a_Path">Path to the file</param>
        /// <param name="a_ManagerId">Manager Id who was registered to the file</param>
        /// <param name="a_NameFile">Name of the file</param>
        /// <param name="a_UserFile"></param>
        public void SavePartialFile(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_UserFile)
            {
                if (Snowstorm.AllalorEngine.ProfileManager.Instance.CurrentUser != null)
                {
                    // The backend decides whether only this manager is written. The web-player
                    // backend writes the whole file.
                    SaveDataPartialFile(SetPathUser(a_Path, l_NameFile), a_ManagerId, m_DicDatasUser[a_Path + l_NameFile]);
                }
            }
            else
            {
                SaveDataPartialFile(SetPath(a_Path, l_NameFile), a_ManagerId, m_DicDatasGlobal[a_Path + l_NameFile]);
            }
        }


        /// <summary>
        /// Reset data of files with path specified
        /// </summary>
        public void ResetDataFile(string a_Path, string a_NameFile, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_UserFile)
            {
                if (Snowstorm.AllalorEngine.ProfileManager.Instance.CurrentUser != null)
                {
                    // A reset only runs callbacks, so no stored data is touched. The key passed is
                    // the dictionary key, not a storage path.
                    ResetDataFile(a_Path + l_NameFile, m_DicDatasUser[a_Path + l_NameFile]);
                }
            }
            else
            {
                ResetDataFile(a_Path + l_NameFile, m_DicDatasGlobal[a_Path + l_NameFile]);
            }
        }

        /// <summary>
        /// Reset partial file for specific manager by path
        /// </summary>
        public void ResetPartialFile(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeAdvanced;

            if (a_UserFile)
            {
                if (Snowstorm.AllalorEngine.ProfileManager.Instance.CurrentUser != null)
                {
                    // Only the first manager in the list with this id is reset.
                    ResetPartialFile(a_Path + l_NameFile, a_ManagerId, m_DicDatasUser[a_Path + l_NameFile]);
                }
            }
            else
            {
                ResetPartialFile(a_Path + l_NameFile, a_ManagerId, m_DicDatasGlobal[a_Path + l_NameFile]);
            }
        }
    }
}
