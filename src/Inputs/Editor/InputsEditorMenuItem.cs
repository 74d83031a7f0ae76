/*
 * Adds Unity editor menu commands that edit the project's InputManager.asset as plain text, adding
 * or removing paired X and Y axis entries named Joy0X/Joy0Y through Joy15X/Joy15Y. Each
 * per-joystick command toggles. Its validation method calls JoyTest to set the menu checkmark, and
 * the command removes the pair when both names are present or adds it otherwise. Every edit takes
 * the same path: clear the cached line list, read the file into it, change that list with AddAxis
 * or RemoveAxis, then write it back and refresh the asset database. The static list
 * _inputManagerData is shared by all calls as a read cache.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;

using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public class InputsEditorMenuItem
    {
        /// <summary>
        /// Cache of the asset's lines. GetInputManagerContent returns this same list object, so
        /// callers that edit 'content' are editing the cache. JoyTest fills it during menu
        /// validation and leaves it filled, which is why every editing path clears it before
        /// reading.
        /// </summary>
        private static List<string> _inputManagerData = new List<string>();
        /// <summary>
        /// Menu ordering priority for the two bulk commands; Remove All uses this plus one so it
        /// sits directly after Add All.
        /// </summary>
        private const int _menuPriority = 80;

        [MenuItem("Wonderland/InputManager/Add Joystick 0 Axis")]
        public static void Axis0()
        {
            // JoyTest with setChecked false returns false only when both Joy0X and Joy0Y are
            // already named in the file, so that case removes them. With none or only one present,
            // both are written, and AddAxis skips whichever already exists.
            if (!JoyTest(0, false)) RemoveJoy(0);
            else WriteJoy(0);
        }

        /// <summary>
        /// Validation function Unity runs before showing the menu. It only refreshes the checkmark
        /// through JoyTest and always returns true, so the item stays enabled.
        /// </summary>
        [MenuItem("Wonderland/InputManager/Add Joystick 0 Axis", true)]
        public static bool Axis0Test()
        {
            JoyTest(0);

            return true;
        }

        /// <summary>
        /// Joysticks 1 to 15 repeat the joystick 0 toggle and checkmark pattern; only the index
        /// passed differs.
        /// </summary>
        [MenuItem("Wonderland/InputManager/Add Joystick 1 Axis")]
        public static void Axis1()
        {
            if (!JoyTest(1, false)) RemoveJoy(1);
            else WriteJoy(1);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 1 Axis", true)]
        public static bool Axis1Test()
        {
            JoyTest(1);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 2 Axis")]
        public static void Axis2()
        {
            if (!JoyTest(2, false)) RemoveJoy(2);
            else WriteJoy(2);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 2 Axis", true)]
        public static bool Axis2Test()
        {
            JoyTest(2);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 3 Axis")]
        public static void Axis3()
        {
            if (!JoyTest(3, false)) RemoveJoy(3);
            else WriteJoy(3);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 3 Axis", true)]
        public static bool Axis3Test()
        {
            JoyTest(3);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 4 Axis")]
        public static void Axis4()
        {
            if (!JoyTest(4, false)) RemoveJoy(4);
            else WriteJoy(4);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 4 Axis", true)]
        public static bool Axis4Test()
        {
            JoyTest(4);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 5 Axis")]
        public static void Axis5()
        {
            if (!JoyTest(5, false)) RemoveJoy(5);
            else WriteJoy(5);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 5 Axis", true)]
        public static bool Axis5Test()
        {
            JoyTest(5);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 6 Axis")]
        public static void Axis6()
        {
            if (!JoyTest(6, false)) RemoveJoy(6);
            else WriteJoy(6);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 6 Axis", true)]
        public static bool Axis6Test()
        {
            JoyTest(6);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 7 Axis")]
        public static void Axis7()
        {
            if (!JoyTest(7, false)) RemoveJoy(7);
            else WriteJoy(7);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 7 Axis", true)]
        public static bool Axis7Test()
        {
            JoyTest(7);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 8 Axis")]
        public static void Axis8()
        {
            if (!JoyTest(8, false)) RemoveJoy(8);
            else WriteJoy(8);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 8 Axis", true)]
        public static bool Axis8Test()
        {
            JoyTest(8);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 9 Axis")]
        public static void Axis9()
        {
            if (!JoyTest(9, false)) RemoveJoy(9);
            else WriteJoy(9);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 9 Axis", true)]
        public static bool Axis9Test()
        {
            JoyTest(9);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 10 Axis")]
        public static void Axis10()
        {
            if (!JoyTest(10, false)) RemoveJoy(10);
            else WriteJoy(10);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 10 Axis", true)]
        public static bool Axis10Test()
        {
            JoyTest(10);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 11 Axis")]
        public static void Axis11()
        {
            if (!JoyTest(11, false)) RemoveJoy(11);
            else WriteJoy(11);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 11 Axis", true)]
        public static bool Axis11Test()
        {
            JoyTest(11);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 12 Axis")]
        public static void Axis12()
        {
            if (!JoyTest(12, false)) RemoveJoy(12);
            else WriteJoy(12);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 12 Axis", true)]
        public static bool Axis12Test()
        {
            JoyTest(12);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 13 Axis")]
        public static void Axis13()
        {
            if (!JoyTest(13, false)) RemoveJoy(13);
            else WriteJoy(13);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 13 Axis", true)]
        public static bool Axis13Test()
        {
            JoyTest(13);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 14 Axis")]
        public static void Axis14()
        {
            if (!JoyTest(14, false)) RemoveJoy(14);
            else WriteJoy(14);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 14 Axis", true)]
        public static bool Axis14Test()
        {
            JoyTest(14);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 15 Axis")]
        public static void Axis15()
        {
            if (!JoyTest(15, false)) RemoveJoy(15);
            else WriteJoy(15);
        }

        [MenuItem("Wonderland/InputManager/Add Joystick 15 Axis", true)]
        public static bool Axis15Test()
        {
            JoyTest(15);

            return true;
        }

        [MenuItem("Wonderland/InputManager/Add All Joysticks", false, _menuPriority)]
        public static void AllAxis()
        {
            // Clearing first forces a fresh read of the file instead of reusing lines cached by a
            // menu validation pass.
            _inputManagerData.Clear();
            List<string> content = GetInputManagerContent();
            // A missing asset file has already been logged by GetInputManagerContent, and nothing
            // is written.
            if (content == null) return;

            // Each axis is added independently, so names already present are skipped with a
            // warning while missing ones for the same joystick are still appended.
            AddAxis(ref content, 0, "X");
            AddAxis(ref content, 0, "Y");
            AddAxis(ref content, 1, "X");
            AddAxis(ref content, 1, "Y");
            AddAxis(ref content, 2, "X");
            AddAxis(ref content, 2, "Y");
            AddAxis(ref content, 3, "X");
            AddAxis(ref content, 3, "Y");
            AddAxis(ref content, 4, "X");
            AddAxis(ref content, 4, "Y");
            AddAxis(ref content, 5, "X");
            AddAxis(ref content, 5, "Y");
            AddAxis(ref content, 6, "X");
            AddAxis(ref content, 6, "Y");
            AddAxis(ref content, 7, "X");
            AddAxis(ref content, 7, "Y");
            AddAxis(ref content, 8, "X");
            AddAxis(ref content, 8, "Y");
            AddAxis(ref content, 9, "X");
            AddAxis(ref content, 9, "Y");
            AddAxis(ref content, 10, "X");
            AddAxis(ref content, 10, "Y");
            AddAxis(ref content, 11, "X");
            AddAxis(ref content, 11, "Y");
            AddAxis(ref content, 12, "X");
            AddAxis(ref content, 12, "Y");
            AddAxis(ref content, 13, "X");
            AddAxis(ref content, 13, "Y");
            AddAxis(ref content, 14, "X");
            AddAxis(ref content, 14, "Y");
            AddAxis(ref content, 15, "X");
            AddAxis(ref content, 15, "Y");

            // One write covers all 32 entries, so the file and asset database are touched once.
            SetInputManagerContent(content);
        }

        [MenuItem("Wonderland/InputManager/Remove All Joysticks", false, _menuPriority + 1)]
        public static void RemoveAllAxis()
        {
            _inputManagerData.Clear();
            List<string> content = GetInputManagerContent();
            if (content == null) return;

            // A name that is not found only logs a warning, and removal continues with the
            // remaining axes.
            RemoveAxis(ref content, 0, "X");
            RemoveAxis(ref content, 0, "Y");
            RemoveAxis(ref content, 1, "X");
            RemoveAxis(ref content, 1, "Y");
            RemoveAxis(ref content, 2, "X");
            RemoveAxis(ref content, 2, "Y");
            RemoveAxis(ref content, 3, "X");
            RemoveAxis(ref content, 3, "Y");
            RemoveAxis(ref content, 4, "X");
            RemoveAxis(ref content, 4, "Y");
            RemoveAxis(ref content, 5, "X");
            RemoveAxis(ref content, 5, "Y");
            RemoveAxis(ref content, 6, "X");
            RemoveAxis(ref content, 6, "Y");
            RemoveAxis(ref content, 7, "X");
            RemoveAxis(ref content, 7, "Y");
            RemoveAxis(ref content, 8, "X");
            RemoveAxis(ref content, 8, "Y");
            RemoveAxis(ref content, 9, "X");
            RemoveAxis(ref content, 9, "Y");
            RemoveAxis(ref content, 10, "X");
            RemoveAxis(ref content, 10, "Y");
            RemoveAxis(ref content, 11, "X");
            RemoveAxis(ref content, 11, "Y");
            RemoveAxis(ref content, 12, "X");
            RemoveAxis(ref content, 12, "Y");
            RemoveAxis(ref content, 13, "X");
            RemoveAxis(ref content, 13, "Y");
            RemoveAxis(ref content, 14, "X");
            RemoveAxis(ref content, 14, "Y");
            RemoveAxis(ref content, 15, "X");
            RemoveAxis(ref content, 15, "Y");

            SetInputManagerContent(content);
        }

        /// <summary>
        /// Adds both axes of one joystick in a single read, modify and write cycle for the toggle
        /// commands.
        /// </summary>
        private static void WriteJoy(int joy)
        {
            _inputManagerData.Clear();
            List<string> content = GetInputManagerContent();
            if (content == null) return;

            AddAxis(ref content, joy, "X");
            AddAxis(ref content, joy, "Y");

            SetInputManagerContent(content);
        }

        private static void RemoveJoy(int joy)
        {
            _inputManagerData.Clear();
            List<string> content = GetInputManagerContent();
            if (content == null) return;

            RemoveAxis(ref content, joy, "X");
            RemoveAxis(ref content, joy, "Y");

            SetInputManagerContent(content);
        }

        /// <summary>
        /// Scans for lines containing 'm_Name: JoyNX' or 'm_Name: JoyNY'. As soon as two such lines
        /// have been counted, it returns false, meaning already present, and ticks the matching
        /// menu item when setChecked is true. Reaching the end with fewer than two matches returns
        /// true and unticks the item. With setChecked false it only answers, which is how the
        /// toggle commands use it.
        /// </summary>
        private static bool JoyTest(int joy, bool setChecked = true)
        {
            string name = "Joy" + joy;
            List<string> content = GetInputManagerContent();

            int inLine = 0;
            foreach (string line in content)
            {
                // The axis letter follows the index in the searched text, so for joy 1 'Joy1X'
                // does not match a 'Joy10X' line.
                if (line.IndexOf("m_Name: " + name + "X") >= 0) inLine++;
                else if (line.IndexOf("m_Name: " + name + "Y") >= 0) inLine++;

                if (inLine == 2)
                {
                    if (setChecked) Menu.SetChecked("Wonderland/InputManager/Add Joystick " + joy + " Axis", true);
                    return false;
                }
            }

            if (setChecked) Menu.SetChecked("Wonderland/InputManager/Add Joystick " + joy + " Axis", false);
            return true;
        }

        /// <summary>
        /// Returns the cached lines when any are held; otherwise it reads the asset into the cache.
        /// When the file is missing it logs an error and returns null. An existing but empty file
        /// leaves the cache empty, so the next call reads it again.
        /// </summary>
        private static List<string> GetInputManagerContent()
        {
            if (_inputManagerData.Count > 0) return _inputManagerData;

            // Application.dataPath is the project's Assets folder, so '..' reaches the project
            // root that holds ProjectSettings.
            string path = Path.Combine(Application.dataPath, "..", "ProjectSettings", "InputManager.asset");

            if (!File.Exists(path))
            {
                Debug.LogError(path + " not found");
                return null;
            }

            _inputManagerData = File.ReadAllLines(path).ToList();
            return _inputManagerData;
        }

        /// <summary>
        /// Overwrites the asset with the given lines, empties the cache so the next read sees the
        /// written file, and refreshes the asset database so the editor reloads it. Callers pass
        /// the cache list itself, so the clear must come after the write has used it.
        /// </summary>
        private static void SetInputManagerContent(List<string> lines)
        {
            string path = Path.Combine(Application.dataPath, "..", "ProjectSettings", "InputManager.asset");

            if (!File.Exists(path))
            {
                Debug.LogError(path + " not found");
                return;
            }

            File.WriteAllLines(path, lines);
            _inputManagerData.Clear();
            AssetDatabase.Refresh();
        }

        private static void AddAxis(ref List<string> lines, int joy, string axis)
        {
            string name = "Joy" + joy + axis;

            foreach (string line in lines)
            {
                // Any existing line containing the name stops the add, so running an add twice
                // does not create duplicate entries.
                if (line.IndexOf("m_Name: " + name) >= 0)
                {
                    Debug.LogWarning(name + " already exists");
                    return;
                }
            }

            // The new entry is appended at the end of the file as an indented list item. For joy 0
            // axis Y this gives m_Name Joy0Y, invert 1, axis 1 and joyNum 1.
            lines.Add("  - serializedVersion: 3");
            lines.Add("    m_Name: " + name);
            lines.Add("    descriptiveName:");
            lines.Add("    descriptiveNegativeName:");
            lines.Add("    negativeButton:");
            lines.Add("    positiveButton:");
            lines.Add("    altNegativeButton:");
            lines.Add("    altPositiveButton:");
            lines.Add("    gravity : 3");
            lines.Add("    dead : 0.001");
            lines.Add("    sensitivity : 1");
            lines.Add("    snap : 0");
            lines.Add("    invert : " + (axis == "X" ? 0 : 1));
            lines.Add("    type : 2");
            lines.Add("    axis : " + (axis == "X" ? 0 : 1));
            // joyNum is one more than the index, so Joy0 entries get joyNum 1 and Joy15 entries
            // get joyNum 16.
            lines.Add("    joyNum : " + (joy + 1));

            Debug.Log(name + " added");
        }

        /// <summary>
        /// Deletes the list item that holds the named axis. start tracks the most recent '-
        /// serializedVersion' line, a name match sets stop to -1 as a marker, and the next item
        /// start after the match becomes the end of the range.
        /// </summary>
        private static void RemoveAxis(ref List<string> lines, int joy, string axis)
        {
            string name = "Joy" + joy + axis;
            int start = 0;
            int stop = 0;
            int line = 0;
            foreach (string l in lines)
            {
                if (l.IndexOf("- serializedVersion") >= 0)
                {
                    // stop is nonzero only after a match. The break keeps start pointing at the
                    // first line of the matched item instead of moving it to the next item.
                    if (stop != 0)
                    {
                        stop = line;
                        break;
                    }

                    start = line;
                }

                if (l.IndexOf("m_Name: " + name) >= 0) stop = -1;

                line++;
            }

            // A match in the last item has no following item start, so the range runs to the end
            // of the list.
            if (stop == -1) stop = line;

            if (stop > 0)
            {
                // Removing at the same index repeatedly shifts the rest down. For example, start
                // 10 and stop 26 remove the 16 lines that were at indexes 10 through 25.
                for (int i = start; i < stop; i++)
                {
                    lines.RemoveAt(start);
                }

                Debug.Log(name + " removed");
            }
            else
            {
                // stop stays 0 when the name never appears, so nothing is removed.
                Debug.LogWarning(name + " not found");
            }
        }
    }
}
