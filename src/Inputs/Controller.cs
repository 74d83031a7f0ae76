/*
 * Issues ids counting up from zero; GetMaxUniqId gives the last one issued, or -1 before any.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace EVLETEC.Wonderland
{
	public static class Controller
	{
		private static int _nextId = 0;
		public static int GetUniqId()
		{
			return _nextId++;
		}
		public static int GetMaxUniqId()
		{
			return _nextId-1;
		}
	}

}
