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

		public static byte[] GetBytes(Vector2 value)
		{
			return BitConverter.GetBytes(value.x).Concat(BitConverter.GetBytes(value.y)).ToArray();
		}

		public static byte[] GetBytes(Vector3 value)
		{
			return BitConverter.GetBytes(value.x).Concat(BitConverter.GetBytes(value.y)).Concat(BitConverter.GetBytes(value.z)).ToArray();
		}

		public static byte[] GetBytes(Quaternion value)
		{
			return GetBytes(value.eulerAngles);
		}

		public static byte[] GetBytes(Rigidbody value)
		{
			return GetBytes(value.rotation).Concat(GetBytes(value.position)).Concat(GetBytes(value.velocity)).ToArray();
		}

		public static byte[] GetBytes(Rigidbody2D value)
		{
			return GetBytes(value.rotation).Concat(GetBytes(value.position)).Concat(GetBytes(value.velocity)).ToArray();
		}

		public static byte[] GetBytes(Color value)
		{
			return GetBytes(value.r).Concat(GetBytes(value.g)).Concat(GetBytes(value.b)).Concat(GetBytes(value.a)).ToArray();
		}
		#endregion

		#region Convert raw bytes to Unity types
		public static Vector2 ToVector2(byte[] bytes, int startIndex = 0)
		{
			return new Vector2(BitConverter.ToSingle(bytes, startIndex), BitConverter.ToSingle(bytes, startIndex+4));
		}

		public static Vector2 To_Vector2(byte[] bytes, int startIndex = 0)
		{
			return ToVector2(bytes, startIndex);
		}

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
		public static bool IsLittleEndian => BitConverter.IsLittleEndian;
		public static long DoubleToInt64Bits(double value) => BitConverter.DoubleToInt64Bits(value);
		public static byte[] GetBytes(bool value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(char value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(byte value) => new byte[] { value };
		public static byte[] GetBytes(short value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(int value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(long value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(ushort value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(uint value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(ulong value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(float value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(double value) => BitConverter.GetBytes(value);
		public static byte[] GetBytes(string value) => System.Text.Encoding.Unicode.GetBytes(value);
		public static double Int64BitsToDouble(long value) => BitConverter.Int64BitsToDouble(value);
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
		public static string ToString(byte[] value, int startIndex, int length) => System.Text.Encoding.Unicode.GetString(value, startIndex, length * 2);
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
				return Size.Int16;
			if (type == typeof(UInt32))
				return Size.Int32;
			if (type == typeof(UInt64))
				return Size.Int64;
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
		
		public static Type GetTypeFromSize(int size)
		{
			if (size == Size.Void)
				return typeof(void);
			if (size == Size.Boolean)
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
			if (size == Size.Int16)
				return typeof(UInt16);
			if (size == Size.Int32)
				return typeof(UInt32);
			if (size == Size.Int64)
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

	public class FilterList<FilterType, O> where FilterType : IEquatable<FilterType>
	{
		private HashSet<O> _objects = new HashSet<O>();
		private Dictionary<O, int> _filterCounters = new Dictionary<O, int>();
		private Dictionary<FilterType, HashSet<O>> _optimized = new Dictionary<FilterType, HashSet<O>>();

		public bool HasFilter(FilterType filter)
        {
			return _optimized.ContainsKey(filter);
        }

		public HashSet<O> Get(FilterType filter)
		{
			if (_optimized.ContainsKey(filter))
				return _optimized[filter];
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

	public static class ColorExtensions
	{
		public static HSBColor ToHSB(this Color color)
        {
			return new HSBColor(color);
        }

		public static float GetHue(this Color color)
        {
			return new HSBColor(color).h;
        }

		public static float GetSaturation(this Color color)
        {
			float r = color.r;
			float g = color.g;
			float b = color.b;
			float max = Mathf.Max(r, Mathf.Max(g, b));
			if (max <= 0)
			{
				return 0f;
			}

			float min = Mathf.Min(r, Mathf.Min(g, b));
			return (max - min) / max * 1f;
		}

		public static float GetBrightness(this Color color)
		{
			return Mathf.Max(Mathf.Max(color.r, Mathf.Max(color.g, color.b)), 0);
		}
	}

	[AddComponentMenu("Wonderland/GlobalGameObjectReference")]
	public class GlobalGameObjectReference : MonoBehaviour
	{
		[Tooltip("Used to get this GameObject")]
		public string RefName = "";

		void Awake()
        {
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
			return new List<GameObject>();
        }

		public static List<C> Get<C>(string name)
		{
			List<C> objs = new List<C>();
			var list = Get(name);
			foreach(var i in list)
            {
				var c = i.GetComponent<C>();
				if (c != null)
					objs.Add(c);
            }
			return objs;
		}
    }

	/// <summary>
	/// Type reference helper. Stores reference to System.Type as a string.
	/// </summary>
	[System.Serializable]
	public sealed class TypeRef : ISerializationCallbackReceiver
	{
		[SerializeField]
		private string _ref;
		private Type _type;

		public Type Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
				_ref = GetRef(value);
			}
		}

		public TypeRef()
		{
		}

		public TypeRef(Type type)
		{
			this.Type = type;
		}

		public TypeRef(string assemblyQualifiedClassName)
		{
			this.Type = string.IsNullOrEmpty(assemblyQualifiedClassName)
				? null
				: Type.GetType(assemblyQualifiedClassName);
		}

		public static implicit operator string(TypeRef typeReference)
		{
			return typeReference._ref;
		}

		public static implicit operator Type(TypeRef typeReference)
		{
			return typeReference.Type;
		}

		public static implicit operator TypeRef(Type type)
		{
			return new TypeRef(type);
		}

		public static string GetRef(Type type)
		{
			if (type == null)
				return "";
			else
				return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		#region ISerializationCallbackReceiver Members

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			if (!string.IsNullOrEmpty(_ref))
			{
				_type = Type.GetType(_ref);
				if (_type == null)
				{
					Debug.LogWarning(string.Format("'{0}' was referenced but class type was not found.", _ref));
				}
			}
			else
			{
				_type = null;
			}
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}

		#endregion

		public override string ToString()
		{
			return this.Type == null ? "(None)" : this.Type.FullName;
		}
	}

	public static class IOExtensions
	{
		public static List<FileInfo> GetFilesRecursively(this DirectoryInfo directory)
		{
			List<FileInfo> files = new List<FileInfo>();

			files = files.Concat(directory.GetFiles()).ToList();

			foreach (var taskdir in directory.GetDirectories())
			{
				files = files.Concat(GetFilesRecursively(taskdir)).ToList();
			}
			return files;
		}

		public static byte[] ReadAllBytes(this Stream stream)
		{
			long originalPosition = 0;
			if (stream.CanSeek)
			{
				originalPosition = stream.Position;
				stream.Position = 0;
			}

			try
			{
				byte[] readBuffer = new byte[4096];

				int totalBytesRead = 0;
				int bytesRead;

				while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
				{
					totalBytesRead += bytesRead;

					if (totalBytesRead == readBuffer.Length)
					{
						int nextByte = stream.ReadByte();
						if (nextByte != -1)
						{
							byte[] temp = new byte[readBuffer.Length * 2];
							System.Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
							System.Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
							readBuffer = temp;
							totalBytesRead++;
						}
					}
				}

				byte[] buffer = readBuffer;
				if (readBuffer.Length != totalBytesRead)
				{
					buffer = new byte[totalBytesRead];
					System.Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
				}
				return buffer;
			}
			finally
			{
				if (stream.CanSeek)
				{
					stream.Position = originalPosition;
				}
			}
		}
	}

	public static class DictionaryExtensions
	{
		public static void RemoveAll<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector)
		{
			foreach (var i in dict.Where(selector).Select(e => e.Key).ToList())
				dict.Remove(i);
		}

		public static bool Contains<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector)
		{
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

		public static KeyValuePair<A, B>? FirstOrNull<A, B>(this IDictionary<A, B> dict, Func<KeyValuePair<A, B>, bool> selector)
		{
			foreach (var kvp in dict.Where(selector))
			{
				return kvp;
			}
			return null;
		}
	}

	public static class CollectionExtensions
	{
		public static A Random<A>(this ICollection<A> collection)
		{
			if (collection.Count == 0)
				return default(A);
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
