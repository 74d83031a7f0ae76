using System;
using System.Collections.Generic;
using System.Linq;

namespace EVLETEC.Wonderland
{
	/// <summary>
	/// This class manages the input of the keyboard.
	/// </summary>
	public class Keyboard : IController<UnityEngine.KeyCode>
	{
		// An unique ID associated to the instance calling the class
		private int _uid = -1;
		private int _id = -1;
		public int GetUid ()
		{
			return _uid;
		}

		public KeyboardInfos.KeyboardLayout KeyboardLayoutReference;

		/// <summary>
		/// Maps each key actually listened for to the key the caller bound, so events report the
		/// bound key. Null when no translation is active.
		/// </summary>
		protected Dictionary<UnityEngine.KeyCode, UnityEngine.KeyCode> _translates;
		public void RefreshKeyBridge(List<UnityEngine.KeyCode> keyList)
		{
			// This clears pressed states too, so a key held during the refresh fires no release.
			_keys.Clear();
			Keys(keyList.ToArray());
		}

		// Representation of controls on the keyboard
		protected UnityEngine.KeyCode _up = UnityEngine.KeyCode.UpArrow, _down = UnityEngine.KeyCode.DownArrow, _left = UnityEngine.KeyCode.LeftArrow, _right = UnityEngine.KeyCode.RightArrow;
		// _keys : Pressed or not keys
		protected Dictionary<UnityEngine.KeyCode, bool> _keys = new Dictionary<UnityEngine.KeyCode, bool>();

		// Internal events (private value assigned to the public QA)
		private System.Action<UnityEngine.KeyCode> _onButtonPressed = (UnityEngine.KeyCode x) => {};
		private System.Action<UnityEngine.KeyCode> _onButtonRelease = (UnityEngine.KeyCode x) => {};

		// Public events ambiguation
		public event System.Action<UnityEngine.KeyCode> OnButtonPressed
		{
			add     {  _onButtonPressed += value; }
			remove  { _onButtonPressed -= value; }
		}
		public event System.Action<UnityEngine.KeyCode> OnButtonRelease
		{
			add     {  _onButtonRelease += value; }
			remove  { _onButtonRelease -= value; }
		}

		public UnityEngine.Vector2 Axis1
		{
			get {
				// Opposite keys cancel to 0. Two diagonal keys give |x| + |y| = 2, so both are
				// scaled to 0.68, a length of about 0.96 instead of 1.41.
				UnityEngine.Vector2 axis = new UnityEngine.Vector2((UnityEngine.Input.GetKey(_right) ? 1.0f : 0.0f) + (UnityEngine.Input.GetKey(_left) ? -1.0f : 0.0f), (UnityEngine.Input.GetKey(_up) ? 1.0f : 0.0f) + (UnityEngine.Input.GetKey(_down) ? -1.0f : 0.0f) );
				if(UnityEngine.Mathf.Abs(axis.x) + UnityEngine.Mathf.Abs(axis.y) > 1)
				{
					axis.x *= 0.68f;
					axis.y *= 0.68f;
				}
				return axis;
			}
			private set {}
		}
		public int Id
		{
			get {
				return _id;
			}
			private set {}
		}
		public string Name
		{
			get {
				return "Keyboard";
			}
			private set {}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EVLETEC.Wonderland.Keyboard"/> class.
		/// </summary>
		/// <param name="id">Id.</param>
		public Keyboard(int id)
		{
			_id = id;
			_uid = Controller.GetUniqId();
		}

		/// <summary>
		/// Update the instance.
		/// </summary>
		public void Update()
		{
			// Iterate a copy because actionPress writes into _keys.
			foreach(UnityEngine.KeyCode key in _keys.Keys.ToList())
			{
				if(actionPress(key))
				{
					// actionPress already stored the new state, so true means just pressed.
					if(_keys[key])
						_onButtonPressed(_translates == null ? key : _translates[key] );
					else if(!_keys[key] )
						_onButtonRelease(_translates == null ? key : _translates[key] );
				}
			}
		}

		/// <summary>
		/// Initilization the arrow keys.
		/// </summary>
		/// <param name="up">Up.</param>
		/// <param name="right">Right.</param>
		/// <param name="down">Down.</param>
		/// <param name="left">Left.</param>
		public void Arrows(UnityEngine.KeyCode up, UnityEngine.KeyCode right, UnityEngine.KeyCode down, UnityEngine.KeyCode left)
		{
			if(KeyboardInfos.AutoTranslationEnabled)
			{
				_up = KeyboardInfos.TranslateKeyToCurrentLayout(up, KeyboardLayoutReference);
				_right = KeyboardInfos.TranslateKeyToCurrentLayout(right, KeyboardLayoutReference);
				_down = KeyboardInfos.TranslateKeyToCurrentLayout(down, KeyboardLayoutReference);
				_left = KeyboardInfos.TranslateKeyToCurrentLayout(left, KeyboardLayoutReference);
			}
			else
			{
				_up = up;
				_right = right;
				_down = down;
				_left = left;
			}
		}

		/// <summary>
		/// Bind keyboard keys.
		/// </summary>
		/// <param name="keys">Keys.</param>
		public void Keys(params UnityEngine.KeyCode[] keys)
		{
			// Translation applies only when it is enabled and the reference layout differs from
			// the current one.
			if(KeyboardInfos.AutoTranslationEnabled && KeyboardLayoutReference != KeyboardInfos.CurrentLayout)
			{
				// Seed with identity entries so keys bound before translation began still report
				// themselves.
				if(_translates == null) _translates = _keys.Keys.ToDictionary(k => k);
				foreach(UnityEngine.KeyCode key in keys)
				{
					// Dictionary.Add throws on a key already bound, including two keys that
					// translate to the same one.
					_keys.Add(KeyboardInfos.TranslateKeyToCurrentLayout(key, KeyboardLayoutReference), false);
					_translates[_keys.Last().Key] = key;
				}
			}
			else
			{
				_translates = null;
				foreach(UnityEngine.KeyCode key in keys)
					_keys.Add(key, false);
			}
		}

		/// <summary>
		/// Keep track of states of keys.
		/// </summary>
		/// <returns><c>true</c>, if state changed, <c>false</c> otherwise.</returns>
		/// <param name="key">Key.</param>
		private bool actionPress(UnityEngine.KeyCode key)
		{
			// A press is seen only on its GetKeyDown frame and a release only on GetKeyUp, so each
			// flips the state once.
			if(!_keys[key] && UnityEngine.Input.GetKeyDown(key))
			{
				_keys[key] = true;
				return true;
			}
			else if(_keys[key] && UnityEngine.Input.GetKeyUp(key))
			{
				_keys[key] = false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Check if the selected key is pressed or not.
		/// </summary>
		public bool ActionPressed(UnityEngine.KeyCode key)
		{
			// Unbound keys report false.
			return _keys.ContainsKey(key) && _keys[key];
		}
	
	}
}
