/*
 * Indexes objects under any number of filter keys: each key maps to the set of objects tagged with
 * it, and a per-object counter records how many keys hold that object. Set adds tags, Remove and
 * RemoveAll drop them, and an object leaves the overall set once its counter reaches zero. Get and
 * Match return the union of the objects under the requested keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public class FilterList<FilterType, O> where FilterType : IEquatable<FilterType>
	{
		private HashSet<O> _objects = new HashSet<O>();
		/// <summary>
		/// Each count equals the number of filter sets that contain the object; an object with a
		/// count of zero has no entry at all.
		/// </summary>
		private Dictionary<O, int> _filterCounters = new Dictionary<O, int>();
		private Dictionary<FilterType, HashSet<O>> _optimized = new Dictionary<FilterType, HashSet<O>>();

		/// <summary>
		/// This stays true once a filter has been used, even after all its objects are removed,
		/// because emptied sets are kept.
		/// </summary>
		public bool HasFilter(FilterType filter)
        {
			return _optimized.ContainsKey(filter);
        }

		public HashSet<O> Get(FilterType filter)
		{
			if (_optimized.ContainsKey(filter))
				return _optimized[filter];
			// Unknown filters return one shared static empty set instead of a new one.
			return _empty;
		}

		public List<O> Get(params FilterType[] filters)
		{
			List<O> output = new List<O>();
			foreach(var kvp in _optimized)
            {
				if (filters.Contains(kvp.Key))
					output = output.Concat(kvp.Value).ToList();
            }
			// Distinct drops objects that sit under more than one of the requested filters.
			return output.Distinct().ToList();
		}

		public List<O> Match(params FilterType[] filters)
		{
			List<O> output = new List<O>();
			foreach(var kvp in _optimized)
            {
				foreach(var f in filters)
					if (f.Equals(kvp.Key))
					{
						output = output.Concat(kvp.Value).ToList();
						break;
					}
            }
			return output.Distinct().ToList();
		}

		public void Set(O obj, params FilterType[] filters)
		{
			_objects.Add(obj);
			foreach (var fil in filters)
			{
				if (!_optimized.ContainsKey(fil))
				{
					_optimized[fil] = new HashSet<O>();
				}
				// The counter rises only when the object was not already under this filter, so
				// repeating Set with the same filters leaves the counts unchanged.
				if (_optimized[fil].Add(obj))
					FilterCounterIncrement(obj, 1);
			}
		}

		public void Remove(O obj, params FilterType[] filters)
		{
			foreach (var fil in filters)
			{
				if (_optimized.ContainsKey(fil))
				{
					if (_optimized[fil].Remove(obj))
						FilterCounterIncrement(obj, -1);
				}
			}
			// Remove object if filters are empty
			if (!_filterCounters.ContainsKey(obj))
			{
				_objects.Remove(obj);
			}
		}

		public void RemoveAll(O obj, params FilterType[] except)
		{
			// Removing from the HashSet values is allowed during this loop, because the dictionary
			// itself is not modified.
			foreach (var kvp in _optimized)
			{
				if (!except.Contains(kvp.Key))
				{
					if (_optimized[kvp.Key].Remove(obj))
						FilterCounterIncrement(obj, -1);
				}
			}
			// Remove object if filters are empty
			if (!_filterCounters.ContainsKey(obj))
			{
				_objects.Remove(obj);
			}
		}

		void FilterCounterIncrement(O obj, int value)
		{
			// Example: an object under filters A and B has a count of 2; removing A leaves 1, and
			// removing B then deletes the entry.
			if (value > 0)
			{
				if (!_filterCounters.ContainsKey(obj))
					_filterCounters[obj] = 0;
				_filterCounters[obj]++;
			}
			else
			{
				if (_filterCounters.ContainsKey(obj))
				{
					_filterCounters[obj]--;
					if (_filterCounters[obj] <= 0)
						_filterCounters.Remove(obj);
				}
			}
		}

		static HashSet<O> _empty = new HashSet<O>();
	}
}
