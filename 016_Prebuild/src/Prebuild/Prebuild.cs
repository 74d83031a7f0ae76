using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace EVLETEC.Wonderland {

    /// <summary>
    /// Prebuild system.
    /// </summary>
    public static class Prebuild {

        private static Action _delayedWriteContent = () => { };

        /// <summary>
        /// Start to compile the prebuild.
        /// </summary>
        /// <returns>The full result info list.</returns>
        /// <param name="gameFolder">The generated game folder location path.</param>
        public static List<ScriptInfos> Start(string gameFolder) {
            ScriptInfos.ActualId = 0;
            ScriptInfos.ElementId = 0;
            List<ScriptInfos> ret = new List<ScriptInfos>();

            if (Directory.Exists(gameFolder)) {

                List<string> filePaths = new List<string>();
                GetScriptFiles(gameFolder, ref filePaths);

                Assembly gameAssembly = typeof(PrebuildAttribute).Assembly;

                foreach (string filePath in filePaths) {
                    ScriptInfos scriptInfos = GetScriptInfo(filePath, gameAssembly);
                    if (scriptInfos != null) {
                        ret.Add(scriptInfos);
                    }
                }

                foreach (ScriptInfos script1 in ret) {
                    foreach (ScriptInfos script2 in ret) {
                        if (script1 == script2)
                            continue;
                        if (script1.Prebuild.AddReference(script1, script2)) {
                            script1.References.Add(script2);
                        }
                    }
                }
            }

            // Remove all external files to regenerate
            foreach (ScriptInfos scriptInfo in ret) {
                if (scriptInfo.IsCacheGenerator && File.Exists(scriptInfo.CacheFilePath)) {
                    File.Delete(scriptInfo.CacheFilePath);
                }
            }

            return ret;
        }

        /// <summary>
        /// Prepare the content of a script with the given prebuild attributes on the fields and the methods.
        /// </summary>
        /// <param name="scriptInfo">Script info.</param>
        public static ScriptInfos PrepareContent(ScriptInfos scriptInfo) {
            /*
             * Generate methods code
             */
            int insertAt = scriptInfo.RegionStartAt;
            Dictionary<Type, int> attributesCount = new Dictionary<Type, int>();
            Dictionary<Type, int> attributesIndexes = new Dictionary<Type, int>();
            {
                foreach (MethodInfo methodInfo in scriptInfo.Methods) {
                    foreach (Type prebuildAttribute in scriptInfo.Prebuild.Attributes) {
                        if (methodInfo.GetCustomAttributes(prebuildAttribute, true).Length > 0) {
                            if (!attributesCount.ContainsKey(prebuildAttribute)) {
                                attributesCount[prebuildAttribute] = 0;
                                attributesIndexes[prebuildAttribute] = 0;
                            }
                            attributesCount[prebuildAttribute]++;
                        }
                    }
                }

                uint methodID = 0;
                foreach (MethodInfo methodInfo in scriptInfo.Methods) {
                    foreach (Type prebuildAttribute in scriptInfo.Prebuild.Attributes) {
                        object[] objs = methodInfo.GetCustomAttributes(prebuildAttribute, true);
                        if (objs.Length == 0)
                            continue;
                        InheritPrebuildAttribute gatt = objs[0] as InheritPrebuildAttribute;
                        if (attributesIndexes[prebuildAttribute] == 0) {
                            string before = gatt.Before(scriptInfo);
                            if (before.Length > 0) {
                                scriptInfo.Content.Insert(insertAt++, before);
                            }
                        }
                        string str = gatt.GetContent(methodInfo, scriptInfo, methodID, ScriptInfos.ElementId++);
                        if (str.Length > 0) {
                            scriptInfo.Content.Insert(insertAt++, str);
                        }
                        methodID++;
                        attributesIndexes[prebuildAttribute]++;
                        if (attributesIndexes[prebuildAttribute] == attributesCount[prebuildAttribute]) {
                            string after = gatt.After(scriptInfo);
                            if (after.Length > 0) {
                                scriptInfo.Content.Insert(insertAt++, after);
                            }
                        }
                    }
                }
            }

            attributesCount.Clear();
            attributesIndexes.Clear();
            foreach (FieldInfo fieldInfo in scriptInfo.Fields) {
                foreach (Type prebuildAttribute in scriptInfo.Prebuild.Attributes) {
                    if (fieldInfo.GetCustomAttributes(prebuildAttribute, true).Length > 0) {
                        if (!attributesCount.ContainsKey(prebuildAttribute)) {
                            attributesCount[prebuildAttribute] = 0;
                            attributesIndexes[prebuildAttribute] = 0;
                        }
                        attributesCount[prebuildAttribute]++;
                    }
                }
            }

            uint fieldID = 0;
            foreach (FieldInfo fieldInfo in scriptInfo.Fields) {
                foreach (Type prebuildAttribute in scriptInfo.Prebuild.Attributes) {
                    object[] objs = fieldInfo.GetCustomAttributes(prebuildAttribute, true);
                    if (objs.Length == 0)
                        continue;
                    InheritPrebuildAttribute gatt = objs[0] as InheritPrebuildAttribute;
                    if (attributesIndexes[prebuildAttribute] == 0) {
                        string before = gatt.Before(scriptInfo);
                        if (before.Length > 0) {
                            scriptInfo.Content.Insert(insertAt++, before);
                        }
                    }
                    string str = gatt.GetContent(fieldInfo, scriptInfo, fieldID, ScriptInfos.ElementId++);
                    if (str.Length > 0) {
                        scriptInfo.Content.Insert(insertAt++, str);
                    }
                    fieldID++;
                    attributesIndexes[prebuildAttribute]++;
                    if (attributesIndexes[prebuildAttribute] == attributesCount[prebuildAttribute]) {
                        string after = gatt.After(scriptInfo);
                        if (after.Length > 0) {
                            scriptInfo.Content.Insert(insertAt++, after);
                        }
                    }
                }
            }
            scriptInfo.ContentReady = true;
            return scriptInfo;
        }

        /// <summary>
        /// Writes the content to the actual files.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="scriptInfo">Script info.</param>
        public static ScriptInfos WriteContent(ScriptInfos scriptInfo) {
            var currDelayedAction = (Action)_delayedWriteContent.Clone();
            _delayedWriteContent = () => { };
            currDelayedAction();

            foreach (ScriptInfos refScriptInfo in scriptInfo.References) {
                if (!refScriptInfo.ContentReady) {
                    _delayedWriteContent += () => {
                        WriteContent(scriptInfo);
                    };
                    return scriptInfo;
                }
            }
            if (!scriptInfo.IsCacheGenerator) {
                using (StreamWriter file = new StreamWriter(scriptInfo.FilePath)) {
                    foreach (string line in scriptInfo.Content) {
                        file.WriteLine(line);
                    }
                }
            } else {
                using (StreamWriter file = new StreamWriter(scriptInfo.CacheFilePath, true)) {
                    foreach (string line in scriptInfo.GetRegionContent()) {
                        file.WriteLine(line);
                    }
                }
            }
            return scriptInfo;
        }
        
        /// <summary>
        /// Gets the script files in a directory and its subdirectories.
        /// </summary>
        /// <param name="directory">Folder Directory.</param>
        public static void GetScriptFiles(string directory, ref List<string> files) {
            string[] directoryFiles = Directory.GetFiles(directory, "*.cs");
            foreach (string dirFile in directoryFiles) {
                files.Add(Path.Combine(directory, Path.GetFileName(dirFile)));
            }

            string[] directories = Directory.GetDirectories(directory);
            foreach (string dirDir in directories) {
                string dirName = Path.GetFileName(dirDir);
                if (dirName[0] == '.' || dirName[0] == '_')
                    continue;
                GetScriptFiles(Path.Combine(directory, dirName), ref files);
            }
        }

        /// <summary>
        /// Gets the script info.
        /// </summary>
        /// <returns>The script info.</returns>
        /// <param name="filePath">File path.</param>
        public static ScriptInfos GetScriptInfo(string filePath, Assembly assembly = null) {
            if (!File.Exists(filePath))
                return null;

            if (assembly == null) {
                // Game Assembly
                assembly = typeof(PrebuildAttribute).Assembly;
            }

            ScriptInfos ret = new ScriptInfos() {
                FilePath = filePath
            };
            string[] lines = File.ReadAllLines(filePath);

            string classFatLine = "";

            foreach (string line in lines) {
                if (ret.Namespace.Length == 0 && line.StartsWith("namespace ")) {
                    ret.Namespace = line;
                    ret.Namespace = ret.Namespace.Replace("namespace ", "");
                    ret.Namespace = ret.Namespace.Replace("{", "");
                    ret.Namespace = ret.Namespace.Trim();
                    continue;
                }
                if (ret.ClassName.Length == 0 && line.IndexOf("class ") >= 0 && !line.TrimStart().StartsWith("/") && !line.TrimStart().StartsWith("*")) {
                    classFatLine = line;
                    ret.ClassName = line;
                    ret.ClassName = ret.ClassName.Substring(line.IndexOf("class ") + 6).TrimStart();
                    int endClassFat = ret.ClassName.IndexOf(' ');
                    if (endClassFat > 0) {
                        ret.ClassName = ret.ClassName.Substring(0, endClassFat);
                    } else {
                        ret.ClassName = ret.ClassName.TrimEnd();
                    }
                    break;
                }
            }
            ret.Type = assembly.GetType(ret.FullName);

            if (ret.IsValid) {
                ret.Content = lines.ToList();
                ret.RegionStartAt = PrebuildRegionClear(ref ret.Content, ret.IsCacheGenerator ? ret.FullName : ret.Prebuild.Region);
                if (ret.IsCacheGenerator) {
                    ret.WriteContent("}}");
                    ret.WriteContent("namespace " + ret.Namespace + " {");
                    ret.RegionStartAt++;
                    ret.HeaderSize++;

                    foreach (string line in ret.GetUsings()) {
                        ret.WriteContent(line);
                        ret.RegionStartAt++;
                        ret.HeaderSize++;
                    }
                    ret.WriteContent(classFatLine);
                    ret.RegionStartAt++;
                    ret.HeaderSize++;
                }

                return ret;
            }
            return null;
        }

        /// <summary>
        /// Prebuild Region Clear. Empty files in the given Region name, or create it if it doesn't exist.
        /// </summary>
        /// <returns>The region start at position in lines..</returns>
        /// <param name="lines">Lines.</param>
        /// <param name="regionName">Region name.</param>
        public static int PrebuildRegionClear(ref List<string> lines, string regionName) {
            bool inRegion = false;
            int startAt = -1;
            lines = lines
                .Where((line, i) => {
                    if (!inRegion) {
                        if (line.IndexOf("#region " + regionName) >= 0) {
                            inRegion = true;
                            startAt = i + 1;
                        }
                        return true;
                    } else {
                        if (line.IndexOf("#endregion") >= 0) {
                            inRegion = false;
                            return true;
                        }
                        return false;
                    }
                }).ToList();

            if (startAt < 0) {
                // Insert Region
                int i = lines.Count - 1;
                bool nsOver = false;
                do {
                    if (!nsOver) {
                        if (lines[i].IndexOf("}") >= 0) {
                            nsOver = true;
                        }
                    } else {
                        if (lines[i].IndexOf("}") >= 0) {
                            lines.Insert(i, "#endregion");
                            lines.Insert(i, "#region " + regionName);
                            startAt = i + 1;
                            break;
                        }
                    }
                } while (--i >= 0);
            }
            return startAt;
        }
    }

    /// <summary>
    /// Define the base behaviour for all attributes that can access to the prebuild system.
    /// </summary>
    public class InheritPrebuildAttribute : Attribute {

        /// <summary>
        /// Before the specified scriptInfo.
        /// </summary>
        /// <returns>The code.</returns>
        /// <param name="scriptInfo">Script info.</param>
        public virtual string Before(ScriptInfos scriptInfo) {
            return "";
        }

        /// <summary>
        /// Gets the content of the method. Allow to generate code for the method, or to replace it by external calls.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="scriptInfo">Script info.</param>
        /// <param name="methID">Meth ID.</param>
        /// <param name="elementUID">Element U id.</param>
        public virtual string GetContent(MethodInfo methodInfo, ScriptInfos scriptInfo, uint methID, uint elementUID) {
            return "";
        }

        /// <summary>
        /// Gets the content of the field. Allow to generate code for the field, or to replace it by external calls.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="fieldInfo">Field info.</param>
        /// <param name="scriptInfo">Script info.</param>
        /// <param name="fieldID">Field I.</param>
        /// <param name="elementUID">Element U id.</param>
        public virtual string GetContent(FieldInfo fieldInfo, ScriptInfos scriptInfo, uint fieldID, uint elementUID) {
            return "";
        }

        /// <summary>
        /// After the specified scriptInfo.
        /// </summary>
        /// <returns>The code.</returns>
        /// <param name="scriptInfo">Script info.</param>
        public virtual string After(ScriptInfos scriptInfo) {
            return "";
        }

        protected bool HasReference(ScriptInfos scriptInfo) {
            return scriptInfo.References.Count > 0;
        }
    }

    /// <summary>
    /// Prebuild intermediate code generator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PrebuildAttribute : Attribute {

        public Type[] Attributes;

        /// <summary>
        /// Contain the external file to generate the code.
        /// </summary>
        public string ExternalFilePath = "";

        /// <summary>
        /// This attributes's region.
        /// </summary>
        public string Region = "Prebuild";

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// This constructor will generate the intermediate code at "//#region Prebuild" of any class where this attribute will be found.
        /// </summary>
        public PrebuildAttribute() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// </summary>
        /// <param name="region">Name of the region where this attribute have to generate the code.</param>
        public PrebuildAttribute(string region) {
            Region = region;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// Allow to link any prebuild attributes to this attribute usage.
        /// </summary>
        /// <param name="attributes">The list of attribute types to link to this attribute usage.</param>
        public PrebuildAttribute(params Type[] attributes) {
            AddAttributesFromTypes(attributes);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrebuildAttribute"/> class.
        /// Allow to link any prebuild attributes to this attribute usage, and generate the code using the given region.
        /// </summary>
        /// <param name="region">Name of the region where this attribute have to generate the code.</param>
        /// <param name="attributes">The list of attribute types to link to this attribute usage.</param>
        public PrebuildAttribute(string region, params Type[] attributes) {
            Region = region;
            AddAttributesFromTypes(attributes);
        }

        /// <summary>
        /// Adds the attributes from types to the <see cref="Attributes"/> attributes list.
        /// </summary>
        /// <param name="attributes">Attributes.</param>
        private void AddAttributesFromTypes(Type[] attributes) {
            List<Type> tmpAttributes = new List<Type>();
            foreach (Type attribute in attributes) {
                if (typeof(PrebuildPackage).IsAssignableFrom(attribute)) {
                    tmpAttributes = tmpAttributes.Concat(((PrebuildPackage)Activator.CreateInstance(attribute)).Attributes).ToList();
                }
                else if (typeof(InheritPrebuildAttribute).IsAssignableFrom(attribute)) {
                    tmpAttributes.Add(attribute);
                }
            }
            Attributes = tmpAttributes.ToArray();
        }

        /// <summary>
        /// Add References if needed between two ScriptInfos
        /// </summary>
        /// <returns>Return if the second ScriptInfo must become a new reference of the first one</returns>
        /// <param name="scriptInfo1">The concerned ScriptInfo</param>
        /// <param name="scriptInfo2">The second ScriptInfo</param>
        public virtual bool AddReference(ScriptInfos scriptInfo1, ScriptInfos scriptInfo2) {
            return false;
        }

        /// <summary>
        /// Define a standard method and assign it with a new name and a new content. Also it can become public.
        /// </summary>
        /// <returns></returns>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="newName">New name.</param>
        /// <param name="newContent">New content.</param>
        /// <param name="forcePublic">If set to <c>true</c> force public.</param>
        public static string BaseMethod(MethodInfo methodInfo, string newName, string newContent, bool forcePublic = false, string[] ignoredParams = null) {
            return BaseMethod(UnityBitConverter.GetStringOfType(methodInfo.ReturnType), methodInfo, newName, newContent, forcePublic, ignoredParams);
        }

        /// <summary>
        /// Define a standard method and the specified return type, assign it with a new name and a new content. Also it can become public.
        /// </summary>
        /// <returns></returns>
        /// <param name="typestr">Typestr.</param>
        /// <param name="methodInfo">Method info.</param>
        /// <param name="newName">New name.</param>
        /// <param name="newContent">New content.</param>
        /// <param name="forcePublic">If set to <c>true</c> force public.</param>
        public static string BaseMethod(string typestr, MethodInfo methodInfo, string newName, string newContent, bool forcePublic = false, string[] ignoredParams = null) {
            string parameters = "";
            foreach (ParameterInfo param in methodInfo.GetParameters()) {
                if (ignoredParams != null && ignoredParams.Contains(param.Name)) continue;
                if (parameters.Length > 0) {
                    parameters += ", ";
                }
                parameters += UnityBitConverter.GetStringOfType(param.ParameterType) + " " + param.Name;
            }
            return (methodInfo.IsStatic ? "static " : "") + (methodInfo.IsPublic || forcePublic ? "public " : methodInfo.IsPrivate ? "private " : "protected ") + typestr + " " + newName + "(" + parameters + ") {" + Environment.NewLine +
                                   newContent + Environment.NewLine +
                                   "}";
        }

        public static string Template(string tpl, params Tuple<string, string>[] variables) {
            tpl = tpl.Trim(new char[] { '\n', '\r' });
            foreach (Tuple<string, string> variable in variables) {
                tpl = tpl.Replace("${" + variable.Item1 + "}", variable.Item2);
            }
            return tpl;
        }

        public static string Template(string tpl, params string[] variables) {
            List<Tuple<string, string>> variablesList = new List<Tuple<string, string>>();
            string tmpVarKey = null;
            foreach (string variable in variables) {
                if (tmpVarKey == null) {
                    tmpVarKey = variable;
                } else {
                    variablesList.Add(Tuple.Create(tmpVarKey, variable));
                    tmpVarKey = null;
                }
            }
            return Template(tpl, variablesList.ToArray());
        }
    }

    /// <summary>
    /// Script info. Contained information about current prebuild intermediate code generation.
    /// </summary>
    public class ScriptInfos {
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
            Content.Insert(RegionStartAt, line);
        }

        public List<string> GetRegionContent() {
            List<string> ret = new List<string>();
            for (int i = RegionStartAt - HeaderSize; i < Content.Count && Content[i] != "#endregion"; i++) {
                ret.Add(Content[i]);
            }
            ret.Add("#endregion");
            return ret;
        }

        public List<string> GetUsings() {
            List<string> ret = new List<string>();
            for (int i = 0; i < Content.Count && Content[i].IndexOf("using ") == 0; i++) {
                ret.Add(Content[i]);
            }
            return ret;
        }
    }

    public interface PrebuildPackage {
        Type[] Attributes { get; }
    }
}
