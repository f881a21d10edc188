/*
 * Stores each registered manager's save data in PlayerPrefs rather than on disk, as one Base64
 * string per manager under a key made of the save path followed by the manager id. SaveToFile
 * turns every entry that has a save callback into a byte array that starts with its version, then
 * writes all the arrays. LoadFromFile reads whichever keys exist and hands each manager a reader
 * placed after the version. Managers with no stored key get their reset callback instead, and the
 * partial variants forward to the full operations.
 */
using System.Collections.Generic;
using UnityEngine;

using System.IO;

using OptimizedSerialization;

namespace Snowstorm.AllalorEngine
{
    public class ReadWriteDataWebPlayer : SaveLoadMethods
    {
        public ReadWriteDataWebPlayer()
        {
        }


        /// <summary>
        /// a_Path is the full path built by the caller; only its file name without extension
        /// appears in the warning, while the whole string becomes the prefix of each PlayerPrefs
        /// key.
        /// </summary>
        public void SaveToFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            Dictionary<string, byte[]> l_AllDatasInByteArray = new Dictionary<string, byte[]>();
            string l_FileName = Path.GetFileNameWithoutExtension(a_Path);

            for (int index = 0; index < a_RegsData.Count; index++)
            {
                if (a_RegsData[index].m_SaveFunction != null)
                {
                    using (MemoryStream l_MS = new MemoryStream())
                    {
                        using (BinaryWriter l_Writer = new BinaryWriter(l_MS))
                        {
                            // The version goes first so LoadFromFile can read it back before the
                            // load callback runs; each save callback must write in the same order
                            // as its load counterpart reads.
                            OptzSerializer<int>.Write(l_Writer, a_RegsData[index].m_Version);
                            a_RegsData[index].m_SaveFunction(l_Writer);
                            // ToArray runs inside the using blocks, after the callback has
                            // written. Two entries with the same m_ManagerId make Dictionary.Add
                            // throw, which ends the save before anything reaches PlayerPrefs.
                            l_AllDatasInByteArray.Add(a_RegsData[index].m_ManagerId, l_MS.ToArray());
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("[ProfileManager] Save Callback file (" + l_FileName + ") and manager (" + a_RegsData[index].m_ManagerId + ") is NULL");
                }
            }

            foreach (var currentData in l_AllDatasInByteArray)
            {
                string l_FileInStringInBase64 = System.Convert.ToBase64String(currentData.Value);
                // Path and id are joined with no separator: a_Path "P" and manager "Audio" give
                // the key "PAudio".
                PlayerPrefs.SetString(a_Path + currentData.Key, l_FileInStringInBase64);
            }
        }

        public void SavePartialToFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            SaveToFile(a_Path, a_RegsData);
        }

        public void LoadFromFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            Dictionary<string, byte[]> l_AllDatasInByteArray = new Dictionary<string, byte[]>();

            foreach (SaveMethodGlobal.RegisteredDataFile item in a_RegsData)
            {
                // Managers without a stored key are left out of the dictionary, which later sends
                // them to their reset callback.
                if (PlayerPrefs.HasKey(a_Path + item.m_ManagerId))
                {
                    string l_FileInStringInBase64 = PlayerPrefs.GetString(a_Path + item.m_ManagerId);
                    // A stored string that is not valid Base64 makes FromBase64String throw
                    // FormatException, which ends the whole load.
                    byte[] l_AllDatasInByteArray64 = System.Convert.FromBase64String(l_FileInStringInBase64);

                    l_AllDatasInByteArray.Add(item.m_ManagerId, l_AllDatasInByteArray64);
                }
            }

            for (int index = 0; index < a_RegsData.Count; index++)
            {
                if (l_AllDatasInByteArray.ContainsKey(a_RegsData[index].m_ManagerId))
                {
                    if (a_RegsData[index].m_LoadFunction != null)
                    {
                        using (MemoryStream l_MS = new MemoryStream(l_AllDatasInByteArray[a_RegsData[index].m_ManagerId]))
                        {
                            using (BinaryReader l_Reader = new BinaryReader(l_MS))
                            {
                                int l_Version = 0;
                                // Reads the version that SaveToFile wrote first; the load callback
                                // receives it together with the reader, which now sits at the
                                // manager's own bytes.
                                OptzSerializer<int>.Read(l_Reader, ref l_Version);
                                a_RegsData[index].m_LoadFunction(l_Reader, l_Version);
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("[ProfileManager] Load Callback file (" + a_Path + ") and manager (" + a_RegsData[index].m_ManagerId + ") is NULL");
                    }
                }
                else
                {
                    // No stored data for this manager leads to its reset callback, or to a warning
                    // if that callback is null.
                    if (a_RegsData[index].m_ResetFunction != null)
                    {
                        a_RegsData[index].m_ResetFunction();
                    }
                    else
                    {
                        Debug.LogWarning("[ProfileManager] Reset Callback file (" + a_Path + ") and manager (" + a_RegsData[index].m_ManagerId + ") is NULL");
                    }
                }
            }
        }

        public void LoadPartialFromFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
        {
            LoadFromFile(a_Path, a_RegsData);
        }
    }
}
