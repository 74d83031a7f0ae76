/*
 * Keeps a flat list of typed settings, each keyed by a module string and a name, mirrors it to a
 * JSON file in the project's Assets folder, and draws it as an editor window. The static setters
 * encode values to bytes with UnityBitConverter and wrap each value in a ConfData. They all pass
 * through one private SetValue, which replaces the keyed entry and saves at once. Getters decode
 * the stored bytes and, when a key is missing or holds no items, store the supplied default so it
 * shows up in the window. The _confs property lazily fills the shared _Confs list from the file,
 * so code should read through it before touching _Confs directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public class ConfigurationWindow : EditorWindow
    {
        #region ShowWindow
        /// <summary>
        /// GetWindow returns an already open instance or creates a new one, so repeated menu clicks
        /// focus a single window.
        /// </summary>
        [MenuItem("Wonderland/Configuration", false, 1)]
        public static void ShowWindow()
        {
            EditorWindow window = GetWindow(typeof(ConfigurationWindow));
            window.minSize = new Vector2(400f, 200f);
        }
        #endregion

        #region Confs data
        private static string _filePath
        {
            // In the editor, Application.dataPath is the project's Assets folder, so the settings
            // file sits there and is rewritten whole on every save.
            get { return Path.Combine(Application.dataPath, "Wonderland.conf"); }
        }

        /// <summary>
        /// Lazy loader over _Confs: whenever the list is empty it tries to read the file, so an
        /// empty in-memory list means not yet loaded. If the file parses to null or has no Confs
        /// array, a fresh empty list is used. If the file is absent, the existing empty list is
        /// returned as is.
        /// </summary>
        private static List<Conf> _confs
        {
            get
            {
                if (_Confs.Count == 0)
                {
                    if (File.Exists(_filePath))
                    {
                        var save = JsonUtility.FromJson<ConfSave>(File.ReadAllText(_filePath));
                        if(save != null && save.Confs != null)
                        {
                            // ToList turns the deserialized array into a growable list so setters
                            // can add and remove entries.
                            _Confs = save.Confs.ToList();
                        }
                        else
                        {
                            _Confs = new List<Conf>();
                        }
                    }
                }
                return _Confs;
            }
            set
            {
                _Confs = value;
            }
        }

        /// <summary>
        /// Removes every entry with this key, duplicates included, and writes the file even when
        /// nothing matched.
        /// </summary>
        public static void RemoveValue(string module, string name)
        {
            _confs.RemoveAll(c => c.Module == module && c.Name == name);
            Save();
        }

        /// <summary>
        /// Matches both module and name with ordinal string equality, scanning the whole list.
        /// </summary>
        public static bool ValueExists(string module, string name)
        {
            return _confs.FirstOrDefault(c => c.Module == module && c.Name == name) != null;
        }

        /// <summary>
        /// Each public overload encodes its value(s) into ConfData items and records the element
        /// type. Scalar overloads leave IsArray false and store exactly one item.
        /// </summary>
        public static void SetValue(string module, string name, string value)
        {
            SetValue(module, name, new[] { new ConfData(UnityBitConverter.GetBytes(value)) }, typeof(string));
        }

        /// <summary>
        /// Only the int overload accepts enumLabels. When labels are stored, the window draws the
        /// value as a popup and the int is the selected label index, e.g. labels {Low, High} with
        /// value 1 shows High.
        /// </summary>
        public static void SetValue(string module, string name, int value, string[] enumLabels = null)
        {
            SetValue(module, name, new[] { new ConfData(UnityBitConverter.GetBytes(value)) }, typeof(int), false, enumLabels);
        }

        public static void SetValue(string module, string name, float value)
        {
            SetValue(module, name, new[] { new ConfData(UnityBitConverter.GetBytes(value)) }, typeof(float));
        }

        public static void SetValue(string module, string name, bool value)
        {
            SetValue(module, name, new[] { new ConfData(UnityBitConverter.GetBytes(value)) }, typeof(bool));
        }

        /// <summary>
        /// Array overloads encode each element into its own ConfData, in order, and mark the entry
        /// IsArray so the window draws one row per element. An empty input array stores an entry
        /// with zero items, which the getters treat as missing.
        /// </summary>
        public static void SetValue(string module, string name, string[] values)
        {
            var datas = new List<ConfData>();
            foreach (var v in values)
            {
                datas.Add(new ConfData(UnityBitConverter.GetBytes(v)));
            }
            SetValue(module, name, datas.ToArray(), typeof(string), true);
        }

        public static void SetValue(string module, string name, int[] values)
        {
            var datas = new List<ConfData>();
            foreach (var v in values)
            {
                datas.Add(new ConfData(UnityBitConverter.GetBytes(v)));
            }
            SetValue(module, name, datas.ToArray(), typeof(int), true);
        }

        public static void SetValue(string module, string name, float[] values)
        {
            var datas = new List<ConfData>();
            foreach (var v in values)
            {
                datas.Add(new ConfData(UnityBitConverter.GetBytes(v)));
            }
            SetValue(module, name, datas.ToArray(), typeof(float), true);
        }

        public static void SetValue(string module, string name, bool[] values)
        {
            var datas = new List<ConfData>();
            foreach (var v in values)
            {
                datas.Add(new ConfData(UnityBitConverter.GetBytes(v)));
            }
            SetValue(module, name, datas.ToArray(), typeof(bool), true);
        }

        /// <summary>
        /// Builds a fresh Conf instead of updating the old one, so the array flag and enum labels
        /// are replaced along with the data.
        /// </summary>
        private static void SetValue(string module, string name, ConfData[] value, Type type, bool isArray = false, string[] enumLabels = null)
        {
            Conf conf = new Conf();
            conf.Module = module;
            conf.Name = name;
            conf.Data = value;
            conf.Type = (TypeRef)type;
            conf.IsArray = isArray;
            conf.EnumLabels = enumLabels;
            // Reading through _confs first triggers the lazy load, so the Add below goes into the
            // list loaded from the file. Adding to an unloaded, empty _Confs and then saving would
            // write a file holding only this entry.
            _confs.RemoveAll(c => c.Module == module && c.Name == name);
            _Confs.Add(conf);
            Save();
        }

        /// <summary>
        /// Serializes the whole list inside a ConfSave wrapper and overwrites the file
        /// synchronously.
        /// </summary>
        public static void Save()
        {
            File.WriteAllText(_filePath, JsonUtility.ToJson(new ConfSave(_confs)));
        }
        #endregion
        #region GetValue
        /// <summary>
        /// Scalar getters reuse the array getters and return the first item, even if the key holds
        /// an array entry. On a missing key, GetStrings first records an empty array entry; the
        /// SetValue here then replaces it with a non-array entry holding defaultValue, so the file
        /// is written twice. E.g. GetString("Common", "X", "a") on a fresh key returns "a" and
        /// leaves a single-value string entry.
        /// </summary>
        public static string GetString(string module, string name, string defaultValue = "")
        {
            var ss = GetStrings(module, name);
            if (ss.Length > 0)
                return ss[0];
            else
            {
                SetValue(module, name, defaultValue);
                return defaultValue;
            }
        }
        /// <summary>
        /// Same fallback as GetString; the default is stored without enum labels.
        /// </summary>
        public static int GetInt(string module, string name, int defaultValue = 0)
        {
            var ss = GetInts(module, name);
            if (ss.Length > 0)
                return ss[0];
            else
            {
                SetValue(module, name, defaultValue);
                return defaultValue;
            }
        }
        public static float GetFloat(string module, string name, float defaultValue = 0f)
        {
            var ss = GetFloats(module, name);
            if (ss.Length > 0)
                return ss[0];
            else
            {
                SetValue(module, name, defaultValue);
                return defaultValue;
            }
        }
        public static bool GetBool(string module, string name, bool defaultValue = false)
        {
            var ss = GetBools(module, name);
            if (ss.Length > 0)
                return ss[0];
            else
            {
                SetValue(module, name, defaultValue);
                return defaultValue;
            }
        }

        /// <summary>
        /// Takes the first entry for the key and decodes every item as a string, whatever Type it
        /// was stored with. The count passed to To_string is the byte length halved with integer
        /// division, e.g. a 10-byte item yields a count of 5.
        /// </summary>
        public static string[] GetStrings(string module, string name, string[] defaultValue = null)
        {
            var c = _confs.FirstOrDefault(conf => conf.Module == module && conf.Name == name);
            if (c != null && c.Data.Length > 0)
            {
                var strings = new List<string>();
                foreach (var d in c.Data)
                {
                    strings.Add(UnityBitConverter.To_string(d.Data, 0, Mathf.FloorToInt(d.Data.Length / 2)));
                }
                return strings.ToArray();
            }
            else
            {
                // A missing key, or an entry with zero items, stores the default (an empty array
                // when none is given) and returns it. Because a zero-item entry counts as missing,
                // calls with an empty default rewrite and save the entry every time.
                var ss = defaultValue ?? new string[0];
                SetValue(module, name, ss);
                return ss;
            }
        }

        /// <summary>
        /// Each item is decoded from offset 0 of its bytes and the stored Type is not checked, so
        /// callers must use the getter matching how the key was set.
        /// </summary>
        public static int[] GetInts(string module, string name, int[] defaultValue = null)
        {
            var c = _confs.FirstOrDefault(conf => conf.Module == module && conf.Name == name);
            if (c != null && c.Data.Length > 0)
            {
                var ints = new List<int>();
                foreach (var d in c.Data)
                {
                    ints.Add(UnityBitConverter.To_int(d.Data, 0));
                }
                return ints.ToArray();
            }
            else
            {
                var ss = defaultValue ?? new int[0];
                SetValue(module, name, ss);
                return ss;
            }
        }

        public static float[] GetFloats(string module, string name, float[] defaultValue = null)
        {
            var c = _confs.FirstOrDefault(conf => conf.Module == module && conf.Name == name);
            if (c != null && c.Data.Length > 0)
            {
                var floats = new List<float>();
                foreach (var d in c.Data)
                {
                    floats.Add(UnityBitConverter.To_float(d.Data, 0));
                }
                return floats.ToArray();
            }
            else
            {
                var ss = defaultValue ?? new float[0];
                SetValue(module, name, ss);
                return ss;
            }
        }
        /// <summary>
        /// Same lookup and default handling as GetStrings, decoding each item as a bool from offset
        /// 0.
        /// </summary>
        public static bool[] GetBools(string module, string name, bool[] defaultValue = null)
        {
            var c = _confs.FirstOrDefault(conf => conf.Module == module && conf.Name == name);
            if (c != null && c.Data.Length > 0)
            {
                var bools = new List<bool>();
                foreach (var d in c.Data)
                {
                    bools.Add(UnityBitConverter.To_bool(d.Data, 0));
                }
                return bools.ToArray();
            }
            else
            {
                var ss = defaultValue ?? new bool[0];
                SetValue(module, name, ss);
                return ss;
            }
        }
        #endregion

        /// <summary>
        /// The scroll offset persists across OnGUI calls for this window instance and is also
        /// handed to the first section's background scope.
        /// </summary>
        private Vector2 _scrollPosition = Vector2.zero;
        public void Awake()
        {
            this.titleContent = new GUIContent("Wonderland configuration");
        }
        public void OnGUI()
        {
            // The change check wraps every field drawn below, so any edit triggers one Save after
            // the whole layout is drawn.
            EditorGUI.BeginChangeCheck();
            using (var scroll = new EditorGUILayout.ScrollViewScope(_scrollPosition))
            {
                var first = true;
                // Entries are grouped by module and the groups sorted by module name; only the
                // first group gets the full background scope.
                foreach (var confGroup in _confs.GroupBy(conf => conf.Module).OrderBy(m => m.Key))
                {
                    DrawSection(confGroup, first);
                    first = false;
                }
                _scrollPosition = scroll.scrollPosition;
            }

            if(EditorGUI.EndChangeCheck())
            {
                Save();
            }
        }

        private void DrawSection(IGrouping<string, Conf> group, bool first = false)
        {
            // The scope type depends on position: the first section opens a WonderlandBodyScope
            // with the scroll offset, later ones a secondary scope. It is disposed only after the
            // entries so they are drawn inside it.
            GUI.Scope scope = null;
            if (first)
                scope = new WonderlandBodyScope("Wonderland_bgfull", true, _scrollPosition);
            else
                scope = new WonderlandSecondaryBodyScope(null);

            // Entries with an empty module string are shown under Unknown, then listed by name.
            EditorGUILayout.LabelField(group.Key.Length > 0 ? group.Key : "Unknown", EditorStyles.centeredGreyMiniLabel);
            EditorGUILayout.Space();
            foreach (var conf in group.OrderBy(g => g.Name))
            {
                DrawConf(conf);
                EditorGUILayout.Separator();
            }

            scope.Dispose();
        }

        /// <summary>
        /// One stored setting. Type is the element type chosen by the setter, Data holds one
        /// encoded item per value, IsArray selects row-per-item drawing, and EnumLabels on an int
        /// entry turns it into a popup.
        /// </summary>
        [Serializable]
        private class Conf
        {
            public string Module;
            public string Name;
            public TypeRef Type;
            public ConfData[] Data = new ConfData[0];
            public bool IsArray;
            public string[] EnumLabels;
        }

        /// <summary>
        /// Wraps one value's bytes in a class so the values serialize as an array of objects, since
        /// JsonUtility does not serialize jagged arrays directly.
        /// </summary>
        [Serializable]
        private class ConfData
        {
            public byte[] Data = new byte[0];

            public ConfData(byte[] data)
            {
                Data = data;
            }
        }

        /// <summary>
        /// Root object for the JSON file, because JsonUtility serializes an object's fields rather
        /// than a bare list; the constructor copies the list into an array at save time.
        /// </summary>
        [Serializable]
        private class ConfSave
        {
            public Conf[] Confs;

            public ConfSave(List<Conf> confs)
            {
                Confs = confs.ToArray();
            }
        }

        /// <summary>
        /// Shared backing list for every static accessor; it starts empty, which _confs reads as
        /// not yet loaded.
        /// </summary>
        private static List<Conf> _Confs = new List<Conf>();

        /// <summary>
        /// Draws one entry and writes the field results straight back into its ConfData bytes,
        /// re-encoded on every GUI pass; the change check in OnGUI saves them.
        /// </summary>
        private void DrawConf(Conf conf)
        {
            if (conf.IsArray)
            {
                using (new EditorGUILayout.HorizontalScope())
                {
                    EditorGUILayout.LabelField(conf.Name);
                    using (new EditorGUILayout.VerticalScope())
                    {
                        ConfData toDel = null;
                        var first = true;
                        foreach (var d in conf.Data)
                        {
                            // Items whose byte array is null get no row.
                            if (d.Data == null)
                                continue;
                            using (new EditorGUILayout.HorizontalScope())
                            {
                                if (conf.Type.Type == typeof(string))
                                {
                                    d.Data = UnityBitConverter.GetBytes(EditorGUILayout.TextField(UnityBitConverter.To_string(d.Data, 0, Mathf.FloorToInt(d.Data.Length / 2))));
                                }
                                else if (conf.Type.Type == typeof(int))
                                {
                                    d.Data = UnityBitConverter.GetBytes(EditorGUILayout.IntField(UnityBitConverter.To_int(d.Data, 0)));
                                }
                                else if (conf.Type.Type == typeof(float))
                                {
                                    d.Data = UnityBitConverter.GetBytes(EditorGUILayout.FloatField(UnityBitConverter.To_float(d.Data, 0)));
                                }
                                else if (conf.Type.Type == typeof(bool))
                                {
                                    d.Data = UnityBitConverter.GetBytes(EditorGUILayout.Toggle(UnityBitConverter.To_bool(d.Data, 0)));
                                }

                                // The first drawn item has no remove button, so the UI cannot
                                // shrink an array below one item; each later row gets a minus
                                // button.
                                if (!first)
                                {
                                    if (GUILayout.Button("", new GUIStyle("OL Minus"), GUILayout.Width(25)))
                                    {
                                        toDel = d;
                                    }
                                }
                                else
                                {
                                    first = false;
                                }
                            }
                        }
                        // Removal waits until the loop ends so the array being drawn is not
                        // swapped out mid-iteration. At most one row is removed per pass, and the
                        // file is saved at once.
                        if (toDel != null)
                        {
                            var d2 = conf.Data.ToList();
                            d2.Remove(toDel);
                            conf.Data = d2.ToArray();
                            Save();
                        }
                    }
                }

                using (new EditorGUILayout.HorizontalScope())
                {
                    GUILayout.FlexibleSpace();
                    // Appends a default item of the entry's element type, e.g. 0 for int or an
                    // empty string; entries of any other type get nothing.
                    if (GUILayout.Button("Add value", new GUIStyle("OL Plus")))
                    {
                        if (conf.Type.Type == typeof(string))
                        {
                            conf.Data = conf.Data.Concat(new[] { new ConfData(UnityBitConverter.GetBytes("")) }).ToArray();
                        }
                        else if (conf.Type.Type == typeof(int))
                        {
                            conf.Data = conf.Data.Concat(new[] { new ConfData(UnityBitConverter.GetBytes(0)) }).ToArray();
                        }
                        else if (conf.Type.Type == typeof(float))
                        {
                            conf.Data = conf.Data.Concat(new[] { new ConfData(UnityBitConverter.GetBytes(0f)) }).ToArray();
                        }
                        else if (conf.Type.Type == typeof(bool))
                        {
                            conf.Data = conf.Data.Concat(new[] { new ConfData(UnityBitConverter.GetBytes(false)) }).ToArray();
                        }
                    }
                }
            }
            else
            {
                // Scalar entries read their current value through the public getters, which decode
                // Data and store a default if the key has no items; the field's result is then
                // written into the first item.
                if (conf.Type.Type == typeof(string))
                {
                    conf.Data[0].Data = UnityBitConverter.GetBytes(EditorGUILayout.TextField(conf.Name, GetString(conf.Module, conf.Name)));
                }
                else if (conf.Type.Type == typeof(int))
                {
                    if (conf.EnumLabels != null && conf.EnumLabels.Length > 0)
                    {
                        // With labels present, the stored int is the selected index into
                        // EnumLabels.
                        conf.Data[0].Data = UnityBitConverter.GetBytes(EditorGUILayout.Popup(conf.Name, GetInt(conf.Module, conf.Name), conf.EnumLabels));
                    }
                    else
                    {
                        conf.Data[0].Data = UnityBitConverter.GetBytes(EditorGUILayout.IntField(conf.Name, GetInt(conf.Module, conf.Name)));
                    }
                }
                else if (conf.Type.Type == typeof(float))
                {
                    conf.Data[0].Data = UnityBitConverter.GetBytes(EditorGUILayout.FloatField(conf.Name, GetFloat(conf.Module, conf.Name)));
                }
                else if (conf.Type.Type == typeof(bool))
                {
                    conf.Data[0].Data = UnityBitConverter.GetBytes(EditorGUILayout.Toggle(conf.Name, GetBool(conf.Module, conf.Name)));
                }
            }
        }
    }
}
