/*
 * Holds static keyboard-layout state and converts keys between layouts. On load, three parallel
 * key lists and a key-to-label dictionary are filled. TranslateKey finds a key's index in the
 * source layout's list and returns the entry at that same index in the target layout's list.
 * TranslateKeyToCurrentLayout targets the stored current layout, which changes only when
 * UpdateLayout calls the GetCurrentKeyboardLayout delegate. Keyboard reads AutoTranslationEnabled
 * and CurrentLayout to decide whether to translate the keys it binds, and GetString gives a short
 * display label for any key.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVLETEC.Wonderland
{
	/// <summary>
	/// Static class used to store keyboard informations.
	/// </summary>
	public static class KeyboardInfos
	{

		/// <summary>
		/// Keyboard layout.
		/// </summary>
		public enum KeyboardLayout
		{
			/// <summary>
			/// QWERTY is the first member (value 0), so it is also default(KeyboardLayout). The
			/// switches in TranslateKey match on members by name, so reordering does not change
			/// translation.
			/// </summary>
			QWERTY,
			AZERTY,
			QWERTZ
		}

		/// <summary>
		/// Initializes the keymaps and key strings on load.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void KeyboardInfosInit()
		{
			// Unity calls this once at load. Until then the maps are the empty lists from their
			// field initializers, so TranslateKey finds no index and returns every key unchanged.
			InitMaps();
			InitKeyStrings();
		}

		/// <summary>
		/// Gets or sets a value indicating whether auto translation is enabled.
		/// </summary>
		/// <value><c>true</c> if auto translation enabled; otherwise, <c>false</c>.</value>
		public static bool AutoTranslationEnabled {get;set;}

		/// <summary>
		/// Stays QWERTY until UpdateLayout runs, so before that, translating from QWERTY to the
		/// current layout returns the key as is.
		/// </summary>
		private static KeyboardLayout _currentLayout = KeyboardLayout.QWERTY;

		/// <summary>
		/// Gets the current layout.
		/// </summary>
		/// <value>The current layout.</value>
		public static KeyboardLayout CurrentLayout
		{ get{ return _currentLayout; } }

		/// <summary>
		/// [REQUIRED] Check current keyboard layout and store it.
		/// </summary>
		public static Func<KeyboardLayout> GetCurrentKeyboardLayout = null;
		/// <summary>
		/// Updates the layout.
		/// </summary>
		/// <returns>The layout.</returns>
		public static KeyboardLayout UpdateLayout()
		{
			// GetCurrentKeyboardLayout starts null and must be assigned before this call, because
			// invoking a null delegate throws NullReferenceException. The result is both stored
			// and returned.
			_currentLayout = GetCurrentKeyboardLayout();
			return _currentLayout;
		}


		/// <summary>
		/// Translate a key from a keyboard layout to the current layout.
		/// </summary>
		/// <returns>The key to current layout.</returns>
		/// <param name="key">Key to translate.</param>
		/// <param name="from">Source key layout.</param>
		public static KeyCode TranslateKeyToCurrentLayout(KeyCode key, KeyboardLayout from)
		{
			return TranslateKey(key, from, CurrentLayout);
		}

		/// <summary>
		/// Translate a key from a keyboard layout to another.
		/// </summary>
		/// <returns>The key.</returns>
		/// <param name="key">Key to translate.</param>
		/// <param name="from">Source key layout.</param>
		/// <param name="to">Destination key layout.</param>
		public static KeyCode TranslateKey(KeyCode key, KeyboardLayout from, KeyboardLayout to)
		{
			// Equal layouts return at once, even for keys that no map contains.
			if(from == to)
				return key;
			// Stays -1 when the key is absent from the source map (F1, for example), which sends
			// control to the final return with the key unchanged.
			int index = -1;

			switch(from)
			{
			case KeyboardLayout.QWERTY:
				// IndexOf returns the first match. Example: QWERTY to AZERTY with KeyCode.M gives
				// index 16 here, and _azertyMap[16] is KeyCode.Comma.
				index = _qwertyMap.IndexOf(key);
				break;
			case KeyboardLayout.AZERTY:
				// Example: AZERTY to QWERTY with KeyCode.A gives index 0, and _qwertyMap[0] is
				// KeyCode.Q.
				index = _azertyMap.IndexOf(key);
				break;
			case KeyboardLayout.QWERTZ:
				index = _qwertzMap.IndexOf(key);
				break;
			}

			if(index >= 0)
			{
				// All three maps hold 17 entries, so any index found in one is valid in the
				// others.
				switch(to)
				{
				case KeyboardLayout.QWERTY:
					return _qwertyMap[index];
				case KeyboardLayout.AZERTY:
					return _azertyMap[index];
				case KeyboardLayout.QWERTZ:
					return _qwertzMap[index];
				}
			}

			// Keys outside the maps, and any layout value not handled by the switches, keep their
			// original code.
			return key;
		}


		/// <summary>
		/// The three lists are parallel: TranslateKey treats entries at the same index as
		/// equivalent. An entry added to one list therefore needs a matching entry at the same
		/// position in the other two, or the mapping shifts for every later index.
		/// </summary>
		static List<KeyCode> _qwertyMap = new List<KeyCode>();
		static List<KeyCode> _azertyMap = new List<KeyCode>();
		static List<KeyCode> _qwertzMap = new List<KeyCode>();

		/// <summary>
		/// Inits the keymaps.
		/// </summary>
		private static void InitMaps()
		{
			// Assignment replaces the empty lists created above. Some keys map to themselves, such
			// as Y at index 4 between QWERTY and AZERTY, and Equals at index 7 between the same
			// two.
			_qwertyMap = new KeyCode[]{
				KeyCode.Q,
				KeyCode.A,
				KeyCode.Z,
				KeyCode.W,
				KeyCode.Y,
				KeyCode.BackQuote,
				KeyCode.Minus,
				KeyCode.Equals,
				KeyCode.RightBracket,
				KeyCode.LeftBracket,
				KeyCode.Backslash,
				KeyCode.Quote,
				KeyCode.Semicolon,
				KeyCode.Slash,
				KeyCode.Period,
				KeyCode.Comma,
				KeyCode.M,
			}.ToList();

			_azertyMap = new KeyCode[]
			{
				KeyCode.A,
				KeyCode.Q,
				KeyCode.W,
				KeyCode.Z,
				KeyCode.Y,
				KeyCode.Quote,
				KeyCode.LeftBracket,
				KeyCode.Equals,
				KeyCode.Semicolon,
				KeyCode.RightBracket,
				KeyCode.Backslash,
				KeyCode.BackQuote,
				KeyCode.M,
				KeyCode.Minus,
				KeyCode.Slash,
				KeyCode.Period,
				KeyCode.Comma
			}.ToList();

			// Example: QWERTY KeyCode.Z sits at index 2, so it translates to KeyCode.Y here, and
			// QWERTZ Y translates back to QWERTY Z.
			_qwertzMap = new KeyCode[]
			{
				KeyCode.Q,
				KeyCode.A,
				KeyCode.Y,
				KeyCode.W,
				KeyCode.Z,
				KeyCode.Backslash,
				KeyCode.LeftBracket,
				KeyCode.RightBracket,
				KeyCode.Equals,
				KeyCode.Semicolon,
				KeyCode.Slash,
				KeyCode.Quote,
				KeyCode.BackQuote,
				KeyCode.Minus,
				KeyCode.Period,
				KeyCode.Comma,
				KeyCode.M
			}.ToList();
		}

		/// <summary>
		/// Get the string that represent the key.
		/// </summary>
		/// <param name="key">Key.</param>
		public static string GetString(KeyCode key)
		{
			// Keys without a label fall back to the enum member name, so KeyCode.A gives "A".
			// Before InitKeyStrings runs, every key uses this fallback.
			return _ksDict.ContainsKey(key) ? _ksDict[key] : key.ToString();
		}

		/// <summary>
		/// Filled only by InitKeyStrings.
		/// </summary>
		private static Dictionary<KeyCode, string> _ksDict = new Dictionary<KeyCode, string>();

		/// <summary>
		/// Initializes the key strings.
		/// </summary>
		private static void InitKeyStrings()
		{
			// The indexer assignment overwrites an existing entry instead of throwing, so a
			// repeated key simply takes its last label.
			_ksDict[KeyCode.Alpha0] = "0";
			_ksDict[KeyCode.Alpha1] = "1";
			_ksDict[KeyCode.Alpha2] = "2";
			_ksDict[KeyCode.Alpha3] = "3";
			_ksDict[KeyCode.Alpha4] = "4";
			_ksDict[KeyCode.Alpha5] = "5";
			_ksDict[KeyCode.Alpha6] = "6";
			_ksDict[KeyCode.Alpha7] = "7";
			_ksDict[KeyCode.Alpha8] = "8";
			_ksDict[KeyCode.Alpha9] = "9";
			_ksDict[KeyCode.AltGr] = "AltGr";
			_ksDict[KeyCode.Ampersand] = "&";
			_ksDict[KeyCode.Asterisk] = "*";
			_ksDict[KeyCode.At] = "@";
			_ksDict[KeyCode.BackQuote] = "`";
			_ksDict[KeyCode.Backslash] = "\\";
			_ksDict[KeyCode.Backspace] = "⬅";
			_ksDict[KeyCode.Break] = "Break";
			_ksDict[KeyCode.CapsLock] = "CapsLk";
			_ksDict[KeyCode.Caret] = "^";
			_ksDict[KeyCode.Clear] = "Clear";
			_ksDict[KeyCode.Colon] = ":";
			_ksDict[KeyCode.Comma] = ",";
			_ksDict[KeyCode.Delete] = "Del";
			_ksDict[KeyCode.Dollar] = "$";
			_ksDict[KeyCode.DoubleQuote] = "\"";
			_ksDict[KeyCode.DownArrow] = "↓";
			_ksDict[KeyCode.End] = "End";
			_ksDict[KeyCode.Equals] = "=";
			_ksDict[KeyCode.Escape] = "Esc";
			_ksDict[KeyCode.Exclaim] = "!";
			_ksDict[KeyCode.F] = "F";
			_ksDict[KeyCode.F1] = "F1";
			_ksDict[KeyCode.F10] = "F10";
			_ksDict[KeyCode.F11] = "F11";
			_ksDict[KeyCode.F12] = "F12";
			_ksDict[KeyCode.F13] = "F13";
			_ksDict[KeyCode.F14] = "F14";
			_ksDict[KeyCode.F15] = "F15";
			_ksDict[KeyCode.F2] = "F2";
			_ksDict[KeyCode.F3] = "F3";
			_ksDict[KeyCode.F4] = "F4";
			_ksDict[KeyCode.F5] = "F5";
			_ksDict[KeyCode.F6] = "F6";
			_ksDict[KeyCode.F7] = "F7";
			_ksDict[KeyCode.F8] = "F8";
			_ksDict[KeyCode.F9] = "F9";
			_ksDict[KeyCode.Greater] = ">";
			_ksDict[KeyCode.Hash] = "#";
			_ksDict[KeyCode.Help] = "Help";
			_ksDict[KeyCode.Home] = "Home";
			_ksDict[KeyCode.Insert] = "Ins";
			_ksDict[KeyCode.Keypad0] = "[0]";
			_ksDict[KeyCode.Keypad1] = "[1]";
			_ksDict[KeyCode.Keypad2] = "[2]";
			_ksDict[KeyCode.Keypad3] = "[3]";
			_ksDict[KeyCode.Keypad4] = "[4]";
			_ksDict[KeyCode.Keypad5] = "[5]";
			_ksDict[KeyCode.Keypad6] = "[6]";
			_ksDict[KeyCode.Keypad7] = "[7]";
			_ksDict[KeyCode.Keypad8] = "[8]";
			_ksDict[KeyCode.Keypad9] = "[9]";
			_ksDict[KeyCode.KeypadDivide] = "[/]";
			_ksDict[KeyCode.KeypadEnter] = "LEnt";
			_ksDict[KeyCode.KeypadEquals] = "[=]";
			_ksDict[KeyCode.KeypadMinus] = "[-]";
			_ksDict[KeyCode.KeypadMultiply] = "[*]";
			_ksDict[KeyCode.KeypadPeriod] = "[.]";
			_ksDict[KeyCode.KeypadPlus] = "[+]";
			_ksDict[KeyCode.LeftAlt] = "LAlt";
			_ksDict[KeyCode.LeftApple] = "LApl";
			_ksDict[KeyCode.LeftArrow] = "←";
			_ksDict[KeyCode.LeftBracket] = "[";
			_ksDict[KeyCode.LeftCommand] = "LCmd";
			_ksDict[KeyCode.LeftControl] = "LCtrl";
			_ksDict[KeyCode.LeftCurlyBracket] = "{";
			_ksDict[KeyCode.LeftParen] = "(";
			_ksDict[KeyCode.LeftShift] = "LShift";
			_ksDict[KeyCode.LeftWindows] = "LWin";
			_ksDict[KeyCode.Less] = "<";
			_ksDict[KeyCode.Menu] = "Menu";
			_ksDict[KeyCode.Minus] = "-";
			_ksDict[KeyCode.Numlock] = "NumLck";
			_ksDict[KeyCode.PageDown] = "PageD";
			_ksDict[KeyCode.PageUp] = "PageU";
			_ksDict[KeyCode.Pause] = "Pause";
			_ksDict[KeyCode.Percent] = "%";
			_ksDict[KeyCode.Period] = ".";
			_ksDict[KeyCode.Pipe] = "|";
			_ksDict[KeyCode.Plus] = "+";
			_ksDict[KeyCode.Question] = "?";
			_ksDict[KeyCode.Quote] = "'";
			_ksDict[KeyCode.Return] = "Ret";
			_ksDict[KeyCode.RightAlt] = "RAlt";
			_ksDict[KeyCode.RightApple] = "RApl";
			_ksDict[KeyCode.RightArrow] = "→";
			_ksDict[KeyCode.RightBracket] = "]";
			_ksDict[KeyCode.RightCommand] = "RCmd";
			_ksDict[KeyCode.RightControl] = "RCtrl";
			_ksDict[KeyCode.RightCurlyBracket] = "}";
			_ksDict[KeyCode.RightParen] = ")";
			_ksDict[KeyCode.RightShift] = "RShift";
			_ksDict[KeyCode.RightWindows] = "RWin";
			_ksDict[KeyCode.Semicolon] = ";";
			_ksDict[KeyCode.Slash] = "/";
			_ksDict[KeyCode.Tilde] = "~";
			_ksDict[KeyCode.Underscore] = "_";
			_ksDict[KeyCode.UpArrow] = "↑";
		}

	}

}
