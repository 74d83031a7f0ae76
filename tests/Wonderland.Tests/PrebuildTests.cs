/*
 * Tests the Prebuild code generator against the small game classes defined here. A Prebuild
 * attribute names either a generator attribute or a package of them. Prebuild then writes each
 * marked member's generated code into a region of the class's script, or into a separate file when
 * ExternalFilePath is set. The helpers write throwaway scripts under Assets/Game and pass them
 * through GetScriptInfo and PrepareContent before WriteContent. The settings tests clear the
 * static configuration list so that the editor load hooks run again, as they would in a new
 * session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Wonderland.Tests
{
    // Game code: a generator attribute, a package of it, and the classes it writes code for.
    public class TwiceAttribute : InheritPrebuildAttribute
    {
        /// <summary>
        /// Before and After wrap each group the generator writes: the expected Hopper output has
        /// one pair around both methods and another pair around the field.
        /// </summary>
        public override string Before(ScriptInfos s) => "// twice " + s.ClassName;
        /// <summary>
        /// Each method becomes a copy named with a Twice suffix that keeps the original's access,
        /// static modifier and parameters, such as private void HopTwice(int height) or static
        /// public void LandTwice(). Its body calls the original twice.
        /// </summary>
        public override string GetContent(MethodInfo m, ScriptInfos s, uint id, uint uid) =>
            PrebuildAttribute.BaseMethod(m, m.Name + "Twice", PrebuildAttribute.Template("${m}(); ${m}();", "m", m.Name));
        /// <summary>
        /// Legs is the only field, so it gets id 0 and the line int LegsId = 0;.
        /// </summary>
        public override string GetContent(FieldInfo f, ScriptInfos s, uint id, uint uid) => "int " + f.Name + "Id = " + id + ";";
        public override string After(ScriptInfos s) => "// end " + s.ClassName;
    }

    public class TwicePackage : PrebuildPackage
    {
        public Type[] Attributes => new[] { typeof(TwiceAttribute) };
    }

    [Prebuild(typeof(TwiceAttribute))]
    public class Hopper
    {
        [Twice] void Hop(int height) { }
        [Twice] public static void Land() { }
        [Twice] public int Legs;
    }

    /// <summary>
    /// Because Diver goes through the package, its output goes to Assets/Twice.cs in a region named
    /// after the full class name, and the script itself stays unchanged.
    /// </summary>
    [Prebuild(typeof(TwicePackage), ExternalFilePath = "Assets/Twice.cs")]
    public class Diver
    {
        [Twice] public void Dive() { }
    }

    public class Plain { }

    public class PrebuildTests : EngineTest
    {
        /// <summary>
        /// The game classes above live in this test assembly, so GetScriptInfo looks them up here.
        /// </summary>
        static readonly Assembly Game = typeof(PrebuildTests).Assembly;

        /// <summary>
        /// Writes a minimal class file that holds only Walk. The cls argument lets the class name
        /// differ from the file name; the Jumper case shows that GetScriptInfo then returns null.
        /// </summary>
        static string Script(string name, string dir = "Assets/Game", string cls = null)
        {
            var file = Path.Combine(dir, name + ".cs");
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, "using System;\nnamespace Wonderland.Tests {\n    public class " + (cls ?? name) + " {\n        void Walk() {\n        }\n    }\n}\n");
            return file;
        }

        static ScriptInfos Prepare(string file) => Prebuild.PrepareContent(Prebuild.GetScriptInfo(file, Game));

        // A new editor session: the settings are read again from the file, then the load hooks write their defaults.
        static void ReloadConfs()
        {
            ((IList)typeof(ConfigurationWindow).GetField("_Confs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            ScreenshotTool.ConfigsInitializer();
            PrebuildEditorMenuItem.ConfigsInitializer();
        }

        [Fact]
        public void EditorLoadRegistersThePrebuildPath()
        {
            ReloadConfs();
            Assert.Contains("\"Prebuild\"", File.ReadAllText("Assets/Wonderland.conf"));
            ConfigurationWindow.SetValue("Prebuild", "Path", "Src");
            ReloadConfs();
            Assert.Equal("Src", ConfigurationWindow.GetString("Prebuild", "Path"));
            // The value set before the reload survives it, so the load hook adds only a missing
            // default. PrebuildPath roots the stored path under Application.dataPath.
            Assert.Equal(Path.Combine(Application.dataPath, "Src"), PrebuildEditorMenuItem.PrebuildPath);
        }

        [Fact]
        public void RunReportsAMissingFolderElseScansIt()
        {
            ReloadConfs();
            var folder = Path.Combine(Application.dataPath, "Game");
            Assert.True(EditorApplication.ExecuteMenuItem("Wonderland/Prebuild/Run"));
            // With the default path, Run looks in Assets/Game, which does not exist yet.
            Assert.Equal("[Error] Prebuild : " + folder + " directory not found", Logs.Last());
            Script("Hopper");
            Assert.True(EditorApplication.ExecuteMenuItem("Wonderland/Prebuild/Run"));
            Assert.Matches(@"^\[\d+:\d+:\d+\] Prebuild Done => " + folder + "$", Logs.Last());
        }

        [Fact]
        public void GeneratorWritesTheRegionInOrderAndRewritesIt()
        {
            var file = Script("Hopper");
            var expected = string.Join("\n", "using System;", "namespace Wonderland.Tests {", "    public class Hopper {",
                "        void Walk() {", "        }", "#region Prebuild", "// twice Hopper",
                "private void HopTwice(int height) {", "Hop(); Hop();", "}", "static public void LandTwice() {", "Land(); Land();", "}",
                "// end Hopper", "// twice Hopper", "int LegsId = 0;", "// end Hopper", "#endregion", "    }", "}", "");
            Prebuild.WriteContent(Prepare(file));
            Assert.Equal(expected, File.ReadAllText(file).Replace(Environment.NewLine, "\n"));
            // A second run replaces the existing region instead of adding another one, so the file
            // comes out identical.
            Prebuild.WriteContent(Prepare(file));
            Assert.Equal(expected, File.ReadAllText(file).Replace(Environment.NewLine, "\n"));
        }

        [Fact]
        public void CacheGeneratorAppendsToItsFileAndLeavesTheScript()
        {
            var file = Script("Diver");
            var source = File.ReadAllText(file);
            Prebuild.WriteContent(Prepare(file));
            Assert.Equal(source, File.ReadAllText(file));
            Assert.Equal(new[] { "#region Wonderland.Tests.Diver", "namespace Wonderland.Tests {", "using System;", "    public class Diver {",
                "// twice Diver", "public void DiveTwice() {", "Dive(); Dive();", "}", "// end Diver", "}}", "#endregion" },
                File.ReadAllText("Assets/Twice.cs").Replace(Environment.NewLine, "\n").Split('\n').Where(l => l != ""));
        }

        [Fact]
        public void OnlyPrebuildClassesInScannedFoldersAreScripts()
        {
            Script("Hopper", "Assets/Game/Sub");
            Script("Diver", "Assets/Game/_Old");
            Script("Diver", "Assets/Game/.hidden");
            var files = new List<string>();
            Prebuild.GetScriptFiles("Assets/Game", ref files);
            // Folders whose names start with an underscore or a dot are skipped, so only Sub
            // yields a script.
            Assert.Equal(new[] { Path.Combine("Assets/Game/Sub", "Hopper.cs") }, files);
            Assert.Null(Prebuild.GetScriptInfo(Script("Plain"), Game));
            Assert.Null(Prebuild.GetScriptInfo(Script("Jumper", cls: "Hopper"), Game));
            Assert.Null(Prebuild.GetScriptInfo("Assets/Game/None.cs", Game));
            Assert.Empty(Prebuild.Start("Assets/Game"));
        }

        [Fact]
        public void ScriptWaitsForTheScriptsItReferences()
        {
            var hopper = Prebuild.GetScriptInfo(Script("Hopper"), Game);
            var diver = Prebuild.GetScriptInfo(Script("Diver"), Game);
            var source = File.ReadAllText(hopper.FilePath);
            hopper.References.Add(diver);
            // Hopper now depends on Diver, so writing Hopper alone leaves its file unchanged.
            // Writing Diver afterwards also writes the held-back Hopper.
            Prebuild.WriteContent(Prebuild.PrepareContent(hopper));
            Assert.Equal(source, File.ReadAllText(hopper.FilePath));
            Prebuild.WriteContent(Prebuild.PrepareContent(diver));
            Assert.Contains("HopTwice", File.ReadAllText(hopper.FilePath));
        }

        [Fact]
        public void BaseMethodAndTemplateBuildTheCode()
        {
            var hop = typeof(Hopper).GetMethod("Hop", BindingFlags.Instance | BindingFlags.NonPublic);
            // With these arguments the generated method is public even though Hop is private, and
            // it has no parameter even though Hop takes height, which is the listed name.
            Assert.Equal("public int Jump() {" + Environment.NewLine + "return 1;" + Environment.NewLine + "}",
                PrebuildAttribute.BaseMethod("int", hop, "Jump", "return 1;", true, new[] { "height" }));
            // Template drops the leading newline and the trailing CRLF, then fills each ${name}
            // from its pair.
            Assert.Equal("a 1 b", PrebuildAttribute.Template("\n${x} 1 ${y}\r\n", Tuple.Create("x", "a"), Tuple.Create("y", "b")));
        }
    }
}
