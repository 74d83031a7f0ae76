/*
 * Shared GUIStyle instances and small helpers for the Wonderland editor UI. Most styles are copied
 * by name from built-in editor skin styles in static field initializers, then the static
 * constructor overrides their margins, padding and sizes; C# runs those initializers before the
 * constructor body, so every copy exists by the time it is edited. The three icon styles load
 * their textures on first read and load them again whenever the background is null. The class also
 * builds resized tab icons and compares GUILayoutOption values through reflection, caching the
 * field lookups.
 */
using UnityEngine;
using System.Reflection;

namespace EVLETEC.Wonderland
{

    public static class Style
    {
        /// <summary>
        /// Each style is constructed from a built-in editor skin style by name, so it starts as a
        /// copy of that style before the static constructor adjusts it.
        /// </summary>
        public static readonly GUIStyle WonderlandBody = new GUIStyle("ShurikenModuleBg");
        public static readonly GUIStyle WonderlandBodyContent = new GUIStyle("ShurikenModuleBg");
        public static readonly GUIStyle Container = new GUIStyle("ShurikenEffectBg");
        public static readonly GUIStyle Content = new GUIStyle("ShurikenModuleBg");
        public static readonly GUIStyle ListContainer = new GUIStyle("ShurikenModuleBg");

        /// <summary>
        /// Edge length in pixels of tab icons; TabTitle's content offset and CreateTabIcon both
        /// depend on it.
        /// </summary>
        private static readonly int _tabTitleIconSize = 18;
        public static readonly GUIStyle TabTitle = new GUIStyle("ShurikenEmitterTitle");
        public static readonly GUIStyle TabContainer = new GUIStyle("ShurikenEffectBg");
        public static readonly GUIStyle TabContent = new GUIStyle("ShurikenModuleBg");
        public static readonly GUIStyle Drop = new GUIStyle("IN DropDown");
        public static readonly GUIStyle Picker = new GUIStyle("ColorPicker2DThumb");
        
        private static readonly GUIStyle _UDarrows = new GUIStyle();
        public static GUIStyle UDarrows
        {
            get
            {
                // The null background serves as the "not yet loaded" test, so the embedded icons
                // are fetched on the first read. Only this style also sets a hover texture.
                if (_UDarrows.normal.background == null)
                {
                    _UDarrows.normal.background = TextureUtility.GetEmbeddedIcon("Wonderland_UDarrows");
                    _UDarrows.hover.background = TextureUtility.GetEmbeddedIcon("Wonderland_UDarrowsHover");
                }
                return _UDarrows;
            }
        }
        
        private static readonly GUIStyle _Eye = new GUIStyle();
        public static GUIStyle Eye
        {
            get
            {
                if (_Eye.normal.background == null)
                {
                    _Eye.normal.background = TextureUtility.GetEmbeddedIcon("Wonderland_Eye");
                }
                return _Eye;
            }
        }
        
        private static readonly GUIStyle _EyeClosed = new GUIStyle();
        public static GUIStyle EyeClosed
        {
            get
            {
                if (_EyeClosed.normal.background == null)
                {
                    _EyeClosed.normal.background = TextureUtility.GetEmbeddedIcon("Wonderland_EyeClosed");
                }
                return _EyeClosed;
            }
        }
        
        static Style()
        {
            WonderlandBody.margin = new RectOffset(0, 0, 0, 0);
            WonderlandBody.padding = new RectOffset(0, 0, 2, 0);
            WonderlandBody.stretchHeight = false;

            WonderlandBodyContent.margin = new RectOffset(4,4,4,4);
            WonderlandBodyContent.padding = new RectOffset(0,0,0,0);
            WonderlandBodyContent.stretchHeight = false;

            Container.margin = new RectOffset();
            Container.padding = new RectOffset(1, 1, 1, 1);
            Container.stretchHeight = false;

            Content.margin = new RectOffset();
            Content.padding = new RectOffset(3, 3, 3, 3);
            Content.stretchHeight = false;

            ListContainer.margin = new RectOffset();
            ListContainer.padding = new RectOffset(0, 12, 0, 0);
            ListContainer.stretchHeight = false;

            TabTitle.margin = new RectOffset(0, 0, 0, 0);
            TabTitle.padding = new RectOffset(0, 0, 0, 0);
            TabTitle.stretchHeight = false;
            TabTitle.fontSize = 13;
            // Shifts the title text left by the icon size plus 7 pixels (25 in all) and down by 8
            // from the skin's own offset.
            TabTitle.contentOffset = new Vector2(TabTitle.contentOffset.x - _tabTitleIconSize - 7f, TabTitle.contentOffset.y + 8f);

            TabContainer.margin = new RectOffset();
            TabContainer.padding = new RectOffset(1, 1, 1, 1);
            TabContainer.stretchHeight = false;

            TabContent.margin = new RectOffset(0, 0, 0, 0);
            TabContent.padding = new RectOffset(2, 2, 2, 2);
            TabContent.stretchHeight = false;

            _UDarrows.margin = new RectOffset(0, 0, 0, 0);
            _UDarrows.padding = new RectOffset(1, 1, 0, 0);
            _UDarrows.imagePosition = ImagePosition.ImageOnly;
            // Fixed at 5 × 15 pixels, so the arrows keep that size whatever layout they sit in.
            _UDarrows.fixedWidth = 5f;
            _UDarrows.fixedHeight = 15f;

            _Eye.margin = new RectOffset(0, 0, 0, 0);
            _Eye.padding = new RectOffset(1, 1, 0, 0);
            _Eye.imagePosition = ImagePosition.ImageOnly;
            _Eye.fixedWidth = 16f;

            _EyeClosed.margin = new RectOffset(0, 0, 0, 0);
            _EyeClosed.padding = new RectOffset(1, 1, 0, 0);
            _EyeClosed.imagePosition = ImagePosition.ImageOnly;
            _EyeClosed.fixedWidth = 16f;
        }

