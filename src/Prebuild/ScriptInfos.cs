/*
 * Holds one script's state during prebuild code generation: its type, the PrebuildAttribute found
 * on it, that type's methods and fields, scripts it references, and the file's lines in Content.
 * Setting Type picks the attribute and refills Methods and Fields. WriteContent inserts generated
 * lines at RegionStartAt, and GetRegionContent reads the region back from its header to the first
 * "#endregion".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace EVLETEC.Wonderland {
    /// <summary>
    /// Script info. Contained information about current prebuild intermediate code generation.
    /// </summary>
    public class ScriptInfos {
        /// <summary>
        /// Next UID to hand out; it is static, so numbering runs across every instance, starting at
        /// 0.
        /// </summary>
        public static uint ActualId = 0;
        public static uint ElementId = 0;
        public uint UID;

        public string FilePath = "";

        public string Namespace = "";
        public string ClassName = "";

        public PrebuildAttribute Prebuild;

        public List<MethodInfo> Methods = new List<MethodInfo>();
        public List<FieldInfo> Fields = new List<FieldInfo>();

        public List<ScriptInfos> References = new List<ScriptInfos>();

        public bool ContentReady = false;

        private Type _type;

        public string CacheFilePath {
            get {
                return Prebuild.ExternalFilePath;
            }
        }
        /// <summary>
        /// True when the attribute names an external file; it reads Prebuild, so it throws a
        /// NullReferenceException if no attribute was found.
        /// </summary>
        public bool IsCacheGenerator {
            get {
                return CacheFilePath.Length > 0;
            }
        }

        public Type Type {
            get {
                return _type;
            }
            set {
                _type = value;
                if (_type == null) {
                    return;
                }
                Prebuild = null;
                foreach (object o in _type.GetCustomAttributes(typeof(PrebuildAttribute), true)) {
                    Prebuild = o as PrebuildAttribute;
                }
                if (Prebuild != null) {
                    Methods = _type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).ToList();
                    Fields = _type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).ToList();
                } else {
                    Methods = new List<MethodInfo>();
                    Fields = new List<FieldInfo>();
                }
            }
        }

        /// <summary>
        /// -1 means no region was located; WriteContent then logs an error and writes nothing.
        /// </summary>
        public int RegionStartAt = -1;
        public int HeaderSize = 1;
        public List<string> Content = new List<string>();

        public ScriptInfos() {
            UID = ActualId++;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ScriptInfos"/> is valid.
        /// Assure valid Namespace, Type and FullName of the script.
        /// </summary>
        /// <value><c>true</c> if is valid; otherwise, <c>false</c>.</value>
        public bool IsValid {
            get {
                // The class must be named after its file: FilePath "Scripts/Player.cs" only
                // matches ClassName "Player".
                return Type != null && Prebuild != null && ClassName == Path.GetFileNameWithoutExtension(FilePath);
            }
        }

        /// <summary>
        /// Gets the full name: [Namespace].[ClassName].
        /// </summary>
        /// <value>The full name.</value>
        public string FullName {
            get {
                return Namespace + "." + ClassName;
            }
        }

        public void WriteContent(string line) {
            if (RegionStartAt < 0) {
                UnityEngine.Debug.LogError("ScriptInfos.WriteContent has no region");
                return;
            }
            // Every call inserts at the same index without moving RegionStartAt, so a later line
            // lands above earlier ones: writing "a" then "b" gives "b", "a".
            Content.Insert(RegionStartAt, line);
        }

        public List<string> GetRegionContent() {
            List<string> ret = new List<string>();
            // Starts HeaderSize lines early to include the header: with RegionStartAt 5 and
            // HeaderSize 1 it copies from index 4 up to the first "#endregion", which is appended
            // even when none was found.
            for (int i = RegionStartAt - HeaderSize; i < Content.Count && Content[i] != "#endregion"; i++) {
                ret.Add(Content[i]);
            }
            ret.Add("#endregion");
            return ret;
        }

        public List<string> GetUsings() {
            List<string> ret = new List<string>();
            // Only the leading run of lines starting with "using " at column 0 is taken; the first
            // other line, even a blank one, ends it.
            for (int i = 0; i < Content.Count && Content[i].IndexOf("using ") == 0; i++) {
                ret.Add(Content[i]);
            }
            return ret;
        }
    }
}
