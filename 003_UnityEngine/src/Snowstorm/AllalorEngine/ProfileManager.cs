using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using allalor.common.patterns;
using OptimizedSerialization;

namespace Snowstorm.AllalorEngine
{
    /// <summary>
    /// Holds the profile list and the current user, and stores them in the global file under
    /// manager id "ProfileManager".
    /// </summary>
    public class ProfileManager : Singleton<ProfileManager>
    {
        //---------------------------------------------------------

        #region Static
        private static SaveMethodQuick m_SaveMethodQuick;        
        /// <summary>
        /// Both save methods are created lazily on first access and are shared by every instance.
        /// </summary>
        private static SaveMethodAdvanced m_SaveMethodAdvanced;

        // Extension des fichiers sauvegardés en tant que backup
        public const string m_RepertoryUser = "@CurUser";
        /// <summary>
        /// Appended to a save file's base name to form its backup name. For example, "Profile"
        /// becomes "ProfileCopySave.svg".
        /// </summary>
        public const string m_ExtensionCopySave = "CopySave";
        #endregion Static
        
        //---------------------------------------------------------

        #region Public Attributes
        public string m_ExtensionFile = ".svg";
        public string m_NameFileGlobalBase = "BaseGlobalFile";

        /// <summary>
        /// Written inside this manager's record after the registration version. Load reads it back
        /// but does not check it.
        /// </summary>
        public int m_SaveVersion = 0;
        #endregion Public Attributes

        //---------------------------------------------------------

        #region Private Attributes
        private bool m_FirstLoadComplete;

        /// <summary>
        /// Referencing a const here works regardless of declaration order, because consts are
        /// compile-time values.
        /// </summary>
        private string m_CurrentUser = m_StringGuest;
        private string m_Persistent = String.Empty;
        private string m_PersistentUser = String.Empty;

        // Liste des profils créé et sauvegardés
        private List<string> m_Profiles = new List<string>();

        private const string m_StringGuest = "Guest";        
        #endregion Private Attributes

        //---------------------------------------------------------

        #region Getter/Setter
        public static SaveMethodQuick InstanceQuick
        {
            get 
            {
                if (m_SaveMethodQuick == null)
                {
                    m_SaveMethodQuick = new SaveMethodQuick();
                }
                return ProfileManager.m_SaveMethodQuick; 
            }
        }

        public static SaveMethodAdvanced InstanceAdvanced
        {
            get 
            {
                if (m_SaveMethodAdvanced == null)
                {
                    m_SaveMethodAdvanced = new SaveMethodAdvanced();
                }

                return m_SaveMethodAdvanced;
            }
        }

        public bool FirstLoadComplete { get { return m_FirstLoadComplete; } }
        public List<string> GetProfiles {get { return m_Profiles; }}
        public string Persistent { get { return m_Persistent; } }
        public string PersistentUser { get { return m_PersistentUser; } }
        public string CurrentUser { get { return m_CurrentUser; } }
        #endregion Getter/Setter

        //---------------------------------------------------------

        #region MonoBehaviour Function
        /// <summary>
        /// Constructor Set ReadWrite not function Awake is not call
        /// </summary>
        public ProfileManager()
        {
            // Everything here runs when the singleton is created. Storage is chosen before the
            // global file is registered.
            m_Persistent = UnityEngine.Application.persistentDataPath;
            // For example, a persistentDataPath of "/data/app" gives "/data/app/User/".
            m_PersistentUser = m_Persistent + "/User/";
            LoadProfileList();

            if (UnityEngine.Application.isWebPlayer)
            {
                SetReadWriteMethods(new ReadWriteDataWebPlayer());
            }
            else
            {
                SetReadWriteMethods(new ReadWriteData());
            }

            // On ajoute le fichiers contenant les parametres du ProfileManager
            SaveMethodGlobal.RegisteredDataFile MyRegData = new SaveMethodGlobal.RegisteredDataFile(m_NameFileGlobalBase, "/", "ProfileManager", Load, Save, Reset, 0, false);
            // Registered with version 0 at the root path, with Load, Save and Reset as the file's
            // callbacks.
            ProfileManager.InstanceAdvanced.Register(MyRegData);
        }

        protected void OnApplicationFocus(bool a_Focus)
        {
        }