        /// <summary>
        /// Draws a button with the built-in "ol_plus" icon next to the text; a tooltip is attached
        /// only when one is given.
        /// </summary>
        public static bool ButtonPlus(string text, string tooltip = "")
        {
            if (!string.IsNullOrEmpty(tooltip))
            {
                return GUILayout.Button(new GUIContent(text, TextureUtility.GetBuiltInTexture("ol_plus"), tooltip));
            }
            return GUILayout.Button(new GUIContent(text, TextureUtility.GetBuiltInTexture("ol_plus")));
        }

        public static class Colors
        {
            public static readonly Color Gold = new Color(0.72f, 0.62f, 0.30f);
        }
        
        /// <summary>
        /// Resamples an icon to 18 × 18 pixels by nearest neighbour, using integer division to map
        /// each target pixel to a source pixel. For example, from a 64-pixel source, target x = 17
        /// maps to 17 × 64 / 18 = 60. GetPixel needs a readable source texture. A null input
        /// returns a new, unfilled 18 × 18 texture.
        /// </summary>
        public static Texture2D CreateTabIcon(Texture2D iconRef)
        {
            if (iconRef != null)
            {
                Texture2D newTex = new Texture2D(_tabTitleIconSize, _tabTitleIconSize);
                for (int x = 0; x < _tabTitleIconSize; ++x)
                {
                    for (int y = 0; y < _tabTitleIconSize; ++y)
                    {
                        newTex.SetPixel(x, y, iconRef.GetPixel(x * iconRef.width / _tabTitleIconSize, y * iconRef.height / _tabTitleIconSize));
                    }
                }
                // Apply uploads the SetPixel changes; without it the texture would be drawn with
                // its old contents.
                newTex.Apply();
                iconRef = newTex;
            }
            else
            {
                iconRef = new Texture2D(_tabTitleIconSize, _tabTitleIconSize);
            }
            return iconRef;
        }

        // reflection initializers
        static FieldInfo _gloTypeField = null;
        /// <summary>
        /// Both fields are always set together, so checking one of them is enough to know the
        /// lookups are done.
        /// </summary>
        static FieldInfo _gloValueField = null;
        
        /// <summary>
        ///     GUILayoutOptions current implementation doesn't overload the Equals
        /// so to resolve ourselve we need to compare the GUILayoutOption contained element manually.
        /// </summary>
        /// <param name="a">GUILayoutOption a</param>
        /// <param name="b">GUILayoutOption b</param>
        /// <returns></returns>
        public static bool GUILayoutOptionEquals(GUILayoutOption a, GUILayoutOption b)
        {
            if (_gloTypeField == null) // init reflection
            {
                _gloTypeField = typeof(GUILayoutOption).GetField("type", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                _gloValueField = typeof(GUILayoutOption).GetField("value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            // The boxed values are compared with Equals, so two separately created Width(10f)
            // options count as equal, while two options of different kinds never match, whatever
            // their values.
            if (!_gloTypeField.GetValue(a).Equals(_gloTypeField.GetValue(b))) // check type, e.g: GUILayout.Width() - GUI.Width()
                return false;
            return _gloValueField.GetValue(a).Equals(_gloValueField.GetValue(b)); // return the value, e.g: GUILayout.Width(10f) - GUILayout.Width(10f)
        }
    }
}
