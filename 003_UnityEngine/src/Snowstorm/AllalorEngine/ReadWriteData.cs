using System.IO;
using OptimizedSerialization;
using System.Collections.Generic;
using allalor.common.patterns;

namespace Snowstorm.AllalorEngine
{
    /// <summary>
    /// Methods for read/write default Unity/C# data
    /// </summary>
    public class ReadWriteData : SaveLoadMethods
    {
        /// <summary>
        /// Shared by every load and save method of this instance, so file operations on one
        /// instance must not overlap.
        /// </summary>
        protected FileStream m_FStream = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public ReadWriteData()
            : base()
        {
        }

        /// <summary>
        /// Save to a file
        /// </summary>
        /// <param name="a_Path"></param>
        public void SaveToFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            // Directory problems are only logged. The finally block still attempts the save, which
            // throws if the directory is still missing.
            try
            {               
                // On Test si le répertoire existe sinon on le créé
                string l_Directory = Path.GetDirectoryName(a_Path);
                if (!Directory.Exists(l_Directory))
                {
                    Directory.CreateDirectory(l_Directory);
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarning("[ProfileManager] Directory error! Exception : " + e);
            }
            finally
            {


                // On sauvegarde et encode a la sauvegarde en local pour chaque Manager attaché
                // On a besoin de rajouter un int dédié à la version pour chaque manager
                // En cas de profil corrompus ou si lon est en mode debug et que l'on force la version
                Dictionary<string, byte[]> l_DicToSave = new Dictionary<string, byte[]>();

                // Recupére le nom du fichier
                string l_NameFile = Path.GetFileNameWithoutExtension(a_Path);

                // Each entry maps a manager id to its version int followed by that manager's
                // payload. The load methods rely on this layout.
                for (int i = 0; i < a_RegsData.Count; i++)
                {
                    // A manager without a save callback gets no entry, so the next full load
                    // resets it.
                    if (a_RegsData[i].m_SaveFunction != null)
                    {
                        // On save tout en attribuant l'id du Manager
                        using (MemoryStream l_MemoryStream = new MemoryStream())
                        {
                            using (BinaryWriter l_BinWriter = new BinaryWriter(l_MemoryStream))
                            {
                                // On écrit la version puis la lambda                     
                                OptzSerializer<int>.Write(l_BinWriter, a_RegsData[i].m_Version);
                                // A duplicate manager id makes the Add below throw
                                // ArgumentException, and the file is left untouched.
                                a_RegsData[i].m_SaveFunction(l_BinWriter);

                                // A la suite l'ID
                                l_DicToSave.Add(a_RegsData[i].m_ManagerId, l_MemoryStream.ToArray());
                                // On sauvegarde dans le dictionnaire
                            }
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("[ProfileManager] Save Callback file (" + l_NameFile + ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
                    }
                }

                // On applique la sauvegarde dans le fichier
                SaveFileCheck(a_Path, l_DicToSave);
            }
        }

        /// <summary>
        /// Save in File Only partial manager data 
        /// </summary>
        public void SavePartialToFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            // Merges one manager's record into the existing file. Every other record is kept byte
            // for byte.
            try
            {
                // On Test si le répertoire existe sinon on le créé
                string l_Directory = Path.GetDirectoryName(a_Path);
                if (!Directory.Exists(l_Directory))
                {
                    // With no directory there is no file to merge into, so every registration is
                    // written instead.
                    SaveToFile(a_Path, a_RegsData);
                    return;
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarning("[ProfileManager] Directory Error! Exception : " + e);
            }

            // On va chercher le fichier demandé
            try
            {
                // A missing or unreadable file aborts the partial save, and nothing is written.
                m_FStream = File.OpenRead(a_Path);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarning("[ProfileManager] File " + a_Path + " doesn't exist Exception : " + e);
                return;
            }

            // Gestion ID -> Byte
            Dictionary<string, byte[]> l_DicToSave = new Dictionary<string, byte[]>();

            // on met le fichier dans memory pour décrypter
            using (MemoryStream l_MemoryDecryptStream = new MemoryStream())
            {
                try
                {
                    // On décrypte le tout en memory
                    EncryptData.Decrypt(m_FStream, l_MemoryDecryptStream);

                    // On lit le contenu et on filtre
                    using (BinaryReader l_BinReader = new BinaryReader(l_MemoryDecryptStream))
                    {
                        // The whole decrypted file is read before the single entry is replaced.
                        OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Read(l_BinReader, ref l_DicToSave);
                    }
                }
                finally
                {
                    // On ferme le FileStream du fichier
                    m_FStream.Close();
                }
            }


            // Recupére le nom du fichier
            string l_NameFile = Path.GetFileNameWithoutExtension(a_Path);

            // On retrouve le manager qui herite des méthodes save/reset/load
            for (int i = 0; i < a_RegsData.Count; i++)
            {
                // Only the first registration with a matching id is saved. If none matches, the
                // file is rewritten with its old contents.
                if (a_RegsData[i].m_ManagerId == a_ManagerId)
                {
                    if (a_RegsData[i].m_SaveFunction != null)
                    {
                        // On save tout en attribuant l'id du Manager
                        using (MemoryStream l_MemoryStream = new MemoryStream())
                        {
                            using (BinaryWriter l_BinWriter = new BinaryWriter(l_MemoryStream))
                            {
                                // On écrit la version puis la lambda                     
                                OptzSerializer<int>.Write(l_BinWriter, a_RegsData[i].m_Version);
                                a_RegsData[i].m_SaveFunction(l_BinWriter);
                            }

                            // Replaces an existing record, or adds one if this manager was never
                            // saved. ToArray still works after the writer has closed the
                            // MemoryStream.
                            if (l_DicToSave.ContainsKey(a_ManagerId))
                            {
                                l_DicToSave[a_ManagerId] = l_MemoryStream.ToArray();
                            }
                            else
                            {
                                // On rajoute a la suite l'ID
                                l_DicToSave.Add(a_ManagerId, l_MemoryStream.ToArray());
                            }
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("[ProfileManager] Save Callback file <" + l_NameFile + "> and manager <" + a_RegsData[i].m_ManagerId + "> is NULL");
                    }

                    break;
                }
            }

            // On applique la sauvegarde dans le fichier
            SaveFileCheck(a_Path, l_DicToSave);
        }

        /// <summary>
        /// Load From a file
        /// </summary>
        /// <param name="a_Path"></param>
        public void LoadFromFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            // Each registration ends up either loaded from its record or reset, unless reading
            // fails part way through.
            string l_NameFile = Path.GetFileNameWithoutExtension(a_Path);

            // On va chercher le fichier demandé
            try
            {
                m_FStream = File.OpenRead(a_Path);
            }
            catch (System.Exception e)
            {
                // On reset toutes les datas pour éviter les erreurs
                for (int indexReg = 0; indexReg < a_RegsData.Count; indexReg++)
                {
                    // With no readable file, every manager falls back to its defaults.
                    if (a_RegsData[indexReg].m_ResetFunction != null)
                    {
                        a_RegsData[indexReg].m_ResetFunction();
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("[ProfileManager] Reset Callback file (" + l_NameFile + ") and manager (" + a_RegsData[indexReg].m_ManagerId + ") is NULL Exception : " + e);
                    }
                }

                return;
            }

            if (m_FStream != null)
            {
                // on met le fichier dans memory pour décrypter
                using (MemoryStream l_MemoryDecryptStream = new MemoryStream())
                {

                    // The file stream is closed in finally, whether or not decryption succeeds.
                    try
                    {
                        // On décrypte le tout en memory
                        EncryptData.Decrypt(m_FStream, l_MemoryDecryptStream);

                        Dictionary<string, byte[]> l_DicToSave = new Dictionary<string, byte[]>();

                        using (BinaryReader l_BinReader = new BinaryReader(l_MemoryDecryptStream))
                        {
                            // The decrypted bytes must form a dictionary in the layout WriteFile
                            // produces.
                            OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Read(l_BinReader, ref l_DicToSave);
                        }

                        // On charge dans le ProfileManager
                        for (int i = 0; i < a_RegsData.Count; i++)
                        {
                            // Si une data est présente sur le fichier correspondant on l'utilise
                            // Sinon on revient aux valeurs par defaut
                            if (l_DicToSave.ContainsKey(a_RegsData[i].m_ManagerId))
                            {
                                if (a_RegsData[i].m_LoadFunction != null)
                                {
                                    // The stored version int is read first and handed to the load
                                    // callback, which then reads its own payload.
                                    using (MemoryStream l_MemoryReadStream = new MemoryStream(l_DicToSave[a_RegsData[i].m_ManagerId]))
                                    {
                                        using (BinaryReader l_BinReader = new BinaryReader(l_MemoryReadStream))
                                        {
                                            //Gestion des versions                                            
                                            int l_Version = 0;
                                            OptzSerializer<int>.Read(l_BinReader, ref l_Version);

                                            a_RegsData[i].m_LoadFunction(l_BinReader, l_Version);
                                        }
                                    }
                                }
                                else
                                {
                                    UnityEngine.Debug.LogWarning("[ProfileManager] Load Callback file (" + l_NameFile + ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
                                }
                            }
                            else
                            {
                                // A manager missing from the file is reset, so it does not keep
                                // stale data.
                                if (a_RegsData[i].m_ResetFunction != null)
                                {
                                    a_RegsData[i].m_ResetFunction();
                                }
                                else
                                {
                                    UnityEngine.Debug.LogWarning("[ProfileManager] Reset Callback file (" + l_NameFile + ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
                                }
                            }
                        }

                    }
                    catch (System.Exception e)
                    {
                        // Errors are only logged. Managers handled before the failure keep their
                        // loaded state, and later ones are neither loaded nor reset.
                        UnityEngine.Debug.LogError("Some data can't be read in file : " + l_NameFile + "  Exception : " + e);
                    }
                    finally
                    {
                        // On doit le faire sinon problème de déchiffrement
                        m_FStream.Close();
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("File " + a_Path + " doesn't exist.");
                return;
            }

        }

        /// <summary>
        /// Load in File Only partial manager data 
        /// </summary>
        public void LoadPartialFromFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            // Unlike LoadFromFile, a missing file leaves the manager untouched instead of
            // resetting it.
            try
            {
                m_FStream = File.OpenRead(a_Path);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogWarning("[ProfileManager] File " + a_Path + " doesn't exist. Exception : " + e);
                return;
            }

            // Recupére le nom du fichier
            string l_NameFile = Path.GetFileNameWithoutExtension(a_Path);

            if (m_FStream != null)
            {
                // on met le fichier dans memory pour décrypter
                using (MemoryStream l_MemoryDecryptStream = new MemoryStream())
                {
                    try
                    {
                        // On décrypte le tout en memory
                        EncryptData.Decrypt(m_FStream, l_MemoryDecryptStream);

                        Dictionary<string, byte[]> l_DicToSave = new Dictionary<string, byte[]>();

                        using (BinaryReader l_BinReader = new BinaryReader(l_MemoryDecryptStream))
                        {
                            OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Read(l_BinReader, ref l_DicToSave);
                        }


                        // On chercher le manager adéquoi et on load
                        for (int i = 0; i < a_RegsData.Count; i++)
                        {
                            if (a_RegsData[i].m_ManagerId == a_ManagerId)
                            {
                                if (a_RegsData[i].m_LoadFunction != null)
                                {
                                    // A manager absent from the file throws KeyNotFoundException
                                    // here. It is only logged, and the manager's state is not
                                    // reset.
                                    using (MemoryStream l_MemoryReadStream = new MemoryStream(l_DicToSave[a_RegsData[i].m_ManagerId]))
                                    {
                                        using (BinaryReader l_BinReader = new BinaryReader(l_MemoryReadStream))
                                        {

                                            //Gestion des versions                                            
                                            int l_Version = 0;
                                            OptzSerializer<int>.Read(l_BinReader, ref l_Version);

                                            a_RegsData[i].m_LoadFunction(l_BinReader, l_Version);
                                        }
                                    }
                                }
                                else
                                {
                                    UnityEngine.Debug.LogWarning("[ProfileManager] Load Callback for file (" + l_NameFile + ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
                                }

                                // Only the first registration with the id is loaded.
                                break;
                            }
                        }

                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogError("Some data can't be read in file : " + l_NameFile + " Exception : " + e);
                    }
                    finally
                    {
                        // On doit le faire sinon problème de déchiffrement
                        m_FStream.Close();
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogWarning("File " + a_Path + " doesn't exist.");
                return;
            }
        }

        /// <summary>
        /// Check si le fichier existe pour faire la sauvegarde
        /// </summary>
        /// <param name="a_Path">File path to save</param>
        /// <param name="a_DicToSave">String to save</param>
        protected void SaveFileCheck(string a_Path, Dictionary<string, byte[]> a_DicToSave)
        {
            //Fin du Nom = CopySave + l'extension du fichier de sauvegarde
            string l_PathBackUp = Path.GetDirectoryName(a_Path)
                + "/"
                + Path.GetFileNameWithoutExtension(a_Path)
                + ProfileManager.m_ExtensionCopySave
                + ProfileManager.Instance.m_ExtensionFile;

            // The current file's contents become the backup before the overwrite below. For
            // example, "/d/User/Profile.svg" backs up to "/d/User/ProfileCopySave.svg", with the
            // extension always taken from m_ExtensionFile.
            if (File.Exists(a_Path))
            {
                File.Copy(a_Path, l_PathBackUp, true);
            }

            // On sauvegarde le fichier           

            WriteFile(a_Path, a_DicToSave);
        }

        /// <summary>
        /// Write, encrypt and Close the file use by SaveFile
        /// </summary>
        /// <param name="a_Path"></param>
        /// <param name="a_DicToSave"></param>
        protected void WriteFile(string a_Path, Dictionary<string, byte[]> a_DicToSave)
        {
            // Serializes into memory first, then encrypts into the file in one pass.
            using (MemoryStream l_MemoryStream = new MemoryStream())
            {
                // On save tout
                using (m_FStream = new FileStream(a_Path, FileMode.Create))
                {
                    // FileMode.Create has already truncated the file, so after a failure below the
                    // backup holds the only earlier copy.
                    try
                    {
                        using (BinaryWriter l_BinWriter = new BinaryWriter(l_MemoryStream))
                        {
                            OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Write(l_BinWriter, a_DicToSave);

                            // On encrypt le tout
                            l_MemoryStream.Seek(0, SeekOrigin.Begin);
                            // The stream was rewound so encryption starts at the first serialized
                            // byte. This still runs inside the writer's using, so the MemoryStream
                            // is open.
                            EncryptData.Encrypt(l_MemoryStream, m_FStream);
                        }
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.Log(e.Message);
                        // Only the message is logged, then the exception is rethrown so callers
                        // see the failure. The using blocks still close the file.
                        throw;
                    }
                }
            }
        }
    }
}
