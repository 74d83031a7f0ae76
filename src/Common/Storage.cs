using System.IO;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class Storage
    {
        public static string Location
        {
            // Everything lives under a "Data" folder inside Application.persistentDataPath.
            get { return Path.Combine(Application.persistentDataPath, "Data"); }
        }

        // Check if the directory of the path exists, if not, create it
        private static void CreateDirectory(string fullPath)
        {
            // Directory.CreateDirectory also creates any missing parent folders.
            string directoryPath = Path.GetDirectoryName(fullPath);
            if ( !Directory.Exists(directoryPath) )
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Get the full path of a file/directory in the storage
        /// </summary>
        public static string GetFullPath(string pathInStorage)
        {
            // Path.Combine returns pathInStorage unchanged when it is rooted, so an absolute path
            // bypasses Location.
            return Path.Combine(Location, pathInStorage);
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        public static void DeleteFile(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            // File.Delete does nothing for a missing file, but throws if its folder is missing.
            File.Delete(fullPath);
        }

        /// <summary>
        /// Delete a directory
        /// </summary>
        public static void DeleteDirectory(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            // The delete is not recursive, so it throws on a non-empty directory.
            Directory.Delete(fullPath);
        }

        /// <summary>
        /// Check if a file exist in the storage
        /// </summary>
        public static bool FileExists(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            return File.Exists(fullPath);
        }

        /// <summary>
        /// Check if a directory exist in the storage
        /// </summary>
        public static bool DirectoryExists(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            return Directory.Exists(fullPath);
        }

        /// <summary>
        /// Write a file in the storage
        /// </summary>
        public static void Write(string pathInStorage , string content)
        {
            string fullPath = GetFullPath( pathInStorage );
            // The folder is created first because the File.Write methods do not create folders. An
            // existing file is overwritten.
            CreateDirectory(fullPath);
            File.WriteAllText(fullPath,content);
        }

        /// <summary>
        /// Write a file in the storage
        /// </summary>
        public static void Write(string pathInStorage , string[] content)
        {
            string fullPath = GetFullPath( pathInStorage );
            CreateDirectory(fullPath);
            File.WriteAllLines(fullPath,content);
        }

        /// <summary>
        /// Write a file in the storage
        /// </summary>
        public static void Write(string pathInStorage , byte[] content)
        {
            string fullPath = GetFullPath( pathInStorage );
            CreateDirectory(fullPath);
            File.WriteAllBytes(fullPath,content);
        }

        /// <summary>
        /// Read a text file in the storage
        /// </summary>
        public static string ReadText(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            // The read methods throw when the file is missing, unlike ReadJsonFile.
            return File.ReadAllText(fullPath);
        }

        /// <summary>
        /// Read a text file's line in the storage
        /// </summary>
        public static string[] ReadLines(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            return File.ReadAllLines(fullPath);
        }

        /// <summary>
        /// Read a file in the storage
        /// </summary>
        public static byte[] ReadBytes(string pathInStorage)
        {
            string fullPath = GetFullPath( pathInStorage );
            return File.ReadAllBytes(fullPath);
        }

        /// <summary>
        /// Read a json file in the storage
        /// </summary>
        public static T ReadJsonFile< T >(string pathInStorage) where T : class
        {
            // A missing file gives null, while malformed JSON still throws from JsonUtility.
            if ( FileExists(pathInStorage) )
            {
                string json = ReadText(pathInStorage);

                return JsonUtility.FromJson<T>(json);
            }

            return null;
        }

        /// <summary>
        /// Write a json file in the storage
        /// </summary>
        public static void SaveJsonFile< T >(string pathInStorage , T data) where T : class
        {
            // JsonUtility writes only public and [SerializeField] fields and needs a class or
            // struct at the top level, not an array.
            string	json = JsonUtility.ToJson(data);

            Write( pathInStorage , json );
        }
    }
}
