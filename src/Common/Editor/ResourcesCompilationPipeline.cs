/*
 * Embeds editor resource files into editor assemblies by rewriting their generated .csproj files.
 * On each editor load, a configuration flag (defaulting to false) decides whether Init runs. Init
 * waits for an editor update outside asset importing, then processes every compilation assembly
 * once. The menu item does the same on demand and logs the results. For each assembly,
 * AppendResourcesToProject finds the Resources folder beside the first compiled file's Editor
 * folder, replaces an earlier EmbeddedResource group, and appends one item per non-meta file. It
 * returns -1 for skipped assemblies, 0 when there is nothing to embed, or the number of files
 * added.
 */
using UnityEditor;
using UnityEditor.Compilation;
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EVLETEC.Wonderland
{
    [InitializeOnLoad]
    public static class ResourcesCompilationPipeline
    {
        static ResourcesCompilationPipeline()
        {
            // Writes the default on first load so the setting exists to be toggled.
            if(!ConfigurationWindow.ValueExists("Common","ResourcesCompilationPipeline"))
            {
                ConfigurationWindow.SetValue("Common","ResourcesCompilationPipeline",false);
            }
            
            if (ConfigurationWindow.GetBool("Common","ResourcesCompilationPipeline",false))
            {
                // Init removes itself from the update callback after its first run outside asset
                // importing, so it runs once per editor load.
                EditorApplication.update += Init;
            }
        }

        static void Init()
        {
            if (EditorApplication.isUpdating) return;
            EditorApplication.update -= Init;

            foreach (UnityEditor.Compilation.Assembly asm in CompilationPipeline.GetAssemblies())
            {
                AppendResourcesToProject(asm.outputPath);
            }
        }

        [MenuItem("Wonderland/Compilation/Add Resources to dlls now")]
        public static void ResourcesCompilationPipelineDo()
        {
            List<string> badassemblies = new List<string>();
            List<string> ignoredassemblies = new List<string>();

            foreach (UnityEditor.Compilation.Assembly asm in CompilationPipeline.GetAssemblies())
            {
                // A negative count marks a skipped assembly, 0 one with nothing to embed, and a
                // positive count the number of files added.
                int n = AppendResourcesToProject(asm.outputPath);
                if (n < 0)
                {
                    ignoredassemblies.Add(asm.name);
                }
                else if (n == 0)
                {
                    badassemblies.Add(asm.name);
                }
                else
                {
                    Debug.Log(asm.name + ": + " + n + " resources");
                }
            }
            Debug.Log("Ignored assemblies: " + string.Join(", ", ignoredassemblies));
            Debug.Log("No resources found in: " + string.Join(", ", badassemblies));
        }

        static int AppendResourcesToProject(string dllPath)
        {
            int count = 0;

            // Strips the trailing "Assets" from the data path to get the project root, for example
            // "/Proj/Assets" becomes "/Proj/".
            string dataPath = Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length);

            // Only assemblies whose output path contains "Editor" are handled, and
            // Assembly-CSharp-Editor is excluded.
            if (dllPath.IndexOf("Assembly-CSharp-Editor") >= 0
                || dllPath.IndexOf("Editor") == -1
                )
            {
                return -1;
            }

            // For example, "Library/ScriptAssemblies/My.Editor.dll" becomes "My.Editor", looked up
            // as My.Editor.csproj in the project root.
            string projectName = dllPath.Replace("Library/ScriptAssemblies/", "").Replace(".dll", "");
            string path = Path.Combine(dataPath, projectName + ".csproj");

            if (!File.Exists(path))
            {
                return -1;
            }

            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(path);
            }
            catch
            {
                return -1; //already compiling
            }

            // Takes the second top-level node, expecting the XML declaration first and the Project
            // element second.
            XmlNode project = doc.FirstChild.NextSibling;

            if (project.Name != "Project")
            {
                return -1;
            }

            XmlNode node = project.FirstChild;
            // Scans sibling ItemGroups after the first child until one starts with a Compile item.
            // node then holds that Compile element, or null if none was found.
            while ((node = node.NextSibling) != null) //each ItemGroup
            {
                if (node.FirstChild != null && node.FirstChild.Name == "Compile")
                {
                    node = node.FirstChild;
                    break;
                }
            }

            if (node == null)
            {
                return 0;
            }

            // The first compiled file's path locates the Editor folder. For example,
            // Assets/Tools/Editor/A.cs leads to Assets/Tools/Editor/Resources.
            string projectPath = node.Attributes.GetNamedItem("Include").Value;

            int editorFolderIndex = projectPath.IndexOf("Editor" + Path.DirectorySeparatorChar);

            if (editorFolderIndex < 0)
            {
                return 0;
            }

            string editorPath = Path.Combine(projectPath.Substring(0, editorFolderIndex) + "Editor", "Resources");

            if (!Directory.Exists(editorPath))
            {
                return 0;
            }

            List<FileInfo> fileList = (new DirectoryInfo(editorPath)).GetFilesRecursively();
            // Meta files are excluded so only the real resource files get embedded.
            fileList.RemoveAll(f => f.Extension.IndexOf("meta") >= 0);

            if (fileList.Count == 0)
            {
                return 0;
            }


            //From here everything is changed

            //Save first to remove from memory all dlls
            node = project.FirstChild;
            // Removes the first ItemGroup that starts with EmbeddedResource, such as one added by
            // an earlier run, so repeated runs do not stack duplicate groups.
            while ((node = node.NextSibling) != null) //each ItemGroup
            {
                if (node.FirstChild != null && node.FirstChild.Name == "EmbeddedResource")
                {
                    node.ParentNode.RemoveChild(node);
                    break;
                }
            }
            doc.Save(path);

            //Append editor resources files
            List<string> lines = File.ReadLines(path).ToList();
            string resourceListText = "<ItemGroup>";
            foreach (FileInfo fi in fileList)
            {
                // Full paths are XML-escaped because they go straight into an attribute value.
                resourceListText += ("<EmbeddedResource Include=\"" + System.Security.SecurityElement.Escape(fi.FullName) + "\"/>");
                count += 1;
            }
            resourceListText += ("</ItemGroup>");


            // The new group goes before the last line of the saved file, expected to be the
            // closing Project tag, so it ends up inside the project element.
            lines.Insert(lines.Count - 1, resourceListText);
            File.WriteAllLines(path, lines);

            return count;
        }
    }
}
