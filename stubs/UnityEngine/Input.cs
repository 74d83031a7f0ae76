// Stand-in for Unity's Input and KeyCode (the codes the project names, with Unity's values): the devices' state
// (keys, buttons such as "joystick 1 button 0", axes, joystick names) is set by the host through EngineHost;
// GetKeyDown/GetKeyUp are true during the frame in which the key changed. An axis never set reads 0.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Clear = 12, Return = 13, Pause = 19, Escape = 27,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, F = 102, M = 109, Q = 113, W = 119, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Break = 318, Menu = 319
    }

    public static class Input
    {
        // A key (KeyCode or button name) -> held, and the frame in which it last changed.
        static readonly Dictionary<object, KeyValuePair<bool, int>> s_keys = new Dictionary<object, KeyValuePair<bool, int>>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static string[] s_joysticks = new string[0];

        internal static void SetKey(object key, bool down)
        {
            if (Held(key) != down) s_keys[key] = new KeyValuePair<bool, int>(down, Time.frameCount);
        }

        internal static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

        internal static void SetJoystickNames(string[] names) => s_joysticks = (string[])names.Clone();

        static bool Held(object key) => s_keys.TryGetValue(key, out var k) && k.Key;

        static bool Changed(object key, bool down) => s_keys.TryGetValue(key, out var k) && k.Key == down && k.Value == Time.frameCount;

        public static bool GetKey(KeyCode key) => Held(key);
        public static bool GetKeyDown(KeyCode key) => Changed(key, true);
        public static bool GetKeyUp(KeyCode key) => Changed(key, false);
        /// <summary>
        /// An unknown name simply reads false here, unlike Unity, which throws an ArgumentException
        /// for it.
        /// </summary>
        public static bool GetKeyDown(string name) => Changed(name, true);
        public static bool GetKeyUp(string name) => Changed(name, false);

        /// <summary>
        /// An axis with no definition reads 0 here, unlike Unity, which throws for an axis that is
        /// not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static string[] GetJoystickNames() => (string[])s_joysticks.Clone();
    }
}
