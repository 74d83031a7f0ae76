/*
 * Assigns a value to a static field found by reflection, by default a private static one; used at
 * editor load to plug in editor-only implementations.
 */
using System;
using System.Reflection;

namespace EVLETEC.Wonderland
{
	public static class WonderlandEditor
	{
		public static void Inject<T>(Type type, string fieldName, Func<T> value, BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic)
		{
			// The Func delegate itself is stored, not its result; a missing field makes GetField
			// return null and SetValue throw.
			type.GetField(fieldName, flags).SetValue(null, value);
		}

		public static void Inject(Type type, string fieldName, object value, BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic)
		{
			type.GetField(fieldName, flags).SetValue(null, value);
		}
	}
}
