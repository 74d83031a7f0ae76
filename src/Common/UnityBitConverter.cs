/*
 * Packs Unity values (vectors, rotations, rigidbody state and colours) and primitives into flat
 * byte arrays of fixed length and reads them back from an offset into a buffer. Each writer lays
 * out 4-byte floats one after another in the machine's byte order, and each reader takes the same
 * offsets, so bytes are only decoded correctly with the matching reader and a start index that
 * lands on the same boundary. Concat chains arrays lazily, and ToArray materialises the result.
 * The Size constants record each layout's byte count, and the type/size lookups map between
 * runtime types and those counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class UnityBitConverter
    {
		#region Write Unity types to raw bytes
		/// <summary>
		/// Starts from an empty sequence and appends each array in argument order. Nothing is
		/// copied until the result is enumerated, for example by ToArray. With no arguments, the
		/// result is empty.
		/// </summary>
		public static IEnumerable<byte> Concat(params byte[][] data)
		{
			var all = BaseData();
			foreach (var d in data)
				all = Concat(all, d);
			return all;
		}
		public static IEnumerable<byte> Concat(IEnumerable<byte> a, byte[] b)
		{
			return a.Concat(b);
		}
		public static IEnumerable<byte> Concat(IEnumerable<byte> a, IEnumerable<byte> b)
		{
			return a.Concat(b);
		}

		public static byte[] ToArray(IEnumerable<byte> value)
		{
			return value.ToArray();
		}

		public static IEnumerable<byte> BaseData()
        {
			return new byte[] { };
        }

		/// <summary>
		/// Writes x then y as two 4-byte floats: 8 bytes, matching Size.Vector2 and the offsets
		/// used by ToVector2.
		/// </summary>
		public static byte[] GetBytes(Vector2 value)
		{
			return BitConverter.GetBytes(value.x).Concat(BitConverter.GetBytes(value.y)).ToArray();
		}

		public static byte[] GetBytes(Vector3 value)
		{
			return BitConverter.GetBytes(value.x).Concat(BitConverter.GetBytes(value.y)).Concat(BitConverter.GetBytes(value.z)).ToArray();
		}

		/// <summary>
		/// Writes the rotation as its three Euler angles (12 bytes, matching Size.Quaternion), not
		/// as four components. ToQuaternion rebuilds it by assigning eulerAngles.
		/// </summary>
		public static byte[] GetBytes(Quaternion value)
		{
			return GetBytes(value.eulerAngles);
		}

		/// <summary>
		/// Layout is rotation at 0, position at 12 and velocity at 24, 36 bytes in all. ToRigidbody
		/// reads these same offsets.
		/// </summary>
		public static byte[] GetBytes(Rigidbody value)
		{
			return GetBytes(value.rotation).Concat(GetBytes(value.position)).Concat(GetBytes(value.velocity)).ToArray();
		}

		/// <summary>
		/// Rigidbody2D.rotation is a single float, so this resolves to the float overload. Layout
		/// is rotation at 0 (4 bytes), position at 4 and velocity at 12, 20 bytes in all.
		/// </summary>
		public static byte[] GetBytes(Rigidbody2D value)
		{
			return GetBytes(value.rotation).Concat(GetBytes(value.position)).Concat(GetBytes(value.velocity)).ToArray();
		}

		/// <summary>
		/// Channel order is r, g, b, a, each a 4-byte float: 16 bytes, read back by ToColor in the
		/// same order.
		/// </summary>
		public static byte[] GetBytes(Color value)
		{
			return GetBytes(value.r).Concat(GetBytes(value.g)).Concat(GetBytes(value.b)).Concat(GetBytes(value.a)).ToArray();
		}
		#endregion

		#region Convert raw bytes to Unity types
		/// <summary>
		/// Reads floats at startIndex and startIndex+4. For example, startIndex 8 reads bytes 8 to
		/// 15. BitConverter throws if the buffer has fewer than 4 bytes left at either read.
		/// </summary>
		public static Vector2 ToVector2(byte[] bytes, int startIndex = 0)
		{
			return new Vector2(BitConverter.ToSingle(bytes, startIndex), BitConverter.ToSingle(bytes, startIndex+4));
		}

		public static Vector2 To_Vector2(byte[] bytes, int startIndex = 0)
		{
			return ToVector2(bytes, startIndex);
		}

		/// <summary>
		/// Three consecutive floats. For example, ToVector3(bytes, 12) reads at 12, 16 and 20,
		/// which is the Rigidbody position slot.
		/// </summary>
		public static Vector3 ToVector3(byte[] bytes, int startIndex = 0)
		{
			return new Vector3(BitConverter.ToSingle(bytes, startIndex), BitConverter.ToSingle(bytes, startIndex + 4), BitConverter.ToSingle(bytes, startIndex + 8));
		}

		public static Vector3 To_Vector3(byte[] bytes, int startIndex = 0)
		{
			return ToVector3(bytes, startIndex);
		}

		public static Quaternion ToQuaternion(byte[] bytes, int startIndex = 0)
		{
			return new Quaternion() { eulerAngles = new Vector3(BitConverter.ToSingle(bytes, startIndex), BitConverter.ToSingle(bytes, startIndex + 4), BitConverter.ToSingle(bytes, startIndex + 8)) };
		}

		public static Quaternion To_Quaternion(byte[] bytes, int startIndex = 0)
		{
			return ToQuaternion(bytes, startIndex);
		}

		/// <summary>
		/// Writes straight into the given component's rotation, position and velocity rather than
		/// returning a value. The buffer must hold 36 bytes from startIndex.
		/// </summary>
		public static void ToRigidbody(ref Rigidbody value, byte[] bytes, int startIndex = 0)
		{
			value.rotation = ToQuaternion(bytes, startIndex);
			value.position = ToVector3(bytes, startIndex + 12);
			value.velocity = ToVector3(bytes, startIndex + 24);
		}

		public static void To_Rigidbody(ref Rigidbody value, byte[] bytes, int startIndex = 0)
		{
			ToRigidbody(ref value, bytes, startIndex);
		}

		/// <summary>
		/// Offsets 0, 4 and 12 mirror GetBytes(Rigidbody2D): one float, then two 8-byte Vector2
		/// values.
		/// </summary>
		public static void ToRigidbody2D(ref Rigidbody2D value, byte[] bytes, int startIndex = 0)
		{
			value.rotation = ToSingle(bytes, startIndex);
			value.position = ToVector2(bytes, startIndex + 4);
			value.velocity = ToVector2(bytes, startIndex + 12);
		}

		public static void To_Rigidbody2D(ref Rigidbody2D value, byte[] bytes, int startIndex = 0)
		{
			ToRigidbody2D(ref value, bytes, startIndex);
		}

		public static Color ToColor(byte[] bytes, int startIndex = 0)
		{
			return new Color(ToSingle(bytes, startIndex), ToSingle(bytes, startIndex+4), ToSingle(bytes, startIndex+8), ToSingle(bytes, startIndex + 12));
		}

		public static Color To_Color(byte[] bytes, int startIndex = 0)
		{
			return ToColor(bytes, startIndex);
		}
		#endregion

		#region Default BitConverter
		/// <summary>
		/// The members below pass through to BitConverter, so multi-byte values use this machine's
		/// byte order, reported here.
		/// </summary>
		public static bool IsLittleEndian => BitConverter.IsLittleEndian;
		public static long DoubleToInt64Bits(double value) => BitConverter.DoubleToInt64Bits(value);
		public static byte[] GetBytes(bool value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(char value) => BitConverter.GetBytes(value);
		/// <summary>
		/// Wraps the byte in a one-element array.
		/// </summary>
		public static byte[] GetBytes(byte value) => new byte[] { value };
		public static byte[] GetBytes(short value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(int value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(long value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(ushort value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(uint value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(ulong value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(float value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(double value) => BitConverter.GetBytes(value);
		/// <summary>
		/// Encodes as UTF-16 (Encoding.Unicode), two bytes per char, with no length prefix. The
		/// reader must know the character count or read to the end of the buffer.
		/// </summary>
		public static byte[] GetBytes(string value) => System.Text.Encoding.Unicode.GetBytes(value);
		public static double Int64BitsToDouble(long value) => BitConverter.Int64BitsToDouble(value);
		/// <summary>
		/// Plain array indexing, which throws IndexOutOfRangeException when startIndex is past the
		/// end.
		/// </summary>
		public static byte ToByte(byte[] value, int startIndex = 0) => value[startIndex];
		public static byte To_byte(byte[] value, int startIndex = 0) => value[startIndex];
		public static bool ToBoolean(byte[] value, int startIndex = 0) => BitConverter.ToBoolean(value, startIndex);
		public static bool To_bool(byte[] value, int startIndex = 0) => BitConverter.ToBoolean(value, startIndex);
		public static char ToChar(byte[] value, int startIndex = 0) => BitConverter.ToChar(value, startIndex);
		public static char To_char(byte[] value, int startIndex = 0) => BitConverter.ToChar(value, startIndex);
		public static double ToDouble(byte[] value, int startIndex = 0) => BitConverter.ToDouble(value, startIndex);
		public static double To_double(byte[] value, int startIndex = 0) => BitConverter.ToDouble(value, startIndex);
		public static short ToInt16(byte[] value, int startIndex = 0) => BitConverter.ToInt16(value, startIndex);
		public static short To_short(byte[] value, int startIndex = 0) => BitConverter.ToInt16(value, startIndex);
		public static int ToInt32(byte[] value, int startIndex = 0) => BitConverter.ToInt32(value, startIndex);
		public static int To_int(byte[] value, int startIndex = 0) => BitConverter.ToInt32(value, startIndex);
		public static long ToInt64(byte[] value, int startIndex = 0) => BitConverter.ToInt64(value, startIndex);
		public static long To_long(byte[] value, int startIndex = 0) => BitConverter.ToInt64(value, startIndex);
		public static float ToSingle(byte[] value, int startIndex = 0) => BitConverter.ToSingle(value, startIndex);
		public static float To_float(byte[] value, int startIndex = 0) => BitConverter.ToSingle(value, startIndex);
		/// <summary>
		/// Here length counts characters, not bytes, so it is doubled. For example, length 3
		/// decodes 6 bytes starting at startIndex.
		/// </summary>
		public static string ToString(byte[] value, int startIndex, int length) => System.Text.Encoding.Unicode.GetString(value, startIndex, length * 2);
		/// <summary>
		/// Decodes everything from startIndex to the end of the array as UTF-16 text.
		/// </summary>
		public static string ToString(byte[] value, int startIndex = 0) => System.Text.Encoding.Unicode.GetString(value, startIndex, value.Length - startIndex);
		public static string To_string(byte[] value, int startIndex, int length) => ToString(value, startIndex, length);
		public static ushort ToUInt16(byte[] value, int startIndex = 0) => BitConverter.ToUInt16(value, startIndex);
		public static ushort To_ushort(byte[] value, int startIndex = 0) => BitConverter.ToUInt16(value, startIndex);
		public static uint ToUInt32(byte[] value, int startIndex = 0) => BitConverter.ToUInt32(value, startIndex);
		public static uint To_uint(byte[] value, int startIndex = 0) => BitConverter.ToUInt32(value, startIndex);
		public static ulong ToUInt64(byte[] value, int startIndex = 0) => BitConverter.ToUInt64(value, startIndex);
		public static ulong To_ulong(byte[] value, int startIndex = 0) => BitConverter.ToUInt64(value, startIndex);
        #endregion

        //Size of types
        public static class Size
		{
			/// <summary>
			/// Byte counts produced by the GetBytes overloads above. The Unity entries follow the
			/// float layouts, for example Rigidbody = 12+12+12 and Rigidbody2D = 4+8+8.
			/// </summary>
			public const int Void = 0;
			public const int Boolean = 1;
			public const int Byte = 1;
			public const int Char = 2;
			public const int Int16 = 2;
			public const int Int32 = 4;
			public const int Int64 = 8;
			public const int UInt16 = 2;
			public const int UInt32 = 4;
			public const int UInt64 = 8;
			public const int Single = 4;
			public const int Double = 8;
			public const int Vector2 = 8;
			public const int Vector3 = 12;
			public const int Quaternion = 12;
			public const int Rigidbody = 36;
			public const int Rigidbody2D = 20;
			public const int Color = 16;
		}

		/// <summary>
		/// Compares against each supported type in turn. Any type not listed, string included,
		/// returns 0, the same as void.
		/// </summary>
		public static int GetSizeOfType(Type type)
		{
			if(type == typeof(void))
				return Size.Void;
			if (type == typeof(bool))
				return Size.Boolean;
			if (type == typeof(byte))
				return Size.Byte;
			if (type == typeof(char))
				return Size.Char;
			if (type == typeof(Int16))
				return Size.Int16;
			if (type == typeof(Int32))
				return Size.Int32;
			if (type == typeof(Int64))
				return Size.Int64;
			if (type == typeof(UInt16))
				return Size.UInt16;
			if (type == typeof(UInt32))
				return Size.UInt32;
			if (type == typeof(UInt64))
				return Size.UInt64;
			if (type == typeof(float))
				return Size.Single;
			if (type == typeof(double))
				return Size.Double;
			if (type == typeof(UnityEngine.Vector2))
				return Size.Vector2;
			if (type == typeof(UnityEngine.Vector3))
				return Size.Vector3;
			if (type == typeof(UnityEngine.Quaternion))
				return Size.Quaternion;
			if (type == typeof(UnityEngine.Rigidbody))
				return Size.Rigidbody;
			if (type == typeof(UnityEngine.Rigidbody2D))
				return Size.Rigidbody2D;
			if (type == typeof(UnityEngine.Color))
				return Size.Color;

			return Size.Void;
		}
		
		/// <summary>
		/// Several types share a size, so the first check that matches wins. 1 gives byte (checked
		/// before bool), 2 gives char, 4 gives Int32 rather than float, 8 gives Int64 rather than
		/// Vector2, and 12 gives Vector3 rather than Quaternion. Sizes not in Size give void.
		/// </summary>
		public static Type GetTypeFromSize(int size)
		{
			if (size == Size.Void)
				return typeof(void);
			if (size == Size.Byte)
				return typeof(byte);
			if (size == Size.Boolean)
				return typeof(bool);
			if (size == Size.Char)
				return typeof(char);
			if (size == Size.Int16)
				return typeof(Int16);
			if (size == Size.Int32)
				return typeof(Int32);
			if (size == Size.Int64)
				return typeof(Int64);
			if (size == Size.UInt16)
				return typeof(UInt16);
			if (size == Size.UInt32)
				return typeof(UInt32);
			if (size == Size.UInt64)
				return typeof(UInt64);
			if (size == Size.Single)
				return typeof(float);
			if (size == Size.Double)
				return typeof(double);
			if (size == Size.Vector2)
				return typeof(UnityEngine.Vector2);
			if (size == Size.Vector3)
				return typeof(UnityEngine.Vector3);
			if (size == Size.Quaternion)
				return typeof(UnityEngine.Quaternion);
			if (size == Size.Rigidbody)
				return typeof(UnityEngine.Rigidbody);
			if (size == Size.Rigidbody2D)
				return typeof(UnityEngine.Rigidbody2D);
			if (size == Size.Color)
				return typeof(UnityEngine.Color);

			return typeof(void);
		}

        #region Type String Conversion
        /// <summary>
        /// Returns the C# keyword for primitives and string. Every other type, byte and the Unity
        /// types included, falls through to Type.ToString, which gives the full name, for example
        /// "UnityEngine.Vector3".
        /// </summary>
        public static string GetStringOfType(Type type)
        {
            if (type == typeof(void))
                return "void";
            if (type == typeof(bool))
                return "bool";
            if (type == typeof(char))
                return "char";
            if (type == typeof(Int16))
                return "short";
            if (type == typeof(Int32))
                return "int";
            if (type == typeof(Int64))
                return "long";
            if (type == typeof(UInt16))
                return "ushort";
            if (type == typeof(UInt32))
                return "uint";
            if (type == typeof(UInt64))
                return "ulong";
            if (type == typeof(float))
                return "float";
            if (type == typeof(double))
                return "double";
			
            if (type == typeof(string))
                return "string";

            return type.ToString();
        }
        #endregion
        #region Implemented Types
        /// <summary>
        /// Lists the 16 types that have both a writer and a reader here. byte, string and void are
        /// not included, even though some of them have conversions or Size entries.
        /// </summary>
        public static readonly Type[] ImplementedTypes =
		{
			typeof(bool),
			typeof(char),
			typeof(Int16),
			typeof(Int32),
			typeof(Int64),
			typeof(UInt16),
			typeof(UInt32),
			typeof(UInt64),
			typeof(float),
			typeof(double),
			typeof(Vector2),
			typeof(Vector3),
			typeof(Quaternion),
			typeof(Rigidbody),
			typeof(Rigidbody2D),
			typeof(Color),
		};
		#endregion
    }
}
