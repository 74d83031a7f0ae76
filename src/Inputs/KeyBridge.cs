/*
 * Maps keys to action values in one dictionary: keys are registered with the default action, then
 * Actions assigns values in key enumeration order. Reverse lookups return the first key whose
 * action compares equal. Save and FromStorage persist the map as parallel key and action arrays
 * through Storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public class KeyBridge<KeyType, ActionType>
		where ActionType : struct, IComparable, IFormattable
	{

		public static KeyBridge<KeyType, ActionType> FromStorage(string storageName) {
			var bridgeData = Storage.ReadJsonFile<BridgeData>(storageName);
			if (bridgeData == null) return null;
			return new KeyBridge<KeyType, ActionType>(bridgeData.keys).Actions(bridgeData.actions);
		}

		public class BridgeData {
			public KeyType[] keys;
			public ActionType[] actions;
		}

		Dictionary<KeyType, ActionType> _kas = new Dictionary<KeyType, ActionType>();

		public KeyBridge(params KeyType[] keys) {
			foreach (var key in keys) _kas[key] = default(ActionType);
		}

		public KeyBridge<KeyType, ActionType> Keys(params KeyType[] keys) {
			foreach (var key in keys) _kas[key] = default(ActionType);
			return this;
		}



		public KeyBridge<KeyType, ActionType> Actions(params ActionType[] acts) {
			int c = 0;
			// Copied to a list so the dictionary can be written while the keys are walked. Keys A,
			// B, C with actions X, Y give A=X and B=Y, and leave C unchanged.
			foreach (var key in _kas.Keys.ToList()) {
				if (c >= acts.Length) break;
				_kas[key] = acts[c++];
			}
			return this;
		}

		public ActionType Get(KeyType key) {
			if (_kas.ContainsKey(key)) {
				return _kas[key];
			}
			return default(ActionType);
		}

		public bool Contains(KeyType key) { return _kas.ContainsKey(key); }

		public List<KeyType> getKeyList() {
			return _kas.Keys.ToList();
		}

		/// <summary>
		/// Unlike Get, this indexer throws KeyNotFoundException for an unknown key.
		/// </summary>
		public ActionType this[KeyType key] { get { return _kas[key]; } private set {}}

		public KeyType GetKey(ActionType act) {
			if (_kas.ContainsValue(act)) {

				foreach (var kv in _kas) {
					if (kv.Value.CompareTo(act) == 0) return kv.Key;
				}
			}
			return default(KeyType);
		}

		public string GetKeyString(ActionType act) { if (_kas.ContainsValue(act)) {

				foreach (var kv in _kas) {
					if (kv.Value.CompareTo(act) == 0) return kv.Key.ToString();
				}
			}
			return "Unknown";
		}

		public void Save(string storageName) {
			// Keys and Values come from the same dictionary, so the two arrays stay aligned.
			Storage.SaveJsonFile<BridgeData>(storageName, new BridgeData() { keys=_kas.Keys.ToArray(), actions=_kas.Values.ToArray() });
		}

	}



}
