/*
 * Converts values to and from byte arrays for networking. For each type it picks one of four
 * routes: a fixed-width converter, the type's own IBinary implementation, a BinaryData handler for
 * extended types, or reflection over the type's serializable fields. The constructor builds the
 * reflection layout once per type and caches it in a static dictionary, so every GetBytes and
 * FromBytes call for that type shares the same field order, decoders and size bounds. Encoding
 * joins each field's bytes in name order. Decoding walks the same order with a shared seek offset
 * that each reader advances by the bytes it used, so calls can be chained over one buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking
{
    public class ClassHeader
    {
        public List<FieldInfo> SerializableFields { get { return _fields; } }
        /// <summary>
        /// Keyed by the type passed in, so the reflection work for a type runs on its first lookup
        /// and later lookups reuse the same header.
        /// </summary>
        private static Dictionary<Type, ClassHeader> cache = new Dictionary<Type, ClassHeader>();

        /// <summary>
        /// Builds the header on the first request for a type and returns the cached instance after
        /// that.
        /// </summary>
        public static ClassHeader Get(Type type)
        {
            if (!cache.ContainsKey(type))
                cache[type] = new ClassHeader(type);

            return cache[type];
        }

        public static List<FieldInfo> GetSerializableFields(Type type)
        {
            return Get(type)._fields;
        }

        #region GetBytes
        /// <summary>
        /// These fixed-type overloads pass the value to UnityBitConverter. When the static type
        /// matches exactly, overload resolution picks them over the generic GetBytes&lt;T&gt;.
        /// </summary>
        public static byte[] GetBytes(byte target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(char target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Int16 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Int32 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Int64 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(UInt16 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(UInt32 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(UInt64 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(float target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(double target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Vector2 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Vector3 target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Quaternion target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Rigidbody target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Rigidbody2D target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(Color target)
        {
            return UnityBitConverter.GetBytes(target);
        }
        public static byte[] GetBytes(string target)
        {
            return BinaryData.GetBytes(typeof(string), target);
        }
        /// <summary>
        /// IGID values produce their own bytes.
        /// </summary>
        public static byte[] GetBytes(IGID target)
        {
            return target.GetBytes();
        }
        #endregion
        #region FromBytes
        /// <summary>
        /// Each fixed-type reader decodes at seek and then moves seek past that type's width, so
        /// successive calls read consecutive values: reading an Int32 and then a float from seek 0
        /// leaves seek at 8.
        /// </summary>
        public static void FromBytes(ref byte obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.ToByte(origin, seek);
            seek += 1;
        }
        public static void FromBytes(ref char obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_char(origin, seek);
            seek += 2;
        }
        public static void FromBytes(ref Int16 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_short(origin, seek);
            seek += 2;
        }
        public static void FromBytes(ref Int32 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_int(origin, seek);
            seek += 4;
        }
        public static void FromBytes(ref Int64 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_long(origin, seek);
            seek += 8;
        }
        public static void FromBytes(ref UInt16 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_ushort(origin, seek);
            seek += 2;
        }
        public static void FromBytes(ref UInt32 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_uint(origin, seek);
            seek += 4;
        }
        public static void FromBytes(ref UInt64 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_ulong(origin, seek);
            seek += 8;
        }
        public static void FromBytes(ref float obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_float(origin, seek);
            seek += 4;
        }
        public static void FromBytes(ref double obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_double(origin, seek);
            seek += 8;
        }
        public static void FromBytes(ref Vector2 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_Vector2(origin, seek);
            seek += 8;
        }
        public static void FromBytes(ref Vector3 obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_Vector3(origin, seek);
            seek += 12;
        }
        public static void FromBytes(ref Quaternion obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_Quaternion(origin, seek);
            seek += 12;
        }
        public static void FromBytes(ref Rigidbody obj, byte[] origin, ref int seek)
        {
            // The Rigidbody is filled in place through the ref rather than replaced, and 36 bytes
            // are consumed.
            UnityBitConverter.To_Rigidbody(ref obj, origin, seek);
            seek += 36;
        }
        public static void FromBytes(ref Rigidbody2D obj, byte[] origin, ref int seek)
        {
            UnityBitConverter.To_Rigidbody2D(ref obj, origin, seek);
            seek += 20;
        }
        public static void FromBytes(ref Color obj, byte[] origin, ref int seek)
        {
            obj = UnityBitConverter.To_Color(origin, seek);
            seek += 16;
        }
        public static void FromBytes(ref string obj, byte[] origin, ref int seek)
        {
            // Strings have no fixed width, so the offset moves by the length the string decoder
            // reports.
            var res = BinaryData.GetValueFunc(typeof(string))(origin, seek);
            seek += res.Length;
            obj = res.Obj as string;
        }
        #endregion

        /// <summary>
        /// Sorts the type into one of three kinds. IBinary types keep no field list, and extended
        /// types keep only their single decoder at index 0. For any other type, every instance
        /// field, public or not, is sorted by name so that encoder and decoder agree on the layout.
        /// </summary>
        protected ClassHeader(Type type)
        {
            if (typeof(IBinary).IsAssignableFrom(type))
            {
                _isIBinary = true;
                return;
            }
            if (BinaryData.IsExtended(type))
            {
                _isExtended = true;
                _getValueFuncs.Add(BinaryData.GetValueFunc(type));
                return;
            }
            var fieldsInfos = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.Name);
            foreach (var info in fieldsInfos)
            {
                // Public fields are included unless marked NonSerialized; non-public fields are
                // included only when they carry Unity's SerializeField attribute, inherited
                // attributes included.
                if (info.IsPublic && info.IsNotSerialized)
                    continue;
                if (!info.IsPublic && info.GetCustomAttributes(typeof(SerializeField), true).Length == 0)
                    continue;

                // _fields and _getValueFuncs are filled together, so during decoding index i in
                // one list matches index i in the other.
                _fields.Add(info);
                _getValueFuncs.Add(BinaryData.GetValueFunc(info.FieldType));

                // A fixed-width field adds its size to both bounds. For a type with an int and a
                // Vector3, if GetSizeOfType reports 4 and 12, both bounds end at 16, so only
                // exactly 16 remaining bytes pass the decode check.
                if (UnityBitConverter.ImplementedTypes.Contains(info.FieldType))
                {
                    _minSize += UnityBitConverter.GetSizeOfType(info.FieldType);
                    if (_maxSize != int.MaxValue)
                        _maxSize += UnityBitConverter.GetSizeOfType(info.FieldType);
                }
                else
                {
                    // A variable-size field adds a small minimum, 2 for a string and 1 otherwise,
                    // and raises the maximum to int.MaxValue. The guard above then stops later
                    // fixed fields from adding to it and overflowing. An int plus a string gives a
                    // minimum of 6 and no practical maximum.
                    if (info.FieldType == typeof(string))
                        _minSize += 2;
                    else
                        _minSize += 1;
                    _maxSize = int.MaxValue;
                }
            }
        }

        private bool _isIBinary = false;
        private bool _isExtended = false;
        private List<FieldInfo> _fields = new List<FieldInfo>();
        private List<Func<byte[], int,  BinaryData.ResultWithLength>> _getValueFuncs = new List<Func<byte[], int, BinaryData.ResultWithLength>>();

        /// <summary>
        /// Bounds on how many bytes a reflected instance may take, checked against the bytes
        /// remaining when decoding starts.
        /// </summary>
        private int _minSize = 0;
        private int _maxSize = 0;
        internal int MaxSize { get { return _maxSize; } }

        #region GetBytes

        // Generic get bytes
        public static byte[] GetBytes<T>(T target)
        {
            // The checks run in order: primitive table, self-serializing IBinary, extended
            // handler, and only then per-field reflection.
            if (BinaryData.IsPrimitive(typeof(T)))
                return BinaryData.GetBytesFuncs[typeof(T)](target);
            var ch = ClassHeader.Get(typeof(T));
            if (ch._isIBinary)
                return (target as IBinary).GetBytes();
            if (ch._isExtended)
                return BinaryData.GetBytes(typeof(T), target);

            // Field bytes are appended in the cached name order. Each field is encoded by
            // BinaryData from its declared type, not its runtime type.
            IEnumerable<byte> data = UnityBitConverter.BaseData();

            foreach (var field in ch._fields)
            {
                var fieldValue = field.GetValue(target);
                data = UnityBitConverter.Concat(data, BinaryData.GetBytes(field.FieldType, fieldValue));
            }

            return data.ToArray();
        }
        /// <summary>
        /// Same as the generic form, but driven by a runtime Type for callers that hold only an
        /// object.
        /// </summary>
        public static byte[] GetBytes(object target, Type type)
        {
            if (BinaryData.IsPrimitive(type))
                return BinaryData.GetBytesFuncs[type](target);
            var ch = ClassHeader.Get(type);
            if (ch._isIBinary)
                return (target as IBinary).GetBytes();
            if (ch._isExtended)
                return BinaryData.GetBytes(type, target);

            IEnumerable<byte> data = UnityBitConverter.BaseData();

            foreach (var field in ch._fields)
            {
                var fieldValue = field.GetValue(target);
                data = UnityBitConverter.Concat(data, BinaryData.GetBytes(field.FieldType, fieldValue));
            }

            return data.ToArray();
        }
        #endregion

        #region FromBytes
        // Generic from bytes
        public static void FromBytes<T>(ref T obj, byte[] origin, ref int seek)
        {
            // Primitives come from the BinaryData decoder table and replace obj outright.
            if (BinaryData.IsPrimitive(typeof(T)))
            {
                var val = BinaryData.FromBytesFuncs[typeof(T)](origin, seek);
                seek += val.Length;
                obj = (T) val.Obj;
            }
            else
            {
                var ch = ClassHeader.Get(typeof(T));

                if (ch._isIBinary)
                {
                    // IBinary types decode into the existing obj, which must therefore already be
                    // an instance, and return how many bytes they read.
                    seek += (obj as IBinary).FromBytes(origin, seek);
                }
                else if (ch._isExtended)
                {
                    var val = ch._getValueFuncs[0](origin, seek);
                    seek += val.Length;
                    obj = (T)val.Obj;
                }
                else
                {
                    // The bounds check counts every byte from seek to the end of origin, so the
                    // instance is expected to be the last thing in the buffer. With both bounds at
                    // 16, 20 remaining bytes throw as too big.
                    var byteSize = origin.Count() - seek;
                    if (ch._minSize > byteSize)
                        throw new OperationCanceledException("[Networking] Received packet is too small");
                    else if (ch._maxSize < byteSize)
                        throw new OperationCanceledException("[Networking] Received packet is too big");
                    
                    object target = obj; // a struct is set through this one box, then copied back
                    for (int i = 0; i < ch._fields.Count; i++)
                    {
                        // The offset advances even when a field decodes to null; such a field
                        // keeps the value it already had.
                        var val = ch._getValueFuncs[i](origin, seek);
                        seek += val.Length;

                        if (val == null || val.Obj == null)
                            continue;

                        ch._fields[i].SetValue(target, val.Obj);
                    }
                    obj = (T)target;
                }
            }
        }
        /// <summary>
        /// Runtime-typed variant. The reflected branch sets fields directly on obj, which also
        /// works for structs because obj already holds the boxed value.
        /// </summary>
        public static void FromBytes(Type type, ref object obj, byte[] origin, ref int seek)
        {
            if (BinaryData.IsPrimitive(type))
            {
                var val = BinaryData.FromBytesFuncs[type](origin, seek);
                seek += val.Length;
                obj = val.Obj;
            }
            else
            {
                var ch = ClassHeader.Get(type);

                if (ch._isIBinary)
                {
                    seek += (obj as IBinary).FromBytes(origin, seek);
                }
                else if (ch._isExtended)
                {
                    var val = ch._getValueFuncs[0](origin, seek);
                    seek += val.Length;
                    obj = val.Obj;
                }
                else
                {
                    var byteSize = origin.Count() - seek;
                    if (ch._minSize > byteSize)
                        throw new OperationCanceledException("[Networking] Received packet is too small ("+byteSize+" < "+ch._minSize+")");
                    else if (ch._maxSize < byteSize)
                        throw new OperationCanceledException("[Networking] Received packet is too big ("+byteSize+" > "+ch._maxSize+")");

                    for (int i = 0; i < ch._fields.Count; i++)
                    {
                        var val = ch._getValueFuncs[i](origin, seek);
                        seek += val.Length;

                        if (val == null || val.Obj == null)
                            continue;

                        ch._fields[i].SetValue(obj, val.Obj);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh instance first, so the IBinary and reflected paths have an object to
        /// fill.
        /// </summary>
        public static T FromBytes<T>(byte[] origin, ref int seek) where T : new ()
        {
            T val = new T();
            FromBytes<T>(ref val, origin, ref seek);
            return val;
        }
        public static T PrimitiveFromBytes<T>(byte[] origin, ref int seek)
        {
            // Starts from default(T), so it suits the primitive and extended paths, which assign
            // obj rather than fill it.
            T val = default(T);
            FromBytes<T>(ref val, origin, ref seek);
            return val;
        }

        #endregion
    }
}
