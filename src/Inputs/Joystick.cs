/*
 * Polls one Unity joystick slot, turning its X and Y axes into a deadzoned, optionally snapped
 * Axis1 and its first ten buttons into press and release callbacks. JoysticksViewer drives it
 * through __UpdateView, where an empty name makes it a ghost and state changes raise connect or
 * disconnect signals. Unity's Update skips ghosts, polls each frame while awake and sleeps after
 * Config.SleepAfter idle seconds. While asleep it polls only once UpdateAsleep seconds have passed
 * since _lastTime.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace EVLETEC.Wonderland
{
	[AddComponentMenu("")]
	public class Joystick : MonoBehaviour, IController<int>, IManagedComponent
	{
		// MANAGER

		public string EditorTitle { get { return "Joystic " + Id; } }
		// IDE -> gizmo
		public Texture2D EditorIcon { get { return null; } }
		public string IconPath { get { return "Inputs_Joy_" + (IsGhost ? "Ghost" : (Asleep) ? "Asleep" : "Alive"); } }

		int _uid;


		// Managed DATA
		bool _ghost = true;
		int _id = -1;
		string _name = "Unknown";

		Vector2 _axis1 = Vector2.zero;
		/// <summary>
		/// One flag per button 0 to 9; a set flag blocks a second press event until the release is
		/// seen.
		/// </summary>
		bool[] _pressedList = new bool[10];


		float _lastTime;
		bool _asleep;
		/// <summary>
		/// Set by Sleep and applied at the start of the next non-ghost Update.
		/// </summary>
		bool _nextFrameSleep;

		// SIGNALS

		public Action OnConnect = () => { };
		public Action OnDisconnect = () => { };
		public Action OnAsleep = () => { };
		public Action OnWakeUp = () => { };
		private Action<int> _onButtonPressed = (int x) => { };
		private Action<int> _onButtonRelease = (int x) => { };




		// CONSTRUCT

		public Joystick() {
			// get an uniq id
			_uid = Controller.GetUniqId();
		}

		public int GetUid() { return _uid; }

		// ACCESSORS


		public bool IsGhost { get { return _ghost; } private set {} }

		public int Id { get { return _id; } private set {} }

		public string Name { get { return _name; } private set {} }

		public bool Asleep { get { return _asleep; } private set {} }

		public Vector2 Axis1 { get { return _axis1; } private set {} }

		public void WakeUp() {
			if (_ghost) return;
			if (_asleep) { _asleep = false; OnWakeUp(); }
			_lastTime = Time.fixedTime;
			ShowEvents();
		}

		public void Sleep() {
			_nextFrameSleep = true;
		}

		public void SleepImmediately() {
			_nextFrameSleep = false;
			_lastTime = Time.fixedTime;
			_asleep = true;
			OnAsleep();
		}


		public enum jtype { XBOX, PS, OTHER };
		public jtype Jtype { get {
				var names = Input.GetJoystickNames();
				if (_id < 0 || _id >= names.Length) {
					return jtype.OTHER;
				} else if (names[_id].Contains("Xbox")) {
					return jtype.XBOX;
				}
				return jtype.OTHER;
			} private set{} }

		// BUTTON
		public event Action<int> OnButtonPressed { add { _onButtonPressed += value; } remove { _onButtonPressed -= value; } }
		public event Action<int> OnButtonRelease { add { _onButtonRelease += value; } remove { _onButtonRelease -= value; } }

		// events

		private void Update() {
			if (_ghost) return;

			if (_nextFrameSleep) SleepImmediately();

			if (!_asleep) {
				ShowEvents();
				// A SleepAfter of zero or less disables the timeout; with 60 and last activity at
				// 10 s, sleep comes once fixedTime passes 70.
				if (JoysticksViewer.Config.SleepAfter > 0 && _lastTime + JoysticksViewer.Config.SleepAfter < Time.fixedTime) {
					_lastTime = Time.fixedTime;
					_asleep = true;
					OnAsleep();
				}
			} else {
				// long update
				if (_lastTime + JoysticksViewer.Config.UpdateAsleep < Time.fixedTime) ShowEvents();
			}
		}

		private void ShowEvents() {
			if (_ghost) return;
			bool sendMessage = false;
			_axis1.x = Input.GetAxis("Joy" + _id + "X");
			_axis1.y = Input.GetAxis("Joy" + _id + "Y");

			// With deadzone 0.4, magnitude 0.7 becomes (0.7 - 0.4) / 0.6 = 0.5; magnitudes over 1
			// are capped first.
			if (_axis1.magnitude < JoysticksViewer.Config.Deadzone) _axis1 = Vector2.zero;
			else {
				// rescale
				_axis1 = _axis1.normalized * ((Mathf.Min(_axis1.magnitude, 1) - JoysticksViewer.Config.Deadzone) / (1 - JoysticksViewer.Config.Deadzone));

				if (JoysticksViewer.Config.JoystickLimit != JoysticksViewer.JoystickType.Infinite) {
					// Angle in degrees with down 0, right 90, up 180 and left 270, the same
					// measure as JoystickTypeAngles. The loop takes the last table angle not above
					// it and snaps to that direction, or to the next one when more than 11.25
					// degrees past it, wrapping 15 to 0.
					var angle = Mathf.Atan2(-_axis1.x, _axis1.y) * Mathf.Rad2Deg + 180;
					for (int i = 15; i >= 0; i--) {
						if (JoysticksViewer.JoystickTypeAngles[i] <= angle) {
							if (angle < JoysticksViewer.JoystickTypeAngles[i] + 11.25) {
								if (JoysticksViewer.Config.JoystickLimit == JoysticksViewer.JoystickType.x8) {
									// Ceil(i / 2) mod 8 gives the nearest of eight: i 1 or 2 (22.5
									// to 67.5 degrees) map to down-right, and i 15 maps to down.
									// Snapped vectors are unit length, so the rescaled magnitude
									// is dropped.
									_axis1 = JoysticksViewer.JoystickTypeX8[Mathf.CeilToInt(i / 2f) % 8];
								} else {
									_axis1 = JoysticksViewer.JoystickTypeX16[i];
								}
							} else {
								if (JoysticksViewer.Config.JoystickLimit == JoysticksViewer.JoystickType.x8) {
									_axis1 = JoysticksViewer.JoystickTypeX8[Mathf.CeilToInt(i / 2f) % 8];
								} else {
									_axis1 = JoysticksViewer.JoystickTypeX16[i == 15 ? 0 : i + 1];
								}
							}
							break;
						}
					}
				}

				// While asleep, |x| + |y| must exceed 0.9 to count as activity, so a rescaled
				// (0.5, 0) does not wake it.
				if (!_asleep || Mathf.Abs(_axis1.x) + Mathf.Abs(_axis1.y) > 0.9f) sendMessage = true;
			}

			if (_onButtonPressed.HasInvocation<int>() || _onButtonRelease.HasInvocation<int>()) {

				for (int i = 0; i < _pressedList.Length; i++) {
					// Unity key names number joysticks from 1, hence _id + 1.
					if (!_pressedList[i] && Input.GetKeyDown("joystick " + (_id + 1) + " button " + i)) {
						_pressedList[i] = true;
						_onButtonPressed(i);
						sendMessage = true;
					}
				}

				for (int i = 0; i < _pressedList.Length; i++) {
					if (_pressedList[i] && Input.GetKeyUp("joystick " + (_id + 1) + " button " + i)) {
						_pressedList[i] = false;
						_onButtonRelease(i);
					}
				}
			}
			

			if (sendMessage) {
				if (_asleep) {
					_asleep = false;
					OnWakeUp();
				}
				_lastTime = Time.fixedTime;
			}
		}





		public void __UpdateView(int id, string name) {

			_id = id;

			bool oldGhost = _ghost;
			// An empty name marks a disconnected slot; the last real name is kept.
			_ghost = name.Length < 1;
			_name = !_ghost ? name : _name;

			if (_ghost != oldGhost) {
				if (_ghost) {
					_asleep = true;
					OnAsleep();
					OnDisconnect();
					JoysticksViewer.Events.OnDisconnect(this);
				} else {
					_asleep = false;
					_lastTime = Time.fixedTime;
					OnConnect();
					OnWakeUp();
					JoysticksViewer.Events.OnConnect(this);
				}
			}
		}

		void IController<int>.Update() {
			
		}

		public void RefreshKeyBridge(List<int> keyList) {
		}
	}

}
