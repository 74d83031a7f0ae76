/*
 * Predicate-based versions of dictionary removal, containment, TryGetValue and first-match lookup,
 * each testing whole key/value pairs with the given selector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public static class DictionaryExtensions
	{
		public static void RemoveAll<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector)
		{
			// Matching keys are first copied to a list, so the dictionary is not modified while it
			// is being enumerated.
			foreach (var i in dict.Where(selector).Select(e => e.Key).ToList())
				dict.Remove(i);
		}

		public static bool Contains<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector)
		{
			// Returns at the first match, so the remaining pairs are not tested.
			foreach (var kvp in dict.Where(selector))
				return true;
			return false;
		}

		public static bool TryGetValue<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector, out KeyValuePair<A, B> ov)
		{
			foreach (var kvp in dict.Where(selector))
			{
				ov = kvp;
				return true;
			}
			ov = default(KeyValuePair<A, B>);
			return false;
		}

		/// <summary>
		/// Returns a nullable pair so that "no match" can be told apart from a default pair.
		/// </summary>
		public static KeyValuePair<A, B>? FirstOrNull<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector)
		{
			foreach (var kvp in dict.Where(selector))
			{
				return kvp;
			}
			return null;
		}
	}
}
