/*
 * Tests the Wonderland editor tools by driving them through EditorHost and the helpers inherited
 * from EngineTest, then checking what was drawn, logged, stored or written to disk. The areas
 * covered are the configuration store and its window, the Logpad window, screenshots,
 * missing-script cleanup, local ids in scene files, resource embedding in csproj files, the
 * TypeRef drawer and its popup, AnimatorRuntimeInfos, the load hooks, and the manager inspector. A
 * draw is done with OnInspectorGUI, a menu item or a frame, and EditorHost.Screen then holds the
 * labels that draw produced, in order, as the strings asserted below. Settings live in a file, so
 * tests call ReloadConfs between steps to prove that a value was really written and not only
 * cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEditor.Animations;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Wonderland.Tests
{
    /// <summary>
    /// Empty host component that GardenEditor targets as the manager of Flower components.
    /// </summary>
    public class Garden : MonoBehaviour { }

    /// <summary>
    /// Managed component for the manager inspector test; EditorTitle follows Color, so a row reads
    /// "Flower blue" once Color changes.
    /// </summary>
    public class Flower : MonoBehaviour, IManagedComponent, IIndexabled
    {
        public string Color = "red";
        /// <summary>
        /// Starts at -1 so the test can see the manager set it to 0 or 1; being serialized, the
        /// default inspector shows it as "Index: n".
        /// </summary>
        [SerializeField] int _index = -1;
        public int Index { get => _index; set => _index = value; }
        public string EditorTitle => "Flower " + Color;
        public Texture2D EditorIcon => null;
        public string IconPath => "Garden_Flower";
    }

    /// <summary>
    /// Smallest manager editor: one managed type, one section title, an add button for it, and
    /// FlowerEditor to draw each row.
    /// </summary>
    [CustomEditor(typeof(Garden))]
    public class GardenEditor : WonderlandManagerEditor
    {
        protected override Type[] ManagedTypes => new[] { typeof(Flower) };
        protected override string[] TitlesInInspector => new[] { "Flowers" };
        protected override ManagedBehaviourEditor CreateManagedBehaviourEditor(Type managedType) => new FlowerEditor();
        protected override bool CreateAddButton(Type managedType) => true;
        /// <summary>
        /// Exposes the protected DropComponent so the test can reorder rows without drag events;
        /// the editor is looked up by typeof(Flower), the only managed type.
        /// </summary>
        public void Drop(int from, int to) => DropComponent(_managedBehaviourEditors[typeof(Flower)], from, to);

        class FlowerEditor : ManagedBehaviourEditor
        {
            /// <summary>
            /// Default content is what puts lines such as "Color: blue" and "Index: 1" on the
            /// screen when a row is open.
            /// </summary>
            protected override void Draw() => DrawDefaultContent();
        }
    }

    public class EditorToolsTests : EngineTest
    {
        /// <summary>
        /// The click is queued before the draw so the control with that label reads as clicked
        /// during this very draw; clearing first leaves only this draw's labels on Screen. An empty
        /// string clicks a control whose text is empty, such as an unset TypeRef button drawn as
        /// "[]".
        /// </summary>
        static void Inspect(Editor editor, string click = null)
        {
            if (click != null) EditorHost.Click(click);
            EditorHost.Screen.Clear();
            editor.OnInspectorGUI();
        }

        // A new editor session: the settings are read again from the file, then the load hooks write their defaults.
        static void ReloadConfs(bool hooks = true)
        {
            ((IList)typeof(ConfigurationWindow).GetField("_Confs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // With hooks off, defaults such as Common/ScreenshotPath are not written, so a test
            // sees only the values it stored itself.
            if (hooks) ScreenshotTool.ConfigsInitializer();
        }

        [Fact]
        public void ConfigurationWindowShowsTheSettingsAndRewritesTheFile()
        {
            // Passing a string array of choices makes Mode a popup shown by label, so index 1 is
            // drawn as "Mode: Mid".
            ConfigurationWindow.SetValue("EdTest", "Flag", false);
            ConfigurationWindow.SetValue("EdTest", "Mode", 1, new[] { "Low", "Mid", "High" });
            ConfigurationWindow.SetValue("EdTest", "Names", new[] { "x", "y" });
            ConfigurationWindow.SetValue("EdTest", "Lives", 3);
            // ValueExists after a reload shows that the values reached the file and not just the
            // in-memory cache.
            ReloadConfs();
            Assert.True(ConfigurationWindow.ValueExists("EdTest", "Mode"));

            Menu("Wonderland/Configuration");
            Assert.Equal("Wonderland configuration", EditorWindow.GetWindow<ConfigurationWindow>().titleContent.text);
            Assert.Contains("EdTest", EditorHost.Screen);
            Assert.Contains("[ ] Flag", EditorHost.Screen);
            Assert.Contains("Mode: Mid", EditorHost.Screen);
            // This value comes from the load hook run by ReloadConfs, not from the test.
            Assert.Contains("ScreenshotPath: Screenshots/[s]_[t].png", EditorHost.Screen);

            // Flag toggles from false to true, and clicking "High" stores its index, 2.
            ClickFrame("Flag");
            ClickFrame("High");
            EditorHost.Type("Lives", "5");
            EditorHost.Type("ScreenshotPath", "Shots/[t].png");
            // Appends an empty entry, so Names becomes {"x","y",""}.
            ClickFrame("Add value");
            ReloadConfs();
            Assert.Equal(5, ConfigurationWindow.GetInt("EdTest", "Lives"));
            Assert.Equal("Shots/[t].png", ConfigurationWindow.GetString("Common", "ScreenshotPath"));
            Assert.True(ConfigurationWindow.GetBool("EdTest", "Flag"));
            Assert.Equal(2, ConfigurationWindow.GetInt("EdTest", "Mode"));
            Assert.Equal(new[] { "x", "y", "" }, ConfigurationWindow.GetStrings("EdTest", "Names"));

            // Clicks the control with an empty label; the expected result {"x",""} shows that it
            // removes "y", the second entry.
            ClickFrame("");
            ReloadConfs();
            Assert.Equal(new[] { "x", "" }, ConfigurationWindow.GetStrings("EdTest", "Names"));
        }

        /// <summary>
        /// A getter given a default stores that default when the key is absent, so after a reload
        /// the stored value beats any new default.
        /// </summary>
        [Fact]
        public void MissingSettingsAreStoredWithTheirDefault()
        {
            ReloadConfs(false);
            // Deleting the file after the in-memory clear starts from an empty store.
            File.Delete("Assets/Wonderland.conf");
            ConfigurationWindow.SetValue("EdTest", "Only", "a");
            // A second SetValue replaces the value under the same key instead of adding another
            // one.
            ConfigurationWindow.SetValue("EdTest", "Only", "b");
            Assert.Equal("b", ConfigurationWindow.GetString("EdTest", "Only"));
            Assert.Equal("dflt", ConfigurationWindow.GetString("EdTest", "Text", "dflt"));
            Assert.Equal(1.5f, ConfigurationWindow.GetFloat("EdTest", "Ratio", 1.5f));
            Assert.Equal(new[] { 4 }, ConfigurationWindow.GetInts("EdTest", "Ids", new[] { 4 }));
            Assert.Equal(new[] { "s" }, ConfigurationWindow.GetStrings("EdTest", "Names", new[] { "s" }));
            Assert.Equal(new[] { 0.5f }, ConfigurationWindow.GetFloats("EdTest", "Ratios", new[] { 0.5f }));
            Assert.Equal(new[] { true }, ConfigurationWindow.GetBools("EdTest", "Flags", new[] { true }));
            ReloadConfs();
            // "dflt" was stored by the earlier getter, so the new default "other" is ignored.
            Assert.Equal("dflt", ConfigurationWindow.GetString("EdTest", "Text", "other"));
            // No default is passed; {4} can only come from what GetInts stored before the reload.
            Assert.Equal(new[] { 4 }, ConfigurationWindow.GetInts("EdTest", "Ids"));
            ReloadConfs(false);
            // Removal must reach the file too: the value stays absent after one more reload.
            ConfigurationWindow.RemoveValue("EdTest", "Ids");
            Assert.False(ConfigurationWindow.ValueExists("EdTest", "Ids"));
            ReloadConfs(false);
            Assert.False(ConfigurationWindow.ValueExists("EdTest", "Ids"));
        }

        [Fact]
        public void LogpadShowsWhatGameCodePutAndRunsItsControls()
        {
            // Four kinds of logged value are shown: an Action gets Execute and Remove buttons, a
            // list a collapsed foldout, a TimeInfo list a timer, and a string its lines.
            int ran = 0;
            Action run = () => ran++;
            var items = new List<int> { 7, 8 };
            var times = new List<Logpad.TimeInfo>();
            var name = "Alice\nBob";
            Logpad.Log("Debug.Run", run);
            Logpad.Log("Debug.Items", items);
            Logpad.Log("Perf.Load", times);
            Logpad.Log("Name", name);
            try
            {
                Menu("Wonderland/Logpad");
                var screen = string.Join("|", EditorHost.Screen);
                // Keys split at the dot into group and item, and "Name", having no dot, goes under
                // "Unknown", which comes first. Inside Debug, Items is drawn before Run although
                // it was logged after it, and the two-line name is drawn as two labels.
                Assert.Equal("Unknown|Name|Alice|Bob|Debug|Items|[ ] Array[2]|Run|[Execute]|[Remove]|Perf|Load|waiting...|[Play]", screen);

                ClickFrame("Execute");
                Assert.Equal(1, ran);
                // Opening the foldout lists each element as an index label then a value label: 0,
                // 7, 1, 8.
                ClickFrame("Array[2]");
                Assert.Contains("[x] Array[2]|0|7|1|8", string.Join("|", EditorHost.Screen));

                // Play appends a "Play" entry to the caller's own list; the test then adds
                // "Loading", and Pause appends "Pause", giving the three labels checked below.
                ClickFrame("Play");
                times.Add(new Logpad.TimeInfo { Time = TimeUtils.GetMilleniumTimestamp(), Label = "Loading", Color = Color.red });
                EditorHost.Frame();
                Assert.Contains("[Pause]", EditorHost.Screen);
                ClickFrame("Pause");
                EditorHost.Frame();
                Assert.Equal(new[] { "Play", "Loading", "Pause" }, times.Select(t => t.Label));
                // Skipping to "Load" checks that the Perf timer's button is back to Play after the
                // pause.
                Assert.Contains("[Play]", EditorHost.Screen.Skip(EditorHost.Screen.IndexOf("Load")));
                // Clear empties the caller's list itself, not a copy.
                ClickFrame("Clear");
                Assert.Empty(times);

                // Only the Action has a Remove button; after it and a frame, the "Run" entry is
                // gone.
                ClickFrame("Remove");
                EditorHost.Frame();
                Assert.DoesNotContain("Run", EditorHost.Screen);
            }
            finally
            {
                foreach (var key in new[] { "Debug.Run", "Debug.Items", "Perf.Load", "Name" }) Logpad.Remove(key);
                // Keeps the logged objects reachable by the garbage collector until the keys have
                // been removed.
                GC.KeepAlive(run);
                GC.KeepAlive(items);
            }
        }

        [Fact]
        public void LogpadShowsNullItemsOfListsAndDictionaries()
        {
            var list = new List<string> { "a", null };
            var map = new Dictionary<string, string> { { "k", null } };
            Logpad.Log("Nulls.List", list);
            Logpad.Log("Nulls.Map", map);
            try
            {
                Menu("Wonderland/Logpad");
                ClickFrame("Array[2]");
                ClickFrame("Dictionary[1]");
                // A null list item is drawn as "null", and a dictionary entry as its index, then
                // "key : value" on one line.
                Assert.Equal("Nulls|List|[x] Array[2]|0|a|1|null|Map|[x] Dictionary[1]|0|k : null", string.Join("|", EditorHost.Screen));
            }
            finally
            {
                Logpad.Remove("Nulls.List");
                Logpad.Remove("Nulls.Map");
                GC.KeepAlive(list);
                GC.KeepAlive(map);
            }
        }

        [Fact]
        public void ScreenshotWritesAPngAtTheConfiguredPath()
        {
            // Two requests before any frame: the second only logs a warning, and the single
            // pending request is served on the next frame.
            EditorApplication.ExecuteMenuItem("Wonderland/Screenshot");
            EditorApplication.ExecuteMenuItem("Wonderland/Screenshot");
            EditorHost.Frame();
            Assert.Contains("Hovering the game window to take the screenshot", Logs);
            Assert.Contains("[Warning] A screenshot has already been requested", Logs);
            var path = Logs.Single(l => l.EndsWith(".png"));
            Assert.Equal(2, Directory.GetFiles("Screenshots").Length);
            // The file name follows the default pattern "Screenshots/[s]_[t].png", so it starts
            // with the game view size 1920x1080.
            Assert.StartsWith(Path.Combine(ProjectDir, "Screenshots", "1920x1080_"), path);
            var png = new Texture2D(1, 1);
            // Loading the bytes as a texture and checking the height proves a real PNG of the game
            // view size was written.
            Assert.True(png.LoadImage(File.ReadAllBytes(path)));
            Assert.Equal(1080, png.height);
        }

        /// <summary>
        /// Hidden components let the debug inspector's HideFlags button be tested.
        /// </summary>
        public class Hidden : MonoBehaviour { }

        [Fact]
        public void MissingScriptsAreCleanedUpOrRemovedOneByOne()
        {
            var root = new GameObject("Root");
            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            // Root gets one missing script and Child two, to check cleanup across the hierarchy
            // and repeated removal on one object.
            EngineHost.AddMissingScript(root);
            EngineHost.AddMissingScript(child);
            EngineHost.AddMissingScript(child);
            Menu("Wonderland/Missings/Clean up the active scene");
            // Each line names the object and the component index, 1 after the Transform; Child
            // logs [1] twice because after the first removal the second missing script moves into
            // index 1.
            Assert.Equal(new[] { "Missing component Root[1] removed", "Missing component Child[1] removed", "Missing component Child[1] removed", "All Missings removed." }, Logs);
            Assert.DoesNotContain(null, child.GetComponents<Component>());

            EngineHost.AddMissingScript(root);
            var h1 = root.AddComponent<Hidden>();
            var h2 = root.AddComponent<Hidden>();
            h1.hideFlags = h2.hideFlags = HideFlags.HideInInspector;
            Selection.activeGameObject = root;
            Menu("Wonderland/Missings/DebugInspectorWindow");
            // The debug inspector lists every component, hidden ones too: each has a Remove
            // button, the missing one is shown as "Missing", and each hidden one also gets a
            // HideFlags button.
            Assert.Equal(new[] { "Root", "Transform", "Missing", "[Remove]", "Hidden", "[HideFlags]", "[Remove]", "Hidden", "[HideFlags]", "[Remove]" }, EditorHost.Screen);
            // The first Remove drawn belongs to the missing script.
            ClickFrame("Remove");
            Assert.DoesNotContain(null, root.GetComponents<Component>());
            ClickFrame("HideFlags");
            // The HideFlags button clears the hidden component's flags to None.
            Assert.Equal(HideFlags.None, h1.hideFlags);
            ClickFrame("Remove");
            // The assertions show that this Remove destroys h2 and leaves h1.
            Assert.False(h2);
            Assert.True(h1);
        }

        [Fact]
        public void LocalIdOfAComponentIsFoundPastUnreadableHeaders()
        {
            // The stand-in's GameObject has no m_LocalIdentfierInFile, so its local id reads 0.
            File.WriteAllText("Assets/S.unity", "--- !u!1 &4294967296 stripped\nGameObject:\n--- !u!1 &0\nGameObject:\n  m_Component:\n  - component: {fileID: 42}\n");
            UnityEditor.SceneManagement.EditorSceneManager.OpenScene("Assets/S.unity");
            // The lookup has to go past the first header to the block whose id matches 0, then
            // return the fileID of that object's component, 42.
            Assert.Equal(42, AssetsUtility.GetLocalIdInFile(new GameObject("G"), 0));
        }

        [Fact]
        public void ResourcesOfEditorAssembliesAreEmbeddedInTheirCsproj()
        {
            // Two images, one in a subfolder, plus a .meta file that must not be embedded.
            var res = Directory.CreateDirectory("Assets/Tools/Editor/Resources/Icons");
            File.WriteAllText("Assets/Tools/Editor/Resources/a.png", "");
            File.WriteAllText("Assets/Tools/Editor/Resources/a.png.meta", "");
            File.WriteAllText("Assets/Tools/Editor/Resources/Icons/b.png", "");
            // The Compile item puts this project under Assets/Tools/Editor, which is how its
            // Resources folder is found; the old EmbeddedResource must be replaced.
            var csproj = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Project>\n  <PropertyGroup><AssemblyName>X</AssemblyName></PropertyGroup>\n"
                         + "  <ItemGroup><Compile Include=\"Assets/Tools/Editor/Tool.cs\" /></ItemGroup>\n  <ItemGroup><EmbeddedResource Include=\"old.png\" /></ItemGroup>\n</Project>\n";
            File.WriteAllText("Tools.Editor.csproj", csproj);
            File.WriteAllText("Other.Editor.csproj", csproj.Replace("Tools/Editor", "Other/Editor"));
            File.WriteAllText("Game.csproj", csproj);

            Menu("Wonderland/Compilation/Add Resources to dlls now");
            // "+ 2 resources" counts a.png and Icons/b.png; the .meta file is not counted.
            Assert.Equal(new[] { "Tools.Editor: + 2 resources", "Ignored assemblies: Game", "No resources found in: Other.Editor" }, Logs);
            var text = File.ReadAllText("Tools.Editor.csproj");
            Assert.DoesNotContain("old.png", text);
            // Resources are embedded by absolute path, including those in subfolders.
            Assert.Contains("<EmbeddedResource Include=\"" + Path.GetFullPath("Assets/Tools/Editor/Resources/Icons/b.png") + "\"/>", text);
            Assert.DoesNotContain(".meta", text);

            // At load, when the setting is on
            File.WriteAllText("Assets/Tools/Editor/Resources/c.png", "");
            ConfigurationWindow.SetValue("Common", "ResourcesCompilationPipeline", true);
            try
            {
                // Running the static constructor again simulates a load with the setting on; the
                // csproj is rewritten on the next frame and picks up c.png.
                typeof(ResourcesCompilationPipeline).TypeInitializer.Invoke(null, null);
                EditorHost.Frame();
                Assert.Contains("Resources/c.png", File.ReadAllText("Tools.Editor.csproj"));
            }
            finally { ConfigurationWindow.SetValue("Common", "ResourcesCompilationPipeline", false); }
        }

        public interface IShape { }
        public class Circle : IShape { }
        public class Square : IShape { }

        /// <summary>
        /// Three ways to filter the popup: types deriving from IShape, an explicit list of type
        /// names, and no filter at all.
        /// </summary>
        public class TypeHolder : MonoBehaviour
        {
            [TypeRefConfig.Inherit(typeof(IShape))] public TypeRef Shape;
            /// <summary>
            /// Nested types are named with '+', as in reflection's full names.
            /// </summary>
            [TypeRefConfig.Types("Wonderland.Tests.EditorToolsTests+Square", "System.String")] public TypeRef Named;
            public TypeRef Any = typeof(int);
        }

        [Fact]
        public void TypeRefDrawerWritesTheTypeChosenInItsPopup()
        {
            var holder = new GameObject("H").AddComponent<TypeHolder>();
            var editor = Editor.CreateEditor(holder);
            // Shape and Named are unset and drawn as "[]"; clicking the empty label opens the
            // popup for the first of them, Shape, which appears on the next frame.
            Inspect(editor, "");
            Assert.Equal(new[] { "Shape", "[]", "Named", "[]", "Any", "[System.Int32]" }, EditorHost.Screen);
            EditorHost.Frame();
            Assert.Equal(new[] { "Search: ", "Default Types", "Null", "Circle", "Square" }, EditorHost.Screen);
            ClickFrame("Square");
            Assert.Equal(typeof(Square), holder.Shape.Type);
            // Casting to string gives the assembly-qualified name "Namespace.Outer+Inner,
            // Assembly".
            Assert.Equal("Wonderland.Tests.EditorToolsTests+Square, Wonderland.Tests", (string)holder.Shape);
            // The popup closes after a pick, so none is left open.
            Assert.Empty(Resources.FindObjectsOfTypeAll<TypeLibraryPopup>());

            // Shape now shows Square, so the empty label opens Named, whose list is the two named
            // types; lines are sorted because their order isn't the point.
            Inspect(editor, "");
            EditorHost.Frame();
            Assert.Equal(new[] { "Default Types", "Null", "Square", "String" }, EditorHost.Screen.Skip(1).OrderBy(x => x));
            // Any has no filter, so its list includes engine types such as GameObject.
            Inspect(editor, "System.Int32");
            EditorHost.Frame();
            Assert.Contains("GameObject", EditorHost.Screen);
            EditorHost.Type("Search", "GameObj");
            EditorHost.Frame();
            // The search keeps only names containing the text; the first lines are the search
            // field, its label, then the matches.
            Assert.Equal(new[] { "Search: GameObj", "Search", "UnityEngine.GameObject" }, EditorHost.Screen.Take(3));
            Assert.All(EditorHost.Screen.Skip(2), l => Assert.Contains("GameObj", l));
            EditorHost.Type("Search", "");
            // Picking Null sets the TypeRef to no type.
            ClickFrame("Null");
            Assert.Null(holder.Any.Type);
            Object.DestroyImmediate(editor);
        }

        /// <summary>
        /// Nests a TypeRef one level down, to check that the popup writes through the field's path
        /// and not to the top-level Any.
        /// </summary>
        [Serializable]
        public class ShapeBox { public TypeRef Any; }

        public class NestedTypeHolder : MonoBehaviour
        {
            public TypeRef Any = typeof(int);
            public ShapeBox Box = new ShapeBox();
        }

        [Fact]
        public void TypeRefDrawerWritesTheNestedFieldItWasOpenedFrom()
        {
            var holder = new GameObject("H").AddComponent<NestedTypeHolder>();
            var editor = Editor.CreateEditor(holder);
            // Top-level Any shows "[System.Int32]", so the only empty label is Box.Any; the pick
            // must land there and leave Any as int.
            Inspect(editor, "");
            EditorHost.Frame();
            ClickFrame("String");
            Assert.Equal(typeof(string), holder.Box.Any.Type);
            Assert.Equal(typeof(int), holder.Any.Type);
            Object.DestroyImmediate(editor);
        }

        /// <summary>
        /// Finds the one open popup (Single throws if there are none or several) and hands each key
        /// to its non-public OnGUI as Event.current, bypassing EditorHost.
        /// </summary>
        static void PopupKeys(params KeyCode[] keys)
        {
            var popup = Resources.FindObjectsOfTypeAll<TypeLibraryPopup>().Single();
            foreach (var key in keys)
            {
                Event.current = new Event { type = EventType.KeyDown, keyCode = key };
                typeof(TypeLibraryPopup).GetMethod("OnGUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(popup, null);
            }
        }

        [Fact]
        public void TypePopupPicksTheHighlightedTypeWithEnter()
        {
            var holder = new GameObject("H").AddComponent<TypeHolder>();
            var editor = Editor.CreateEditor(holder);
            Inspect(editor, "");
            EditorHost.Frame();
            // One DownArrow from the popup's starting row lands on Circle, and Return picks it.
            PopupKeys(KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal(typeof(Circle), holder.Shape.Type);
            Inspect(editor, "Wonderland.Tests.EditorToolsTests+Circle");
            EditorHost.Frame();
            PopupKeys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal(typeof(Square), holder.Shape.Type);

            // A search with fewer matches than the highlighted row, then one with none
            Inspect(editor, "System.Int32");
            EditorHost.Frame();
            // Three DownArrows move past the first rows, then the search leaves one match; Return
            // still picks that match, so the highlight must fall back within the shorter list.
            PopupKeys(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow);
            EditorHost.Type("Search", "EditorToolsTests+Square");
            EditorHost.Frame();
            PopupKeys(KeyCode.Return);
            Assert.Equal(typeof(Square), holder.Any.Type);
            // Shape and Any both show Square now; "#2" selects the second control with that label,
            // which is Any's.
            Inspect(editor, "Wonderland.Tests.EditorToolsTests+Square#2");
            EditorHost.Type("Search", "no such type");
            EditorHost.Frame();
            // With no match, Return changes nothing, and the popup still closes.
            PopupKeys(KeyCode.DownArrow, KeyCode.Return);
            Assert.Equal(typeof(Square), holder.Any.Type);
            Assert.Empty(Resources.FindObjectsOfTypeAll<TypeLibraryPopup>());
            Object.DestroyImmediate(editor);
        }

        [Fact]
        public void AnimatorRuntimeInfosCopiesTheControllerStatesAndParameters()
        {
            var go = new GameObject("Anim");
            var machine = new AnimatorStateMachine();
            var clip = new AnimationClip { name = "run", length = 4f };
            var states = new[] { new AnimatorState { name = "Idle" }, new AnimatorState { name = "Run", motion = clip } };
            machine.states = states.Select(st => new ChildAnimatorState { state = st }).ToArray();
            var controller = new AnimatorController { layers = new[] { new AnimatorControllerLayer { name = "Base Layer", stateMachine = machine } } };
            controller.parameters = new[] { new AnimatorControllerParameter { name = "Speed", type = AnimatorControllerParameterType.Float } };
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            var infos = go.AddComponent<AnimatorRuntimeInfos>();

            var editor = Editor.CreateEditor(infos);
            Inspect(editor);
            // Both save options start on, and each list shows a collapsed count.
            Assert.Equal(new[] { "[x] Save States", "[x] Save Parameters", "[ ] 2 States", "[ ] 1 Parameters" }, EditorHost.Screen);
            Inspect(editor, "2 States");
            // Layers and states are drawn with their index, and a state with a motion shows the
            // clip name in brackets.
            Assert.Equal(new[] { "[x] 2 States", "[0] Base Layer", "[0] Idle", "[1] Run (run)" }, EditorHost.Screen.Skip(2).Take(4));
            // These animator extensions answer from the copied data, e.g. the duration 4 taken
            // from the clip.
            Assert.True(animator.HasState("Run"));
            Assert.Equal("run", animator.GetStateInfos("Run").AnimationName);
            Assert.Equal(4f, animator.GetStateDuration("Run"));
            Assert.True(animator.HasParameter("Speed"));
            Assert.False(animator.HasState("Jump"));

            infos.SaveParameters = false;
            // With parameters off and one state removed, the next draw copies again and keeps one
            // state.
            machine.states = machine.states.Take(1).ToArray();
            Inspect(editor);
            Assert.Single(infos.States);
            animator.runtimeAnimatorController = null;
            // With no controller the last copy stays unchanged.
            Inspect(editor);
            Assert.Single(infos.States);
            // The controller, state machine, states and clip were created in memory, so they are
            // destroyed here.
            foreach (var o in new Object[] { editor, controller, machine, states[0], states[1], clip }) Object.DestroyImmediate(o);
        }

        public class Marker : MonoBehaviour { }

        [Fact]
        public void LoadHooksInjectTheEditorHalves()
        {
            var seen = new List<string>();
            // Records each play-mode change with both detector flags; each flag is expected to be
            // true only during its Exiting transition.
            Action<PlayModeStateChange> watch = s => seen.Add(s + ":" + PlayModeDetector.IsEnteringPlayMode + "," + PlayModeDetector.IsExitingPlayMode);
            EditorApplication.playModeStateChanged += watch;
            Play();
            Edit();
            EditorApplication.playModeStateChanged -= watch;
            Assert.Equal(new[] { "ExitingEditMode:True,False", "EnteredPlayMode:False,False", "ExitingPlayMode:False,True", "EnteredEditMode:False,False" }, seen);

            var go = new GameObject("G");
            var marker = go.AddComponent<Marker>();
            Selection.activeGameObject = go;
            Assert.True(SelectionHelpers.Contains(go));
            Assert.True(SelectionHelpers.ComponentExists<Marker>());

            // A frame runs before the icon calls below.
            EditorHost.Frame();
            var icon = new Texture2D(8, 8);
            // The icon is kept per component type and read back through the instance; icon
            // visibility is expected to be off.
            GizmosUtility.SetIcon<Marker>(icon);
            Assert.Same(icon, marker.GetIcon());
            Assert.False(GizmosUtility.GetIconVisibility(typeof(Marker)));
            marker.SetGizmosVisibility(false);
            Assert.False(marker.GetGizmosVisibility());
            marker.RemoveIcon();
            Assert.Null(GizmosUtility.GetIcon<Marker>());

            // SafeDestroy defers: the component is still alive until the next frame has run.
            marker.SafeDestroy();
            Assert.True(marker);
            EditorHost.Frame();
            Assert.False(marker);
        }

        [Fact]
        public void ManagerInspectorAddsOpensAndReordersItsManagedComponents()
        {
            var garden = new GameObject("Garden").AddComponent<Garden>();
            var editor = (GardenEditor)Editor.CreateEditor(garden);
            // Clicking "Flower" adds a component, which gets Index 0 and is hidden from the
            // hierarchy and inspector, so only the manager draws it.
            Inspect(editor, "Flower");
            var first = garden.GetComponent<Flower>();
            Assert.Equal(new[] { "Flowers", "[ Flower]" }, EditorHost.Screen);
            Assert.Equal(0, first.Index);
            Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector, first.hideFlags);

            Inspect(editor, "Flower");
            var second = garden.GetComponents<Flower>()[1];
            second.Color = "blue";
            Assert.Equal(1, second.Index);
            // Clicking a row's title opens it, and its default fields are drawn under that row.
            Inspect(editor, "Flower blue");
            Assert.Equal(new[] { "Flowers", " Flower red", " Flower blue", "Color: blue", "Index: 1", "[ Flower]" }, EditorHost.Screen);

            // Moving row 1 to slot 0 swaps the Index values, and rows are redrawn in Index order,
            // with the blue row still open.
            editor.Drop(1, 0);
            Assert.Equal(new[] { 1, 0 }, new[] { first.Index, second.Index });
            Inspect(editor);
            Assert.Equal(new[] { "Flowers", " Flower blue", "Color: blue", "Index: 0", " Flower red", "[ Flower]" }, EditorHost.Screen);
            Object.DestroyImmediate(editor);
        }
    }
}
