/*
 * Editor window that lists every entry in Logpad.Objects with Unity's immediate-mode GUI. OnGUI
 * groups the entries by Section, sorts the groups by key and passes each to DrawSection, which
 * sorts by Title and calls DrawObject for each entry. DrawObject picks a renderer from the entry's
 * Type: Action entries get Execute and Remove buttons, time lists become a bar graph, dictionaries
 * and collections become foldable lists, and anything else is shown through ToString. The foldable
 * lists share one FadeGroupContainerWeakList that OnGUI creates on its first call. Update forces a
 * repaint on every 31st editor update so that live values keep refreshing.
 */
using UnityEngine;
using UnityEditor;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace EVLETEC.Wonderland
{
    public class LogpadWindow : EditorWindow
    {
        /// <summary>
        /// Adds the window under the Wonderland menu; GetWindow focuses an open instance or creates
        /// one, and the minimum size is applied to whichever it returns.
        /// </summary>
        [MenuItem("Wonderland/Logpad")]
        public static void ShowWindow()
        {
            EditorWindow window = GetWindow(typeof(LogpadWindow));
            window.minSize = new Vector2(200f, 200f);
        }
        public void Awake()
        {
            // Sets the label shown on the window's tab.
            titleContent = new GUIContent("Logpad");
        }
        /// <summary>
        /// Kept across OnGUI calls because ScrollViewScope only reports the new position, which is
        /// written back at the end of OnGUI.
        /// </summary>
        private Vector2 _scrollPosition = Vector2.zero;
        /// <summary>
        /// Counts Update calls toward the next forced repaint; it is reset to zero on each repaint.
        /// </summary>
        private float _frameCount = 0f;
        /// <summary>
        /// Stays null until the first OnGUI call, and DrawTimeList, DrawArray and DrawDictionary
        /// all use it, so those methods must only run from OnGUI.
        /// </summary>
        private FadeGroupContainerWeakList _fgcwl;
        public void OnGUI()
        {
            if (_fgcwl == null)
                _fgcwl = new FadeGroupContainerWeakList(this);

            using (EditorGUILayout.ScrollViewScope scope = new EditorGUILayout.ScrollViewScope(_scrollPosition))
            {
                bool first = true;
                // Groups are ordered by section name with the default string comparer, so every
                // section keeps the same position from frame to frame.
                var results = Logpad.Objects.GroupBy(info => info.Section).OrderBy(g => g.Key);
                foreach (var group in results)
                {
                    // Only the first group gets the full-background scope, so the flag is cleared
                    // right after the first call.
                    DrawSection(group, first);
                    first = false;
                }
                _scrollPosition = scope.scrollPosition;
            }
        }
        /// <summary>
        /// Opens a body scope, draws the section label, then draws each entry followed by a
        /// separator. The first section uses WonderlandBodyScope with the scroll position, and
        /// later sections use WonderlandSecondaryBodyScope. The scope is disposed by hand at the
        /// end, which must happen for the layout groups it opened to close.
        /// </summary>
        private void DrawSection(IGrouping<string, Logpad.LogInfo> group, bool first = false)
        {
            GUI.Scope scope;

            if (first)
                scope = new WonderlandBodyScope("Wonderland_bgfull", true, _scrollPosition);
            else
                scope = new WonderlandSecondaryBodyScope();

            // draw section label
            EditorGUILayout.LabelField(group.Key.Length > 0 ? group.Key : "Unknown", EditorStyles.centeredGreyMiniLabel);
            EditorGUILayout.Space();

            // draw each object alphabetised
            var sorted = group.OrderBy(g => g.Title);
            foreach (var info in sorted)
            {
                DrawObject(info);
                EditorGUILayout.Separator();
            }
            scope.Dispose();
        }
        /// <summary>
        /// Draws the title in a 150-pixel column, tinted by GetColor for the entry's type.
        /// GUI.color is reset to white afterwards, or every later control in the window would keep
        /// the tint.
        /// </summary>
        private void DrawObjectLabel(Logpad.LogInfo info)
        {
            GUI.color = GetColor(info.Type);
            
            // draw the label
            EditorGUILayout.LabelField(info.Title, EditorStyles.whiteBoldLabel, GUILayout.Width(150f));

            GUI.color = Color.white;
            
        }
        /// <summary>
        /// Draws one row for an entry: the label, then a value renderer chosen by type while the
        /// referenced object is still alive, or a "null" marker and the last known text once it is
        /// gone.
        /// </summary>
        private void DrawObject(Logpad.LogInfo info)
        {
            // draw within a horizontal group
            using (EditorGUILayout.HorizontalScope hs = new EditorGUILayout.HorizontalScope())
            {
                DrawObjectLabel(info);
                // component of Logpad remains
                if (info.Object.IsAlive)
                {
                    // The test is exact type equality, so only a plain Action gets the Execute and
                    // Remove buttons, and other delegate types fall through to the ToString
                    // branch.
                    if (info.Type == typeof(Action))
                    {
                        if (GUILayout.Button("Execute"))
                        {
                            (info.Object.Target as Action)();
                        }
                        if (GUILayout.Button("Remove"))
                        {
                            // The key is "Section.Title", or the title alone when the section is
                            // empty; for example, section "AI" with title "Jump" gives "AI.Jump".
                            Logpad.Remove((string.IsNullOrEmpty(info.Section) ? "" : info.Section + ".") + info.Title);
                        }
                    }
                    else if (info.Type == typeof(List<Logpad.TimeInfo>))
                        DrawTimeList(info);
                    else if (typeof(IDictionary).IsAssignableFrom(info.Type))
                        DrawDictionary(info);
                    else if (typeof(ICollection).IsAssignableFrom(info.Type))
                        DrawArray(info);
                    else
                    {
                        EditorGUILayout.LabelField("", EditorStyles.whiteLabel, GUILayout.Width(0f));
                        // split string with \n
                        info.LastStrValue = info.Object.Target.ToString();
                        using (EditorGUILayout.VerticalScope vs = new EditorGUILayout.VerticalScope())
                        {
                            // Multi-line values are drawn as one label per line, because a single
                            // label shows only one line.
                            string[] strs = info.LastStrValue.Split('\n');
                            if (strs.Length > 1)
                            {
                                for (int i = 0; i < strs.Length; ++i)
                                {
                                    EditorGUILayout.LabelField(strs[i]);
                                }
                            }
                            else
                            {
                                EditorGUILayout.LabelField(strs[0]);
                            }
                        }

                    }
                }
                else
                {
                    // Once the weak reference is dead, a cyan "null" marks the entry and the
                    // cached text is drawn in grey below it.
                    GUI.color = Color.cyan;
                    EditorGUILayout.LabelField("null", EditorStyles.whiteLabel, GUILayout.Width(30f));
                    GUI.color = Color.white;
                    if (!string.IsNullOrEmpty(info.LastStrValue))
                    {
                        GUI.color = Color.grey;
                        using (EditorGUILayout.VerticalScope vs = new EditorGUILayout.VerticalScope())
                        { 
                            string[] strs = info.LastStrValue.Split('\n');
                            if (strs.Length > 1)
                            {
                                for (int i = 0; i < strs.Length; ++i)
                                {
                                    EditorGUILayout.LabelField(strs[i], EditorStyles.whiteLabel);
                                }
                            }
                            else
                            {
                                EditorGUILayout.LabelField(strs[0], EditorStyles.whiteLabel);
                            }
                        }

                        GUI.color = Color.white;
                    }
                    else
                    {
                        // An empty label keeps the row's height when no value was ever cached.
                        EditorGUILayout.LabelField("");
                    }
                }
            }
        }

        /// <summary>
        /// Formats a duration and drops leading units that are zero, padding the units that follow.
        /// For example, 1 minute 5 seconds 30 ms gives "1m 05s 030ms", 250 ms gives "250ms", and 2
        /// h 0 m 3 s 4 ms gives "2h 00m 03s 004ms". Only the Hours component (0–23) is used, so
        /// whole days are not shown.
        /// </summary>
        private string TimespanToString(TimeSpan ts)
        {
            string h = ts.Hours.ToString();
            string m = ts.Minutes.ToString();
            string s = ts.Seconds.ToString();
            string ms = ts.Milliseconds.ToString();

            while (m.Length < 2)
                m = "0" + m;

            while (s.Length < 2)
                s = "0" + s;

            while (ms.Length < 3)
                ms = "0" + ms;

            h += "h ";
            m += "m ";
            s += "s ";
            ms += "ms";

            // A unit appears when it or any larger unit is non-zero, and milliseconds always
            // appear.
            string finalStr =
                (ts.Hours   > 0 ? h  : "") +
                (ts.Minutes > 0 || ts.Hours   > 0 ? m  : "") +
                (ts.Seconds > 0 || ts.Minutes > 0 || ts.Hours > 0 ? s  : "") +
                ms;

            return finalStr;
        }

        /// <summary>
        /// Draws a list of time stamps as a bar graph, one row per interval between consecutive
        /// stamps, with Play/Pause and Clear buttons. With fewer than two stamps there is no
        /// interval yet, so only "waiting..." and, if stopped, a Play button are shown.
        /// </summary>
        private void DrawTimeList(Logpad.LogInfo info)
        {
            List<Logpad.TimeInfo> list = info.Object.Target as List<Logpad.TimeInfo>;
            if (list.Count < 2)
            {
                EditorGUILayout.LabelField("waiting...");

                if (!info.IsPlaying)
                {
                    if (GUILayout.Button("Play"))
                    {
                        Logpad.Play(info.Section + "." + info.Title);
                    }
                }
                return;
            }

            List<TimeSpan> ts = list.Select(ti => ti.Time).ToList();
            List<string> labels = list.Select(ti => ti.Label).ToList();
            List<Color> colors = list.Select(ti => ti.Color).ToList();
            // While both the application and this timer are playing, the end point is the current
            // timestamp, so the last interval grows live; otherwise it is the final stamp.
            TimeSpan last = Application.isPlaying && info.IsPlaying ? TimeUtils.GetMilleniumTimestamp() : ts[ts.Count - 1];
            TimeSpan totalTime = last - ts[0];

            float boxWidth = 100f;
            // Widest row is the window width minus 30 pixels.
            float width = position.width - 30f;

            // When stopped, the final stamp only closes the previous interval and gets no row of
            // its own. With stamps at 0, 100 and 250 ms, the rows are 0→100 and 100→250, and the
            // total is 250 ms.
            if (!info.IsPlaying)
            {
                ts.RemoveAt(ts.Count - 1);
                labels.RemoveAt(labels.Count - 1);
                colors.RemoveAt(colors.Count - 1);
            }

            // Both styles use the white texture so that GUI.backgroundColor decides the colour of
            // the boxes drawn with them.
            GUIStyle bgStyle = new GUIStyle();
            bgStyle.normal.background = Texture2D.whiteTexture;
            GUIStyle normalStyle = new GUIStyle();
            normalStyle.hover.background = Texture2D.whiteTexture;

            using (new GUILayout.VerticalScope())
            {
                using (new GUILayout.HorizontalScope())
                {
                    if (info.IsPlaying)
                    {
                        if (GUILayout.Button("Pause"))
                        {
                            Logpad.Pause(info.Section + "." + info.Title);
                        }
                    }
                    else
                    {
                        if (GUILayout.Button("Play"))
                        {
                            Logpad.Play(info.Section + "." + info.Title);
                        }
                    }
                    if (GUILayout.Button("Clear"))
                    {
                        Logpad.TimeClear(info.Section + "." + info.Title);
                    }
                }
                // The foldout is keyed by the list object itself, and its header shows the total
                // span.
                using (FadeGroupScope scope = _fgcwl.GetScope(list, "times " + TimespanToString(totalTime)))
                {
                    if (scope.Visible)
                    {
                        using (new GUILayout.VerticalScope())
                        {
                            for (int i = 0; i < ts.Count; ++i)
                            {
                                // The last row runs to the end point computed above, and every
                                // other row runs to the next stamp.
                                TimeSpan nextTime = i == ts.Count - 1 ? last : ts[i + 1];

                                // draw each timespan in a graph
                                Rect r = GUILayoutUtility.GetRect(100f, width, 20, 20);
                                GUI.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0.2f);
                                GUI.Box(r, "", normalStyle);
                                GUI.backgroundColor = Color.white;
                                // The row label uses the stamp's colour darkened to 70 percent,
                                // keeping its alpha.
                                GUI.color = new Color(colors[i].r * 0.7f, colors[i].g * 0.7f, colors[i].b * 0.7f, colors[i].a);
                                GUI.Label(new Rect(r.x, r.y, boxWidth - 10, r.height), labels[i], EditorStyles.whiteLabel);
                                GUI.color = Color.white;
                                // The bar starts after the 100-pixel label column, at a point
                                // proportional to the stamp's offset from the first stamp. With a
                                // 500-pixel row and a 250 ms total, a stamp at 100 ms starts at
                                // r.x + 100 + 0.4 × 400 = r.x + 260, and a 150 ms interval gets a
                                // bar 240 pixels wide.
                                float graphX = boxWidth + r.x + (float)((ts[i].TotalMilliseconds - ts[0].TotalMilliseconds) / totalTime.TotalMilliseconds) * (r.width - boxWidth);
                                TimeSpan diff = nextTime - ts[i];
                                float graphWidth = (float)(diff.TotalMilliseconds / totalTime.TotalMilliseconds) * (r.width - boxWidth);
                                GUI.backgroundColor = new Color(colors[i].r, colors[i].g, colors[i].b, colors[i].a * 0.4f);
                                GUI.Box(new Rect(graphX, r.y, graphWidth, r.height), "", bgStyle);
                                GUI.backgroundColor = Color.white;

                                GUI.color = Color.grey;
                                // The interval's duration is written in grey just right of the
                                // label column, over the bar.
                                GUI.Label(new Rect(r.x + 110f, r.y, r.width - boxWidth, r.height), TimespanToString(diff), EditorStyles.whiteMiniLabel);
                                GUI.color = Color.white;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists each element of a non-dictionary collection with its index in a foldout; null
        /// elements are shown as "null".
        /// </summary>
        private void DrawArray(Logpad.LogInfo info)
        {
            ICollection ar = info.Object.Target as ICollection;

            using (FadeGroupScope scope = _fgcwl.GetScope(ar, "Array[" + ar.Count + "]"))
            {
                if (scope.Visible)
                {
                    int i = 0;
                    foreach (var item in ar)
                    {
                        using (new EditorGUILayout.HorizontalScope())
                        {
                            GUI.color = Color.grey;
                            EditorGUILayout.LabelField(i.ToString(), EditorStyles.whiteMiniLabel, GUILayout.Width(20f));
                            GUI.color = Color.white;
                            EditorGUILayout.LabelField((item ?? "null").ToString());
                        }
                        ++i;
                    }
                }
            }
        }

        /// <summary>
        /// Lists dictionary entries as "key : value" rows inside a foldout. Keys and values are
        /// copied into separate string lists and paired by position, so this relies on Keys and
        /// Values enumerating in the same order.
        /// </summary>
        private void DrawDictionary(Logpad.LogInfo info)
        {
            IDictionary dic = info.Object.Target as IDictionary;
            using (FadeGroupScope scope = _fgcwl.GetScope(dic, "Dictionary[" + dic.Count + "]"))
            {
                if (scope.Visible)
                {
                    List<string> keys = new List<string>();
                    List<string> values = new List<string>();
                    foreach (var key in dic.Keys)
                    {
                        keys.Add(key.ToString());
                    }
                    foreach (var value in dic.Values)
                    {
                        values.Add((value ?? "null").ToString());
                    }

                    for (int i = 0; i < dic.Count; ++i)
                    {
                        using (new EditorGUILayout.HorizontalScope())
                        {
                            GUI.color = Color.grey;
                            EditorGUILayout.LabelField(i.ToString(), EditorStyles.whiteMiniLabel, GUILayout.Width(15f));
                            GUI.color = Color.white;
                            EditorGUILayout.LabelField(keys[i] + " : " + values[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a value type to the tint used for its label. Primitives and Unity structs are
        /// matched by exact type; dictionaries and then other collections are matched by interface,
        /// in that order, since a dictionary is also a collection. Every other type gets white. The
        /// integer types are shades of blue, and the unsigned ones lean toward purple.
        /// </summary>
        private Color GetColor(Type type)
        {
            if (type == typeof(bool))
                return new Color(0.8f, 0.8f, 0f);

            if (type == typeof(byte))
                return new Color(0.45f, 0.45f, 1f);
            if (type == typeof(char))
                return new Color(1f, 0.5f, 0.5f);
            if (type == typeof(short))
                return new Color(0.3f, 0.3f, 1f);
            if (type == typeof(int))
                return new Color(0.15f, 0.15f, 1f);
            if (type == typeof(long))
                return new Color(0f, 0f, 1f);

            if (type == typeof(ushort))
                return new Color(0.5f, 0.3f, 1f);
            if (type == typeof(uint))
                return new Color(0.35f, 0.15f, 1f);
            if (type == typeof(ulong))
                return new Color(0.2f, 0f, 1f);

            if (type == typeof(float))
                return new Color(0.15f, 0.35f, 1f);
            if (type == typeof(double))
                return new Color(0f, 0.2f, 1f);

            if (type == typeof(string))
                return new Color(1f, 0f, 0f);

            if (type == typeof(Vector2))
                return new Color(0f, 0.8f, 0f);
            if (type == typeof(Vector3))
                return new Color(0f, 0.8f, 0.8f);
            if (type == typeof(Quaternion))
                return new Color(0.8f, 0f, 0.8f);
            if (type == typeof(Color))
                return new Color(0.8f, 0.2f, 0.5f);

            if (typeof(IDictionary).IsAssignableFrom(type))
                return new Color(0.3f, 0.8f, 0.1f);
            if (typeof(ICollection).IsAssignableFrom(type))
                return new Color(0.5f, 0.2f, 0.8f);

            return Color.white;
        }

        private void Update()
        {
            // The counter first exceeds 30 on the 31st call after a reset, so Repaint runs once
            // per 31 Update calls.
            if (++_frameCount > 30f)
            {
                _frameCount = 0f;
                Repaint();
            }
        }
    }
}
