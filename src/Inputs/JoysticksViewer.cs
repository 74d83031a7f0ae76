/*
 * Singleton component that polls Input.GetJoystickNames every UpdateLoopTime seconds and keeps one
 * Joystick component per reported slot on its own GameObject, with the list index matching the
 * slot. Each poll hands the slot index and name to Joystick.__UpdateView, which raises Events when
 * the connection state changes. Config exposes the inspector fields statically through the
 * instance, and the direction tables serve Joystick's axis snapping.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace EVLETEC.Wonderland
{


	public class JoysticksViewer : MonoSingleton<JoysticksViewer>
	{

		public static class Config {
			/// <summary>
			/// Each read goes to the live instance field, so inspector changes apply on the next
			/// access.
			/// </summary>
			public static float UpdateLoopTime { get { return MonoSingleton<JoysticksViewer>.Instance.UpdateLoopTime; } }
			public static float SleepAfter { get { return MonoSingleton<JoysticksViewer>.Instance.SleepAfter; } }
			public static float UpdateAsleep { get { return MonoSingleton<JoysticksViewer>.Instance.UpdateAsleep; } }
			public static float Deadzone { get { return MonoSingleton<JoysticksViewer>.Instance.Deadzone; } }
			public static JoystickType JoystickLimit { get { return MonoSingleton<JoysticksViewer>.Instance.JoystickLimit; } }
		}

		[Tooltip("Loop to detect joysticks status.")]
		public float UpdateLoopTime = 2.0f;

		[Tooltip("Disconnect joystick if not used. (-1 to disable)")]
		public float SleepAfter = 60.0f;

		[Tooltip("Loop to detect joysticks sleep status.")]
		public float UpdateAsleep = 2.0f;

		/// <summary>
		/// Must stay below 1, since Joystick divides by 1 - Deadzone when rescaling.
		/// </summary>
		[Tooltip("Axis deadzone 0 -> 1")]
		public float Deadzone = 0.4f;

		public static class Events {
			public static Action<Joystick> OnConnect = (Joystick x) => { };
			public static Action<Joystick> OnDisconnect = (Joystick x) => { };
		}

		public enum JoystickType { Infinite, x16, x8 };

		[Tooltip("Round angle of axis. For example its usefull to send less network directions")]
		public JoystickType JoystickLimit;

		public static Vector2[] JoystickTypeX8 = new Vector2[] {
			Vector2.down,
			(Vector2.down + Vector2.right).normalized,
			Vector2.right,
			(Vector2.right + Vector2.up).normalized,
			Vector2.up,
			(Vector2.up + Vector2.left).normalized,
			Vector2.left,
			(Vector2.left + Vector2.down).normalized
		};
		/// <summary>
		/// Even indices equal JoystickTypeX8[i / 2] and odd ones are normalized midpoints, which is
		/// why Joystick maps sector i to X8[Ceil(i / 2) mod 8].
		/// </summary>
		public static Vector2[] JoystickTypeX16 = new Vector2[] {
			JoystickTypeX8[0],
			(JoystickTypeX8[0] + JoystickTypeX8[1]).normalized,
			JoystickTypeX8[1],
			(JoystickTypeX8[1] + JoystickTypeX8[2]).normalized,
			JoystickTypeX8[2],
			(JoystickTypeX8[2] + JoystickTypeX8[3]).normalized,
			JoystickTypeX8[3],
			(JoystickTypeX8[3] + JoystickTypeX8[4]).normalized,
			JoystickTypeX8[4],
			(JoystickTypeX8[4] + JoystickTypeX8[5]).normalized,
			JoystickTypeX8[5],
			(JoystickTypeX8[5] + JoystickTypeX8[6]).normalized,
			JoystickTypeX8[6],
			(JoystickTypeX8[6] + JoystickTypeX8[7]).normalized,
			JoystickTypeX8[7],
			(JoystickTypeX8[7] + JoystickTypeX8[0]).normalized
		};
		/// <summary>
		/// Evaluates to about 0, 22.5 and so on up to 337.5 degrees in ascending order, which
		/// Joystick's downward scan needs. Static initializers run in textual order, so X8 and X16
		/// must stay declared above this.
		/// </summary>
		public static float[] JoystickTypeAngles = new float[] {
			Mathf.Atan2(-JoystickTypeX16[0].x, JoystickTypeX16[0].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[1].x, JoystickTypeX16[1].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[2].x, JoystickTypeX16[2].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[3].x, JoystickTypeX16[3].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[4].x, JoystickTypeX16[4].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[5].x, JoystickTypeX16[5].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[6].x, JoystickTypeX16[6].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[7].x, JoystickTypeX16[7].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[8].x, JoystickTypeX16[8].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[9].x, JoystickTypeX16[9].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[10].x, JoystickTypeX16[10].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[11].x, JoystickTypeX16[11].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[12].x, JoystickTypeX16[12].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[13].x, JoystickTypeX16[13].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[14].x, JoystickTypeX16[14].y) * Mathf.Rad2Deg + 180,
			Mathf.Atan2(-JoystickTypeX16[15].x, JoystickTypeX16[15].y) * Mathf.Rad2Deg + 180
		};

		/// <summary>
		/// Static and index-aligned with Unity's joystick slots; it only grows.
		/// </summary>
		private static List<Joystick> _joysticks =  new List<Joystick>();
		public static int Count { get { return _joysticks.Count; } private set { } }

		public static int CountActives {
			get {
				int count = 0;
				for (int i = 0; i < _joysticks.Count; i++) if(!_joysticks[i].IsGhost) count += 1;
				return count;
			}
			private set { }
		}


		/// <summary>
		/// Replays OnConnect for pads already connected, so a subscriber added late still sees
		/// them.
		/// </summary>
		public static void CallConnects() {
			for (int i = 0; i < _joysticks.Count; i++) if (!_joysticks[i].IsGhost) Events.OnConnect(_joysticks[i]);
		}




		private static float _lastUpdate = 0;


		private void Reset() { ResetComponents(); }

		protected override void Awake() {
			base.Awake();

			// With UpdateLoopTime 2 this is -2, so the first poll happens as soon as fixedTime
			// exceeds 0 instead of after a full loop.
			_lastUpdate = -UpdateLoopTime;
		}

		private void Update() {
			if (Time.fixedTime > _lastUpdate + UpdateLoopTime) ForceUpdate();
		}

		public void ForceUpdate() {
			_lastUpdate = Time.fixedTime;
			var joys = Input.GetJoystickNames();
			for (int i = 0; i < joys.Length; i++) {
				if (_joysticks.Count <= i) {
					// __UpdateView runs before the Add, so OnConnect handlers fired here do not
					// yet see the new pad in Count or CountActives.
					var gjoy = gameObject.AddComponent<Joystick>();
					gjoy.__UpdateView(i, joys[i]);
					_joysticks.Add(gjoy);
				} else _joysticks[i].__UpdateView(i, joys[i]);
			}

		}

		/// <summary>
		/// Destroys Joystick components on this object that the list does not hold; Unity calls
		/// Reset when the component is reset in the editor.
		/// </summary>
		public void ResetComponents() {
			var all = GetComponents<Joystick>();
			foreach (var joy in all) if (!_joysticks.Contains(joy)) joy.SafeDestroy();
		}



	}

}
