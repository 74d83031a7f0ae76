/*
 * Picks random elements from collections, either uniformly or weighted, and each variant uses
 * either UnityEngine.Random or a given System.Random. The weighted variants draw a random value
 * between zero and each element's score, keep the elements tied for the highest draw, and then
 * pick one of those at random. An empty collection gives default(A).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public static class CollectionExtensions
	{
		public static A Random<A>(this ICollection<A> collection)
		{
			if (collection.Count == 0)
				return default(A);
			// The integer Range excludes its maximum, so indices run from 0 to Count-1; ElementAt
			// enumerates up to the index when the collection is not an IList.
			return collection.ElementAt(UnityEngine.Random.Range(0, collection.Count));
		}

		public static A Random<A>(this ICollection<A> collection, System.Random rand)
		{
			if (collection.Count == 0)
				return default(A);
			return collection.ElementAt(rand.Next(0, collection.Count));
		}

		public static A Random<A>(this ICollection<A> collection, Func<int, A, float> selector)
		{
			if (collection.Count == 0)
				return default(A);

			var results = new List<A>();

			float maxScore = float.MinValue;
			int index = 0;
			foreach (var elem in collection)
			{
				// Example: scores 1 and 3 give draws in [0,1] and [0,3], so the second element
				// wins more often but not always.
				float value = UnityEngine.Random.Range(0f, selector(index++, elem));
				if (value > maxScore)
				{
					maxScore = value;
					results = new List<A>();
					results.Add(elem);
				}
				else if (value == maxScore)
				{
					results.Add(elem);
				}
			}

			if (results.Count <= 1)
				return results[0];
			return results[UnityEngine.Random.Range(0, results.Count)];
		}

		public static A Random<A>(this ICollection<A> collection, Func<int, A, float> selector, System.Random rand)
		{
			if (collection.Count == 0)
				return default(A);

			var results = new List<A>();

			float maxScore = float.MinValue;
			int index = 0;
			foreach (var elem in collection)
			{
				// Same scheme as above, but each draw is NextDouble times the score, which lies in
				// [0, score).
				float value = (float)rand.NextDouble() * selector(index++, elem);
				if (value > maxScore)
				{
					maxScore = value;
					results = new List<A>();
					results.Add(elem);
				}
				else if (value == maxScore)
				{
					results.Add(elem);
				}
			}

			if (results.Count <= 1)
				return results[0];
			return results[rand.Next(0, results.Count)];
		}
	}
}