        protected void OnApplicationQuit()
        {
        }
        #endregion MonoBehaviour Function

        //---------------------------------------------------------		

        /// <summary>
        /// Set Class to deal with the String's Name and data storage directory files, default use PlayerPrefs 
        /// </summary>
        public void SetReadWriteMethods(SaveLoadMethods a_ReadWriteInstance)
        {
            SaveMethodGlobal.ReadWriteInstance = a_ReadWriteInstance;
        }

        /// <summary>
        /// Init ProfileManager
        /// </summary>
        public void InitProfileManager()
        {
            // Chaque save method possede les Global files
            // On Load donc
            ProfileManager.InstanceAdvanced.LoadGlobalFiles();
        }

        /// <summary>
        /// Load Data ProfileManager
        /// </summary>
        public void Load(BinaryReader a_Binread, int a_Version)
        {
            // Reads the m_SaveVersion written by Save. a_Version is the registration version
            // stored ahead of it. The fields must be read in Save's order: int, bool, string.
            int l_Version = 0;
            OptzSerializer<int>.Read(a_Binread, ref l_Version);
            OptzSerializer<bool>.Read(a_Binread, ref m_FirstLoadComplete);            
            OptzSerializer<string>.Read(a_Binread, ref m_CurrentUser);            
        }

        /// <summary>
        /// Save Data ProfileManager
        /// </summary>
        public void Save(BinaryWriter a_Binwrite)
        {
            // Any change to this sequence must be mirrored in Load.
            OptzSerializer<int>.Write(a_Binwrite, m_SaveVersion);
            OptzSerializer<bool>.Write(a_Binwrite, m_FirstLoadComplete);
            OptzSerializer<string>.Write(a_Binwrite, m_CurrentUser);
        }

        public void Reset()
        {
            // These defaults apply when the file, or this manager's record in it, is missing.
            m_FirstLoadComplete = false;
            m_CurrentUser = m_StringGuest;
        }

        /// <summary>
        /// Names are compared exactly. An unknown name is added and starts from reset user files,
        /// while a known name loads its own files. Either way the global file is rewritten so the
        /// selection persists.
        /// </summary>
        public void SelectProfile(string a_ProfileName)
        {
            // On regarde si le profile existe ou
            string l_SelectProfile = m_Profiles.Find(user => user == a_ProfileName);
            if (l_SelectProfile == null)
            {
                // On rajoute le Profile et on le sélectionne
                m_Profiles.Add(a_ProfileName);
                m_CurrentUser = a_ProfileName;
                ProfileManager.InstanceAdvanced.ResetUserFiles();
            }
            else
            {
                // On le selecitonne
                m_CurrentUser = a_ProfileName;
                ProfileManager.InstanceAdvanced.LoadUserFiles();
            }

            ProfileManager.InstanceAdvanced.SaveDataToFile("/", m_NameFileGlobalBase, false);
        }

        /// <summary>
        /// Delete the profile from memory and return true if it happen
        /// </summary>
        public bool DestroyProfile(string a_ProfileName)
        {
            // On le supprime s'il exists
            if(m_Profiles.Remove(a_ProfileName))
            {
                // Au niveau de la save, on efface que le fichier SaveUser
                // Existe pas encore car on regarde d'abord si le profile existe avant de le Save
                // Mais on efface de la liste la sauvegarde
                if(m_CurrentUser == a_ProfileName)
                {
                    // Stays null, not Guest, until another profile is selected or Reset runs. Only
                    // the in-memory list changes; no file is deleted here.
                    m_CurrentUser = null;                    
                }

                return true;
            }
            return false;
        }


        /// <summary>
        /// Load Profile List
        /// </summary>
        private void LoadProfileList()
        {
            // Each subdirectory of the user folder the files are written to becomes a profile.
            // Existing entries are not cleared, so repeated calls add the same names again.
            if (Directory.Exists(m_PersistentUser))
            {
                // On liste les fichiers du répertoire de sauvegardes
                string[] l_Files = Directory.GetDirectories(m_PersistentUser);
                foreach (string l_File in l_Files)
                {
                    string l_DirectoryName = Path.GetFileName(l_File);
                    m_Profiles.Add(l_DirectoryName);
                }
            }
        }
    }
}
