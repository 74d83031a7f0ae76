/*
 * Exercises the input layer. A JoysticksViewer singleton reads the joystick names and keeps one
 * Joystick component per name, keyboards are read directly, KeyBridge maps keys to game actions,
 * controllers drive a Player, and a PlayersManager links numbered players to controller uids.
 * Keys, buttons, axes and joystick names are set through EngineHost, and _held and _axes remember
 * what was touched so Dispose can release it. Static and singleton state outlives a test, so
 * Dispose also resets it by hand through reflection. The last two tests cover the editor menus
 * that rewrite ProjectSettings/InputManager.asset and the inspectors.
 */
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
    public class InputsTests : EngineTest
    {
        // Game code: the actions, an action and a player, as a game defines them.
        public enum Act { Jump, Bomb, Run }

        /// <summary>
        /// Logs DoIt and StopIt under its name, so the tests can see when an action starts and
        /// stops.
        /// </summary>
        class Say : IAction<Act>
        {
            readonly List<string> _log; readonly string _name;
            public Say(List<string> log, string name) { _log = log; _name = name; }
            public void DoIt() => _log.Add(_name + ".DoIt");
            public void StopIt() => _log.Add(_name + ".StopIt");
        }

        /// <summary>
        /// Logs each move callback together with Move and Angle as they stand at the time of the
        /// call.
        /// </summary>
        class Hero : Player<Act>
        {
            public readonly List<string> Log = new List<string>();
            public override void StartMove() => Log.Add("start " + Move + " " + Angle);
            public override void ChangeMove() => Log.Add("change " + Move + " " + Angle);
            public override void StopMove() => Log.Add("stop");
        }

        public class Players : PlayersManager<Act> { }

        /// <summary>
        /// Binds the generic manager editor to Players, so that CreateEditor(pm) draws it.
        /// </summary>
        [CustomEditor(typeof(Players))] public class PlayersEditor : PlayersManagerEditor<Act> { }

        readonly HashSet<object> _held = new HashSet<object>();
        readonly HashSet<string> _axes = new HashSet<string>();

        /// <summary>
        /// Key and Button record everything they press, so Dispose can release all of it however
        /// the test ended.
        /// </summary>
        void Key(KeyCode k, bool down) { _held.Add(k); EngineHost.SetKey(k, down); }
        void Button(string name, bool down) { _held.Add(name); EngineHost.SetKey(name, down); }
        /// <summary>
        /// Sets the X and Y axes of joystick number joy, named Joy&lt;joy&gt;X and Joy&lt;joy&gt;Y.
        /// </summary>
        void Axis(int joy, float x, float y)
        {
            _axes.Add("Joy" + joy + "X"); _axes.Add("Joy" + joy + "Y");
            EngineHost.SetAxis("Joy" + joy + "X", x); EngineHost.SetAxis("Joy" + joy + "Y", y);
        }

        // The devices, the singletons and the viewer's statics go back to their start, as Unity's domain reload
        // does before play mode.
        public override void Dispose()
        {
            base.Dispose();
            // Releases every key and button that was touched, zeroes the axes and sets an empty
            // joystick name list.
            foreach (var k in _held) if (k is KeyCode c) EngineHost.SetKey(c, false); else EngineHost.SetKey((string)k, false);
            foreach (var a in _axes) EngineHost.SetAxis(a, 0);
            EngineHost.SetJoystickNames();
            // Sets the private static _applicationIsQuitting back to false on both singleton
            // types, then empties the viewer's static joystick list.
            foreach (var t in new[] { typeof(MonoSingleton<JoysticksViewer>), typeof(MonoSingleton<PlayersManager<Act>>) })
                t.GetField("_applicationIsQuitting", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            ((List<Joystick>)typeof(JoysticksViewer).GetField("_joysticks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            // The events are replaced with empty delegates, which drops every handler the test
            // added.
            JoysticksViewer.Events.OnConnect = j => { };
            JoysticksViewer.Events.OnDisconnect = j => { };
            PlayersManager<Act>.OnControllerRemove = (uid, num) => { };
            // Switches back off the layout translation that the keyboard test turns on.
            KeyboardInfos.AutoTranslationEnabled = false;
        }

        /// <summary>
        /// Uses short timings so the tests need few frames: UpdateLoopTime 0.1 s, SleepAfter 1 s
        /// and UpdateAsleep 0.5 s.
        /// </summary>
        static JoysticksViewer Viewer()
        {
            var viewer = new GameObject("Joysticks").AddComponent<JoysticksViewer>();
            viewer.UpdateLoopTime = 0.1f;
            viewer.SleepAfter = 1f;
            viewer.UpdateAsleep = 0.5f;
            return viewer;
        }

        // Time for the viewer's next look at the joysticks (UpdateLoopTime 0.1).
        static void Detect()
        {
            // One 0.2 s frame passes the 0.1 s loop time, and a default frame follows.
            EngineHost.Frame(0.2f);
            EngineHost.Frame();
        }

        /// <summary>
        /// Compares with Vector2's ==, which allows a tiny difference, and prints both vectors if
        /// they differ.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual) => Assert.True(expected == actual, expected + " != " + actual);

        [Fact]
        public void ViewerFollowsConnectedJoysticks()
        {
            var viewer = Viewer();
            var events = new List<string>();
            JoysticksViewer.Events.OnConnect += j => events.Add("connect " + j.Id);
            JoysticksViewer.Events.OnDisconnect += j => events.Add("disconnect " + j.Id);
            // Two slots, the second with an empty name: both are counted, but only the named one
            // is active and connected, and the empty one is a ghost.
            EngineHost.SetJoystickNames("Xbox Wireless Controller", "");
            Play();
            Detect();
            // Becoming the singleton renames the viewer's GameObject.
            Assert.Equal("[Singleton] EVLETEC.Wonderland.JoysticksViewer", viewer.name);
            Assert.Equal(2, JoysticksViewer.Count);
            Assert.Equal(1, JoysticksViewer.CountActives);
            var joys = viewer.GetComponents<Joystick>();
            Assert.Equal(new[] { "connect 0" }, events);
            Assert.Equal(Joystick.jtype.XBOX, joys[0].Jtype);
            Assert.True(joys[1].IsGhost);

            // Swapping which slot has a name disconnects 0 and connects 1; the Joystick components
            // stay in place and take on the new name and type.
            EngineHost.SetJoystickNames("", "Pad");
            Detect();
            Assert.Equal(new[] { "connect 0", "disconnect 0", "connect 1" }, events);
            Assert.Equal(Joystick.jtype.OTHER, joys[1].Jtype);
            Assert.Equal("Pad", joys[1].Name);
            Assert.Equal(2, JoysticksViewer.Count);
            Assert.Equal(1, JoysticksViewer.CountActives);
        }

        [Fact]
        public void JoystickReadsAxesAndButtonsThenSleepsAndWakes()
        {
            var viewer = Viewer();
            Play();
            EngineHost.Frame(2f); // a joystick plugged in long after the start is awake at once
            EngineHost.SetJoystickNames("Pad");
            Frames(3);
            var joy = viewer.GetComponent<Joystick>();
            var log = new List<string>();
            joy.OnButtonPressed += b => log.Add("pressed " + b);
            joy.OnButtonRelease += b => log.Add("released " + b);
            joy.OnAsleep += () => log.Add("asleep");
            joy.OnWakeUp += () => log.Add("awake");
            Assert.False(joy.Asleep);

            // Under the default limit an x of 0.7 reads (0.5, 0), and the small input (0.3, 0.2)
            // reads zero.
            Axis(0, 0.7f, 0);
            Frames(1);
            Near(new Vector2(0.5f, 0), joy.Axis1);
            Axis(0, 0.3f, 0.2f);
            Frames(1);
            Assert.Equal(Vector2.zero, joy.Axis1);
            // With x16 the direction snaps to steps of 22.5°. (0.9, 0.3) points at about 18.4°, so
            // it reads (cos 22.5°, sin 22.5°).
            viewer.JoystickLimit = JoysticksViewer.JoystickType.x16;
            Axis(0, 0.9f, 0.3f);
            Frames(1);
            Near(new Vector2(0.9238795f, 0.3826834f), joy.Axis1);
            // With x8 the steps are 45°, so the same input snaps to 0° and reads right on the next
            // frame without new input. (0.866, 0.5) points at 30° and snaps to 45°, which is (1,
            // 1) normalized.
            viewer.JoystickLimit = JoysticksViewer.JoystickType.x8;
            Frames(1);
            Near(Vector2.right, joy.Axis1);
            Axis(0, 0.866f, 0.5f);
            Frames(1);
            Near(new Vector2(1, 1).normalized, joy.Axis1);

            // Button name "joystick 1 button 3" reaches the one joystick, Id 0, as button 3.
            Button("joystick 1 button 3", true);
            Frames(1);
            Button("joystick 1 button 3", false);
            Frames(1);
            Assert.Equal(new[] { "pressed 3", "released 3" }, log);

            Axis(0, 0, 0);
            // Four frames of 0.6 s with nothing held go past SleepAfter, which is 1 s. A button
            // press then wakes the joystick, and the wake is logged after the press.
            for (int i = 0; i < 4; i++) EngineHost.Frame(0.6f);
            Assert.True(joy.Asleep);
            Button("joystick 1 button 0", true);
            Frames(1);
            Assert.False(joy.Asleep);
            Assert.Equal(new[] { "pressed 3", "released 3", "asleep", "pressed 0", "awake" }, log);

            // Woken by code after sleeping longer than SleepAfter, it stays awake.
            joy.SleepImmediately();
            // Two seconds asleep is longer than SleepAfter, yet after WakeUp and a frame the
            // joystick is still awake, and the log adds only asleep and awake after its first five
            // entries.
            EngineHost.Frame(2f);
            joy.WakeUp();
            Frames(1);
            Assert.False(joy.Asleep);
            Assert.Equal(new[] { "asleep", "awake" }, log.Skip(5));
        }

        [Fact]
        public void KeyboardGivesArrowsAxisAndKeysThroughLayouts()
        {
            Play();
            // TranslateKey gives the key found at the same place on the second layout. QWERTY Z
            // sits where AZERTY has W and QWERTZ has Y, while F is at the same place on both
            // layouts.
            Assert.Equal(KeyCode.W, KeyboardInfos.TranslateKey(KeyCode.Z, KeyboardInfos.KeyboardLayout.QWERTY, KeyboardInfos.KeyboardLayout.AZERTY));
            Assert.Equal(KeyCode.Y, KeyboardInfos.TranslateKey(KeyCode.Z, KeyboardInfos.KeyboardLayout.QWERTY, KeyboardInfos.KeyboardLayout.QWERTZ));
            Assert.Equal(KeyCode.F, KeyboardInfos.TranslateKey(KeyCode.F, KeyboardInfos.KeyboardLayout.QWERTY, KeyboardInfos.KeyboardLayout.AZERTY));
            Assert.Equal("↑", KeyboardInfos.GetString(KeyCode.UpArrow));
            Assert.Equal("M", KeyboardInfos.GetString(KeyCode.M));

            // A Keyboard is built with new. Axis1 reads the held keys directly, while its button
            // events come from the kb.Update calls below.
            var kb = new Keyboard(0);
            var log = new List<string>();
            kb.OnButtonPressed += k => log.Add("pressed " + k);
            kb.OnButtonRelease += k => log.Add("released " + k);
            Key(KeyCode.RightArrow, true);
            Key(KeyCode.UpArrow, true);
            // Right and up held together give 0.68 on each axis, and right held with left cancels
            // to zero.
            Assert.Equal(new Vector2(0.68f, 0.68f), kb.Axis1);
            Key(KeyCode.UpArrow, false);
            Key(KeyCode.LeftArrow, true);
            Assert.Equal(Vector2.zero, kb.Axis1);

            // Keys given for an AZERTY keyboard, played on the QWERTY one: A is the key at Q's place.
            KeyboardInfos.AutoTranslationEnabled = true;
            kb.KeyboardLayoutReference = KeyboardInfos.KeyboardLayout.AZERTY;
            // The first and last arrow keys, AZERTY Z and Q, translate to QWERTY W and A. The left
            // arrow still held no longer counts, so right plus W gives the diagonal.
            kb.Arrows(KeyCode.Z, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.Q);
            kb.Keys(KeyCode.A, KeyCode.M);
            kb.Keys(KeyCode.F); // keys bound later keep the earlier ones
            // QWERTY Q is the key that AZERTY calls A, so pressing it reports A.
            Key(KeyCode.Q, true);
            Key(KeyCode.W, true);
            kb.Update();
            Frames(1);
            Key(KeyCode.Q, false);
            kb.Update();
            Assert.Equal(new[] { "pressed A", "released A" }, log);
            Assert.Equal(new Vector2(0.68f, 0.68f), kb.Axis1);
        }

        [Fact]
        public void KeyBridgeMapsKeysToActionsAndIsStored()
        {
            // Keys M, Q and A with actions Bomb and Run: the key left without an action gets Jump,
            // the default Act. Get on an unknown key also gives Jump, while the indexer throws.
            var bridge = new KeyBridge<KeyCode, Act>(KeyCode.M, KeyCode.Q).Keys(KeyCode.A).Actions(Act.Bomb, Act.Run);
            Assert.Equal(Act.Run, bridge.Get(KeyCode.Q));
            Assert.Equal(Act.Jump, bridge[KeyCode.A]);
            Assert.Equal(Act.Jump, bridge.Get(KeyCode.W));
            Assert.False(bridge.Contains(KeyCode.W));
            Assert.Throws<KeyNotFoundException>(() => bridge[KeyCode.W]);
            Assert.Equal(KeyCode.M, bridge.GetKey(Act.Bomb));
            Assert.Equal("Q", bridge.GetKeyString(Act.Run));

            // The relative path puts the file in the test's project folder, which is the current
            // directory. Loading it back keeps the key order, and a missing file gives null.
            bridge.Save("keys.json");
            var loaded = KeyBridge<KeyCode, Act>.FromStorage("keys.json");
            Assert.Equal(new List<KeyCode> { KeyCode.M, KeyCode.Q, KeyCode.A }, loaded.getKeyList());
            Assert.Equal(Act.Bomb, loaded.Get(KeyCode.M));
            Assert.Null(KeyBridge<KeyCode, Act>.FromStorage("none.json"));
            // An empty bridge gives KeyCode.None and "Unknown" for any action.
            Assert.Equal(KeyCode.None, new KeyBridge<KeyCode, Act>().GetKey(Act.Run));
            Assert.Equal("Unknown", new KeyBridge<KeyCode, Act>().GetKeyString(Act.Run));
        }

        [Fact]
        public void KeyboardPlayerDrivesItsPlayer()
        {
            Play();
            var log = new List<string>();
            // M is bound to Jump and Q to Bomb.
            var kp = new KeyboardPlayer<Act>(new Keyboard(0)) { KeyBridge = new KeyBridge<KeyCode, Act>(KeyCode.M, KeyCode.Q).Actions(Act.Jump, Act.Bomb) };
            var hero = new Hero();
            hero.SetAction(Act.Jump, new Say(log, "jump"));
            // GetAction returns null here, even though SetAction was just called, while the player
            // has no controller.
            Assert.Null(hero.GetAction(Act.Jump));
            // The name starts with x while no player is linked and with o once one is.
            Assert.Equal("x - Keyboard player 0", kp.Name);

            // Setting Player links the two both ways and enables both.
            kp.Player = hero;
            Assert.True(hero.Enabled && kp.Enabled);
            Assert.Same(kp, hero.Controller);
            Assert.True(hero.IsActive());
            Assert.Equal("o - Keyboard player 0", kp.Name);
            Assert.Equal("Q", kp.ActionString(Act.Bomb));

            // M starts Jump, while Q's Bomb has no action set and logs nothing. Right and up start
            // a move at (0.68, 0.68) with angle -45.
            Key(KeyCode.M, true);
            Key(KeyCode.Q, true);
            Key(KeyCode.RightArrow, true);
            Key(KeyCode.UpArrow, true);
            kp.Update();
            Frames(1);
            // Releasing M stops Jump, and letting go of up changes the move to right with angle
            // -90; releasing right then stops the move.
            Key(KeyCode.M, false);
            Key(KeyCode.UpArrow, false);
            kp.Update();
            Frames(1);
            Key(KeyCode.RightArrow, false);
            kp.Update();
            Assert.Equal(new[] { "jump.DoIt", "jump.StopIt" }, log);
            Assert.Equal(new[] { "start (0.68, 0.68) -45", "change (1.00, 0.00) -90", "stop" }, hero.Log);

            // Unlinking disables both, after which calling Action on the player logs nothing.
            kp.Player = null;
            Assert.False(hero.Enabled || kp.Enabled);
            hero.Action(Act.Jump);
            Assert.Equal(2, log.Count);
        }

        [Fact]
        public void PlayersManagerLinksPlayersToControllers()
        {
            var viewer = Viewer();
            var pm = new GameObject("Players").AddComponent<Players>();
            Play();
            var removed = new List<string>();
            PlayersManager<Act>.OnControllerRemove = (uid, num) => removed.Add(uid + "/" + num);
            // A uid taken here and never given to a controller: the last line of
            // GetControllerNameList lists every uid from 0 through it as removed.
            int gone = Controller.GetUniqId();
            var k1 = new KeyboardPlayer<Act>(new Keyboard(0)) { KeyBridge = new KeyBridge<KeyCode, Act>(KeyCode.M).Actions(Act.Bomb) };
            var kb2 = new Keyboard(1);
            // The second keyboard's arrows avoid the arrow keys, so the RightArrow press below
            // moves player 1 only.
            kb2.Arrows(KeyCode.W, KeyCode.F, KeyCode.Y, KeyCode.A);
            var k2 = new KeyboardPlayer<Act>(kb2);
            int u1 = pm.AddController(k1), u2 = pm.AddController(k2);
            var one = new Hero { Number = 1 };
            var two = new Hero { Number = 2 };
            pm.Players.AddRange(new[] { one, two });

            // Player 1 gets u1 by hand, and AutoAssignPlayer gives player 2 the controller left
            // free, which is k2.
            pm.AssignPlayer(1, u1);
            pm.AutoAssignPlayer(2);
            Assert.Same(k2, two.Controller);
            Assert.Equal(2, pm.AssignedPlayerCount());
            Assert.Equal(2, pm.GetLastPlayerNumber());
            Assert.Equal("M", pm.GetActionString(1, Act.Bomb));
            Assert.Equal(new[] { "1 ~ o - Keyboard player 0", "2 ~ o - Keyboard player 1" }, pm.GetStringLinks());
            var names = pm.GetControllerNameList();
            Assert.Equal(new[] { u1 + " ~ o - Keyboard player 0", u2 + " ~ o - Keyboard player 1" }, names.Take(2));
            Assert.Equal("Removed : " + string.Join(", ", Enumerable.Range(0, gone + 1)), names.Last());

            Key(KeyCode.RightArrow, true);
            Frames(1);
            Assert.Equal(new[] { "start (1.00, 0.00) -90" }, one.Log);
            Assert.Empty(two.Log);

            // Unassigning player 2 clears its controller and disables it. Removing u1 calls
            // OnControllerRemove with u1 and player number 1 and frees player 1, so both players
            // are unassigned and RemoveUnassignedPlayers drops them.
            pm.UnassignPlayer(2);
            Assert.Null(two.Controller);
            Assert.False(two.Enabled);
            Assert.Equal(u2, pm.GetLastUid());
            pm.RemoveController(u1);
            Assert.Equal(new[] { u1 + "/1" }, removed);
            Assert.Null(one.Controller);
            pm.RemoveUnassignedPlayers();
            Assert.Empty(pm.Players);

            // Joysticks plugged in become controllers, and go when unplugged.
            pm.AutoAttachJoystick<JoystickPlayer<Act>>();
            EngineHost.SetJoystickNames("Pad");
            Detect();
            var joy = viewer.GetComponent<Joystick>();
            // The plugged joystick is listed under its own uid, with an x name until player 1 is
            // assigned to it. Unplugging it reports that uid with player number 1 and clears
            // player 1's controller.
            Assert.Contains(joy.GetUid() + " ~ x - Joystick player 0 - Pad", pm.GetControllerNameList());
            pm.Players.Add(one);
            pm.AssignPlayer(1, joy.GetUid());
            Assert.Equal("o - Joystick player 0 - Pad", one.Controller.Name);
            EngineHost.SetJoystickNames("");
            Detect();
            Assert.Equal(new[] { u1 + "/1", joy.GetUid() + "/1" }, removed);
            Assert.Null(one.Controller);
        }

        /// <summary>
        /// The smallest InputManager.asset the menus are run on: the YAML header and one Horizontal
        /// axis.
        /// </summary>
        const string Axes = "%YAML 1.1\n%TAG !u! tag:unity3d.com,2011:\n--- !u!13 &1\nInputManager:\n  m_ObjectHideFlags: 0\n  serializedVersion: 2\n  m_Axes:\n"
            + "  - serializedVersion: 3\n    m_Name: Horizontal\n    negativeButton: left\n    positiveButton: right\n    type: 0\n    axis: 0\n    joyNum: 0\n";

        [Fact]
        public void InputManagerMenusAddAndRemoveJoystickAxes()
        {
            const string joy0 = "Wonderland/InputManager/Add Joystick 0 Axis";
            var asset = Path.Combine("ProjectSettings", "InputManager.asset");
            // With no asset present, the menu logs an error ending in the asset's path.
            EditorApplication.ExecuteMenuItem(joy0);
            Assert.Contains(Logs, l => l.StartsWith("[Error] ") && l.EndsWith("ProjectSettings/InputManager.asset not found"));

            Directory.CreateDirectory("ProjectSettings");
            File.WriteAllText(asset, Axes);
            var start = File.ReadAllLines(asset);
            Logs.Clear();
            // Adding joystick 0 appends 32 lines, two axes of 16 lines each, Joy0X and then Joy0Y.
            // The Y axis is inverted, with type 2 and axis 1, and joyNum is the joystick index
            // plus one.
            EditorApplication.ExecuteMenuItem(joy0);
            Assert.False(UnityEditor.Menu.GetChecked(joy0));
            var lines = File.ReadAllLines(asset);
            Assert.Equal(start.Length + 32, lines.Length);
            Assert.Equal(new[] { "  - serializedVersion: 3", "    m_Name: Joy0Y" }, lines.Skip(start.Length + 16).Take(2));
            Assert.Equal(new[] { "    invert : 1", "    type : 2", "    axis : 1", "    joyNum : 1" }, lines.Skip(lines.Length - 4));
            // Joystick 15 is written with joyNum 16.
            EditorApplication.ExecuteMenuItem("Wonderland/InputManager/Add Joystick 15 Axis");
            Assert.Equal("    joyNum : 16", File.ReadAllLines(asset).Last());

            // Running the joystick 0 menu a second time takes its two axes out and leaves those of
            // joystick 15.
            EditorApplication.ExecuteMenuItem(joy0);
            Assert.True(UnityEditor.Menu.GetChecked(joy0));
            Assert.Equal(start.Length + 32, File.ReadAllLines(asset).Length);
            Assert.Contains("    m_Name: Joy15X", File.ReadAllLines(asset));
            // Add All skips the axes that already exist, with a warning for each, and ends at 16 x
            // 32 added lines. Remove All restores the file line for line, and a second Remove All
            // only warns.
            EditorApplication.ExecuteMenuItem("Wonderland/InputManager/Add All Joysticks");
            Assert.Equal(start.Length + 16 * 32, File.ReadAllLines(asset).Length);
            EditorApplication.ExecuteMenuItem("Wonderland/InputManager/Remove All Joysticks");
            Assert.Equal(start, File.ReadAllLines(asset));
            Assert.Equal(new[] { "Joy0X added", "Joy0Y added", "Joy15X added", "Joy15Y added", "Joy0X removed", "Joy0Y removed" }, Logs.Take(6));
            Assert.Contains("[Warning] Joy15Y already exists", Logs);
            Assert.Equal("Joy15Y removed", Logs.Last());
            EditorApplication.ExecuteMenuItem("Wonderland/InputManager/Remove All Joysticks");
            Assert.Equal("[Warning] Joy15Y not found", Logs.Last());
        }

        [Fact]
        public void InspectorsShowJoysticksAndPlayers()
        {
            // Each drawing pass opens one more joystick foldout, and the third pass is the one
            // checked, from the Joysticks number line onward.
            var viewer = Viewer();
            var pm = new GameObject("Players").AddComponent<Players>();
            Play();
            EngineHost.SetJoystickNames("Xbox Wireless Controller", "");
            Detect();
            var editor = Editor.CreateEditor(viewer);
            editor.OnInspectorGUI();
            EditorHost.Click(" Joystic 0");
            editor.OnInspectorGUI();
            EditorHost.Click(" Joystic 1");
            EditorHost.Screen.Clear();
            editor.OnInspectorGUI();
            Assert.Equal("Joysticks number : 2|Active Joysticks : 1|Joysticks| Joystic 0|Status : |Active|Id : 0|Name : Xbox Wireless Controller|Type : XBOX|Axis1 : (0.00, 0.00)"
                + "| Joystic 1|Status : |Ghost|Id : 1|Name : Unknown|Type : OTHER|Axis1 : (0.00, 0.00)", string.Join("|", EditorHost.Screen.SkipWhile(l => !l.StartsWith("Joysticks number"))));
            Object.DestroyImmediate(editor);

            // With a player present but no link, the Links section shows ----. After assigning, it
            // lists the player number with the controller name, and Controllers lists the uid.
            var kp = new KeyboardPlayer<Act>(new Keyboard(0));
            int uid = pm.AddController(kp);
            pm.Players.Add(new Hero { Number = 1 });
            EditorHost.Screen.Clear();
            editor = Editor.CreateEditor(pm);
            editor.OnInspectorGUI();
            Assert.Equal(new[] { "Links", "----" }, EditorHost.Screen.SkipWhile(l => l != "Links"));
            pm.AssignPlayer(1, uid);
            EditorHost.Screen.Clear();
            editor.OnInspectorGUI();
            Assert.Contains(uid + " ~ o - Keyboard player 0", EditorHost.Screen.SkipWhile(l => l != "Controllers"));
            Assert.Equal(new[] { "Links", "1 ~ o - Keyboard player 0" }, EditorHost.Screen.SkipWhile(l => l != "Links"));
            Object.DestroyImmediate(editor);
        }
    }
}
