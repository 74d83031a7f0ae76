/*
 * Registers GameObjects in a static name-to-list table on Awake and unregisters them on OnDestroy,
 * so any code can look up objects by RefName and optionally collect a component from each one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	[AddComponentMenu("Wonderland/GlobalGameObjectReference")]
	public class GlobalGameObjectReference : MonoBehaviour
	{
		[Tooltip("Used to get this GameObject")]
		public string RefName = "";

		void Awake()
        {
			// Several objects may share a RefName; each one is appended to the same list.
			if (!_refs.ContainsKey(RefName))
				_refs[RefName] = new List<GameObject>();
			_refs[RefName].Add(this.gameObject);
        }

		void OnDestroy()
		{
			if (_refs.ContainsKey(RefName))
				_refs[RefName].Remove(this.gameObject);
		}

		static Dictionary<string, List<GameObject>> _refs = new Dictionary<string, List<GameObject>>();

		public static List<GameObject> Get(string name)
        {
			if (_refs.ContainsKey(name))
				return _refs[name];
			// An unknown name gives a fresh empty list, while a known name returns the live
			// registered list itself.
			return new List<GameObject>();
        }

		public static List<C> Get<C>(string name)
		{
			List<C> objs = new List<C>();
			var list = Get(name);
			foreach(var i in list)
            {
				var c = i.GetComponent<C>();
				// Objects that lack the component are skipped.
				if (c != null)
					objs.Add(c);
            }
			return objs;
		}
    }
}
