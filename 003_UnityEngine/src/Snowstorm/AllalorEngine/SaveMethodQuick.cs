using UnityEngine;

using System;

using System.IO;

namespace Snowstorm.AllalorEngine
{
    /// <summary>
    /// Every file is at the root "/" and has one fixed manager id. Names get the suffix "_Qu".
    /// </summary>
    public class SaveMethodQuick : SaveMethodGlobal
    {
        private const string m_SuffixeQuick = "_Qu";
        private const string m_PathFolderBase = "/";
        private const string m_NameManagerDefault = "QuickManagerId";

        public SaveMethodQuick() : base()
        {
        }

        /// <summary>
        /// Regitster a file in Save Sytem. 
        /// /!\ Path will be the persistence folder ONLY
        /// Adds in Save System 2 callback : SaveFuntion and LoadFunction
        /// Theses callback are responsable for the Save/Load/Reset, they should be used to save datas in your manager.
        /// /!\ there is NO manager, system use define a manager name automatically, user can't update the piority of the function. 
        /// /!\ each managers go on first in create order, please register your manager to your file first.
        /// Callbacks can't be removed
        /// Version of these datas are stored in the Save file.
        /// Also can be specified in which folder the file will be register, in the persistance folder of the player or in the persisten folder of the current user.
        /// <param name="a_NameFile">Name of the file register</param>
        /// <param name="a_Load">Function to Load</param>
        /// <param name="a_Save">Function to Save</param>
        /// <param name="a_Version">version of the datas you're saving</param>
        /// <param name="a_Userfolder">True if is User Folder</param>
        public void Register(string a_NameFile, Action<BinaryReader, int> a_Load, Action<BinaryWriter> a_Save, Action a_Reset, int a_Version, bool a_Userfolder)
        {
            string l_NameFile = a_NameFile + m_SuffixeQuick;

            // m_File holds the unsuffixed name, while the dictionary key uses the suffixed name.
            RegisteredDataFile l_InfoRegistration = new RegisteredDataFile(a_NameFile,
                                                                           m_PathFolderBase,
                                                                           m_NameManagerDefault,
                                                                           a_Load,
                                                                           a_Save,
                                                                           a_Reset,
                                                                           a_Version,
                                                                           a_Userfolder);


            // A second registration with the same name and the same flag adds a duplicate manager
            // id, which is logged as an error.
            if (a_Userfolder)
            {
                RegisterDic(m_DicDatasUser, m_PathFolderBase + l_NameFile, l_InfoRegistration);
            }
            else
            {
                RegisterDic(m_DicDatasGlobal, m_PathFolderBase + l_NameFile, l_InfoRegistration);
            }
        }

        /// <summary>
        /// Unregitster a file in Save System. 
        /// /!\ there is NO manager, system use define a manager name automatically.
        /// <param name="a_NameFile">Name of the file register</param>
        /// <param name="a_UserOnly">True if is User Folder</param>
        public void Unregister(string a_NameFile, bool a_UserOnly)
        {
            string l_NameFile = a_NameFile + m_SuffixeQuick;
     
            if (a_UserOnly)
            {
                // Unregister removes only the first registration under this name, because all of
                // them share the default manager id.
                UnregisterDic(m_DicDatasUser, m_PathFolderBase + l_NameFile, m_NameManagerDefault);
            }
            else
            {
                UnregisterDic(m_DicDatasGlobal, m_PathFolderBase + l_NameFile, m_NameManagerDefault);
            }
        }


        /// <summary>
        /// Load data from a file NO path because always in Persistence folder
        /// </summary>
        public void LoadDataFromFile(string a_NameFile, bool a_UserFile)
        {
            // The path is always the root. User files are skipped while no user is current.
            string l_NameFile = a_NameFile + m_SuffixeQuick;

            if (a_UserFile)
            {
                if (ProfileManager.Instance.CurrentUser != null)
                {
                    LoadDataFromFile(SetPathUser(m_PathFolderBase, l_NameFile), m_DicDatasUser[m_PathFolderBase + l_NameFile]);
                }
            }
            else
            {
                LoadDataFromFile(SetPath(m_PathFolderBase, l_NameFile), m_DicDatasGlobal[m_PathFolderBase + l_NameFile]);
            }
        }


        /// <summary>
        /// Save data in file NO path because always in Persistence folder
        /// </summary>
        public void SaveDataToFile(string a_NameFile, bool a_UserFile)
        {
            string l_NameFile = a_NameFile + m_SuffixeQuick;

            if (a_UserFile)
            {
                if (ProfileManager.Instance.CurrentUser != null)
                {
                    SaveDataToFile(SetPathUser(m_PathFolderBase, l_NameFile), m_DicDatasUser[m_PathFolderBase + l_NameFile]);
                }
            }
            else
            {
                SaveDataToFile(SetPath(m_PathFolderBase, l_NameFile), m_DicDatasGlobal[m_PathFolderBase + l_NameFile]);
            }
        }

        /// <summary>
        /// Reset data of files NO path because always in Persistence folder
        /// </summary>
        public void ResetDataFile(string a_NameFile, bool a_UserFile)
        {
            // Only the reset callbacks run, and nothing stored changes.
            string l_NameFile = a_NameFile + m_SuffixeQuick;

            if (a_UserFile)
            {
                if (ProfileManager.Instance.CurrentUser != null)
                {
                    ResetDataFile(m_PathFolderBase + l_NameFile, m_DicDatasUser[m_PathFolderBase + l_NameFile]);
                }
            }
            else
            {
                ResetDataFile(m_PathFolderBase + l_NameFile, m_DicDatasGlobal[m_PathFolderBase + l_NameFile]);
            }
        }

    }
}
