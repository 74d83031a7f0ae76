/*
 * Scans a game folder for C# sources and matches each one to a type in the assembly that defines
 * PrebuildAttribute. It then regenerates a marked region in those files from prebuild attributes
 * on their methods and fields. Start builds the ScriptInfos list and the references between
 * scripts, and deletes old cache files. PrepareContent inserts generated lines into each script's
 * Content and sets ContentReady, and WriteContent checks that flag before writing a script whose
 * references are still pending. GetScriptInfo reads namespace and class name from the raw lines
 * and uses PrebuildRegionClear to empty or create the region. The static counters
 * ScriptInfos.ActualId and ElementId are shared across all calls and reset by Start.
 */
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

        /// <summary>
        /// Holds writes that WriteContent postponed because a referenced script was not ready yet.
        /// Each WriteContent call first runs and empties it, so a postponed write is retried only
        /// when WriteContent is called again.
        /// </summary>
        private static Action _delayedWriteContent = () => { };

        /// <summary>
        /// Start to compile the prebuild.
        /// </summary>
        /// <returns>The full result info list.</returns>
        /// <param name="gameFolder">The generated game folder location path.</param>
        public static List<ScriptInfos> Start(string gameFolder) {
            // Resets the shared counters. PrepareContent takes one ElementId per generated
            // element, so ids in one run count up from zero across all scripts.
            ScriptInfos.ActualId = 0;
            ScriptInfos.ElementId = 0;
            List<ScriptInfos> ret = new List<ScriptInfos>();

            // If the folder is missing, the list stays empty and an empty list is returned.
            if (Directory.Exists(gameFolder)) {

                List<string> filePaths = new List<string>();
                GetScriptFiles(gameFolder, ref filePaths);

                // Types are looked up in the assembly that defines PrebuildAttribute. Files
                // without a matching valid type come back null and are dropped.
                Assembly gameAssembly = typeof(PrebuildAttribute).Assembly;

                foreach (string filePath in filePaths) {
                    ScriptInfos scriptInfos = GetScriptInfo(filePath, gameAssembly);
                    if (scriptInfos != null) {
                        ret.Add(scriptInfos);
                    }
                }

                // Tests every ordered pair of distinct scripts. For n scripts that is n*(n-1)
                // AddReference calls, and the first script's Prebuild decides whether it depends
                // on the second.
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
                // Cache generators append to their cache file in WriteContent, so stale cache
                // files are deleted here before any appends.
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
            // Counts how many members carry each attribute type. This lets the emit loop know
            // which occurrence is the first (emit Before) and which is the last (emit After);
            // attributesIndexes counts how many have been emitted so far.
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

                // methodID goes up once per emitted attribute, not once per method, so a method
                // with two prebuild attributes gets two consecutive ids.
                uint methodID = 0;
                foreach (MethodInfo methodInfo in scriptInfo.Methods) {
                    foreach (Type prebuildAttribute in scriptInfo.Prebuild.Attributes) {
                        object[] objs = methodInfo.GetCustomAttributes(prebuildAttribute, true);
                        if (objs.Length == 0)
                            continue;
                        // Only the first matching attribute instance on a member is used.
                        InheritPrebuildAttribute attribute = objs[0] as InheritPrebuildAttribute;
                        // Example: if three methods carry attribute A, Before is inserted ahead of
                        // the first one's content. After the third, the index becomes 3, equal to
                        // the count, and After is inserted. Content for different attribute types
                        // interleaves in member order.
                        if (attributesIndexes[prebuildAttribute] == 0) {
                            string before = attribute.Before(scriptInfo);
                            if (before.Length > 0) {
                                // insertAt moves forward after each insert, so generated lines
                                // keep their generation order starting at RegionStartAt. Empty
                                // strings are not inserted.
                                scriptInfo.Content.Insert(insertAt++, before);
                            }
                        }
                        string str = attribute.GetContent(methodInfo, scriptInfo, methodID, ScriptInfos.ElementId++);
                        if (str.Length > 0) {
                            scriptInfo.Content.Insert(insertAt++, str);
                        }
                        methodID++;
                        attributesIndexes[prebuildAttribute]++;
                        if (attributesIndexes[prebuildAttribute] == attributesCount[prebuildAttribute]) {
                            string after = attribute.After(scriptInfo);
                            if (after.Length > 0) {
                                scriptInfo.Content.Insert(insertAt++, after);
                            }
                        }
                    }
                }
            }

            // Clearing restarts the counts for fields, so one attribute type can produce a
            // separate Before/After block for its fields.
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

            // fieldID restarts at zero apart from methodID, while ScriptInfos.ElementId keeps
            // counting across methods, fields and scripts.
            uint fieldID = 0;
            foreach (FieldInfo fieldInfo in scriptInfo.Fields) {
                foreach (Type prebuildAttribute in scriptInfo.Prebuild.Attributes) {
                    object[] objs = fieldInfo.GetCustomAttributes(prebuildAttribute, true);
                    if (objs.Length == 0)
                        continue;
                    InheritPrebuildAttribute attribute = objs[0] as InheritPrebuildAttribute;
                    if (attributesIndexes[prebuildAttribute] == 0) {
                        string before = attribute.Before(scriptInfo);
                        if (before.Length > 0) {
                            scriptInfo.Content.Insert(insertAt++, before);
                        }
                    }
                    string str = attribute.GetContent(fieldInfo, scriptInfo, fieldID, ScriptInfos.ElementId++);
                    if (str.Length > 0) {
                        scriptInfo.Content.Insert(insertAt++, str);
                    }
                    fieldID++;
                    attributesIndexes[prebuildAttribute]++;
                    if (attributesIndexes[prebuildAttribute] == attributesCount[prebuildAttribute]) {
                        string after = attribute.After(scriptInfo);
                        if (after.Length > 0) {
                            scriptInfo.Content.Insert(insertAt++, after);
                        }
                    }
                }
            }
            // WriteContent checks this flag on referenced scripts before writing a script that
            // depends on them.
            scriptInfo.ContentReady = true;
            return scriptInfo;
        }

        /// <summary>
        /// Writes the content to the actual files.
        /// </summary>
        /// <returns>The content.</returns>
        /// <param name="scriptInfo">Script info.</param>
        public static ScriptInfos WriteContent(ScriptInfos scriptInfo) {
            // Clones the pending delegate and clears the field before invoking it. A deferred call
            // that defers itself again is added to the new empty delegate, not to the one being
            // run.
            var currDelayedAction = (Action)_delayedWriteContent.Clone();
            _delayedWriteContent = () => { };
            currDelayedAction();

            // If any referenced script has not been prepared, nothing is written now. The call is
            // queued and retried at the start of the next WriteContent call.
            foreach (ScriptInfos refScriptInfo in scriptInfo.References) {
                if (!refScriptInfo.ContentReady) {
                    _delayedWriteContent += () => {
                        WriteContent(scriptInfo);
                    };
                    return scriptInfo;
                }
            }
            // Normal scripts overwrite their own source file with the full Content. Cache
            // generators append only their region content to the cache file that Start deleted.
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
            // Searches a single level; the recursion below handles subfolders. Each path is
            // rebuilt from the directory and the file name.
            string[] directoryFiles = Directory.GetFiles(directory, "*.cs");
            foreach (string dirFile in directoryFiles) {
                files.Add(Path.Combine(directory, Path.GetFileName(dirFile)));
            }

            string[] directories = Directory.GetDirectories(directory);
            foreach (string dirDir in directories) {
                string dirName = Path.GetFileName(dirDir);
                // Folders whose names start with '.' or '_' are skipped together with their whole
                // subtree.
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
            // A missing file gives null, the same result as a file without a valid type.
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

            string classLine = "";

            foreach (string line in lines) {
                // Takes only the first line that starts with "namespace " at column zero. Example:
                // "namespace A.B {" gives "A.B".
                if (ret.Namespace.Length == 0 && line.StartsWith("namespace ")) {
                    ret.Namespace = line;
                    ret.Namespace = ret.Namespace.Replace("namespace ", "");
                    ret.Namespace = ret.Namespace.Replace("{", "");
                    ret.Namespace = ret.Namespace.Trim();
                    continue;
                }
                // The first line containing "class " that does not start with '/' or '*' after
                // indentation gives the name up to the next space. Example: "    public class Foo
                // : Bar {" gives "Foo". The loop stops here, so a namespace line below the class
                // is never read.
                if (ret.ClassName.Length == 0 && line.IndexOf("class ") >= 0 && !line.TrimStart().StartsWith("/") && !line.TrimStart().StartsWith("*")) {
                    classLine = line;
                    ret.ClassName = line;
                    ret.ClassName = ret.ClassName.Substring(line.IndexOf("class ") + 6).TrimStart();
                    int classNameEnd = ret.ClassName.IndexOf(' ');
                    if (classNameEnd > 0) {
                        ret.ClassName = ret.ClassName.Substring(0, classNameEnd);
                    } else {
                        ret.ClassName = ret.ClassName.TrimEnd();
                    }
                    break;
                }
            }
            // IsValid, checked next, decides whether the file is kept.
            ret.Type = assembly.GetType(ret.FullName);

            if (ret.IsValid) {
                ret.Content = lines.ToList();
                // Cache generators use their full name as the region name; other scripts use their
                // Prebuild's Region. RegionStartAt is the first line inside the region.
                ret.RegionStartAt = PrebuildRegionClear(ref ret.Content, ret.IsCacheGenerator ? ret.FullName : ret.Prebuild.Region);
                if (ret.IsCacheGenerator) {
                    // Writes a header for cache generators: "}}", a namespace opener, the usings
                    // and the original class line. Each header line moves RegionStartAt and
                    // HeaderSize up by one, so PrepareContent inserts after the header and
                    // HeaderSize records its length.
                    ret.WriteContent("}}");
                    ret.WriteContent("namespace " + ret.Namespace + " {");
                    ret.RegionStartAt++;
                    ret.HeaderSize++;

                    foreach (string line in ret.GetUsings()) {
                        ret.WriteContent(line);
                        ret.RegionStartAt++;
                        ret.HeaderSize++;
                    }
                    ret.WriteContent(classLine);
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
            // The Where lambda keeps every line outside the region, plus the #region and
            // #endregion lines, and drops everything between them. Every line before the #region
            // line is kept, so startAt = i + 1 is also valid in the filtered list.
            bool inRegion = false;
            int startAt = -1;
            lines = lines
                .Where((line, i) => {
                    if (!inRegion) {
                        // Matching is by substring, so the name "Foo" also matches "#region
                        // FooBar". Any "#endregion" ends the region.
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

            // With no region found, the scan goes up from the last line. The first '}' is taken as
            // the outer closing brace, and the next '}' above it is where the region is inserted.
            // Example: a file ending "    }" then "}" gets "#region X" and "#endregion" before "
            // }".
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
                            // Both lines are inserted at the same index, so "#region" ends up
                            // above "#endregion", and startAt points at "#endregion".
                            lines.Insert(i, "#endregion");
                            lines.Insert(i, "#region " + regionName);
                            startAt = i + 1;
                            break;
                        }
                    }
                } while (--i >= 0);
            }
            // Stays -1 if the region was not found and no second '}' line exists above the last
            // one.
            return startAt;
        }
    }
}
