/*
 * Converts values to and from byte arrays for networking. Two lookup tables are filled once in the
 * static constructor. They map each registered type to a writer, and to a reader that returns the
 * decoded value with the number of bytes it consumed. GetBytes(Type, object) and
 * GetValueFunc(Type) check types in the same order: registered type, dictionary, collection, then
 * class-level handling, and they call themselves again for elements, keys and values. Collections
 * carry a count header, dictionaries are written as a key block followed by a value block, and
 * readers walk a shared buffer by adding each result's Length to their seek position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland.Networking
{
    public static class BinaryData
    {
        /// <summary>
        /// Pairs a decoded value with the number of bytes it took up from the seek position it was
        /// read at; callers add Length to their offset to reach the next value.
        /// </summary>
        public class ResultWithLength
        {
            public object Obj;
            public int Length;

            public ResultWithLength(object obj, int length)
            {
                Obj = obj;
                Length = length;
            }
        }

        /// <summary>
        /// Writers keyed by exact runtime type; a subtype or a type not registered here falls
        /// through to the dictionary, collection or class paths in GetBytes(Type, object).
        /// </summary>
        public static readonly Dictionary<Type, Func<object, byte[]>> GetBytesFuncs;
        /// <summary>
        /// Readers take the buffer and a start index; the length each one reports must equal what
        /// the matching writer emits, or every value read after it lands on the wrong bytes.
        /// </summary>
        public static readonly Dictionary<Type, Func<byte[], int, ResultWithLength>> FromBytesFuncs;

        /// <summary>
        /// Both tables are filled with the same set of types, so IsPrimitive also tells whether a
        /// registered reader exists.
        /// </summary>
        static BinaryData()
        {
            GetBytesFuncs = new Dictionary<Type, Func<object, byte[]>>();
            GetBytesFuncs[typeof(bool)] = (value) =>
            {
                return UnityBitConverter.GetBytes((bool)value);
            };

            GetBytesFuncs[typeof(byte)] = (value) =>
            {
                return UnityBitConverter.GetBytes((byte)value);
            };

            GetBytesFuncs[typeof(char)] = (value) =>
            {
                return UnityBitConverter.GetBytes((char)value);
            };

            GetBytesFuncs[typeof(short)] = (value) =>
            {
                return UnityBitConverter.GetBytes((short)value);
            };

            GetBytesFuncs[typeof(int)] = (value) =>
            {
                return UnityBitConverter.GetBytes((int)value);
            };

            GetBytesFuncs[typeof(long)] = (value) =>
            {
                return UnityBitConverter.GetBytes((long)value);
            };

            GetBytesFuncs[typeof(ushort)] = (value) =>
            {
                return UnityBitConverter.GetBytes((ushort)value);
            };

            GetBytesFuncs[typeof(uint)] = (value) =>
            {
                return UnityBitConverter.GetBytes((uint)value);
            };

            GetBytesFuncs[typeof(ulong)] = (value) =>
            {
                return UnityBitConverter.GetBytes((ulong)value);
            };

            GetBytesFuncs[typeof(float)] = (value) =>
            {
                return UnityBitConverter.GetBytes((float)value);
            };

            GetBytesFuncs[typeof(double)] = (value) =>
            {
                return UnityBitConverter.GetBytes((double)value);
            };

            GetBytesFuncs[typeof(Vector2)] = (value) =>
            {
                return UnityBitConverter.GetBytes((Vector2)value);
            };

            GetBytesFuncs[typeof(Vector3)] = (value) =>
            {
                return UnityBitConverter.GetBytes((Vector3)value);
            };

            // Only the mask's integer value is written, and the reader rebuilds the LayerMask from
            // those 4 bytes.
            GetBytesFuncs[typeof(LayerMask)] = (value) =>
            {
                return UnityBitConverter.GetBytes(((LayerMask)value).value);
            };

            GetBytesFuncs[typeof(Quaternion)] = (value) =>
            {
                return UnityBitConverter.GetBytes((Quaternion)value);
            };

            GetBytesFuncs[typeof(Color)] = (value) =>
            {
                return UnityBitConverter.GetBytes((Color)value);
            };

            // Goes through the string overload below so the text gets its length prefix.
            GetBytesFuncs[typeof(string)] = (value) =>
            {
                return BinaryData.GetBytes((string)value);
            };

            GetBytesFuncs[typeof(SGID)] = (value) =>
            {
                return UnityBitConverter.GetBytes((value as SGID).Value);
            };

            GetBytesFuncs[typeof(USGID)] = (value) =>
            {
                return UnityBitConverter.GetBytes((value as USGID).Value);
            };

            FromBytesFuncs = new Dictionary<Type, Func<byte[], int, ResultWithLength>>();
            // The second argument to ResultWithLength is the fixed byte size of each type, for
            // example 1 for bool, 4 for int and 12 for Vector3.
            FromBytesFuncs[typeof(bool)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_bool(origin, seek), 1);
            };

            FromBytesFuncs[typeof(byte)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_byte(origin, seek), 1);
            };

            FromBytesFuncs[typeof(char)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_char(origin, seek), 2);
            };

            FromBytesFuncs[typeof(short)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_short(origin, seek), 2);
            };

            FromBytesFuncs[typeof(int)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_int(origin, seek), 4);
            };

            FromBytesFuncs[typeof(long)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_long(origin, seek), 8);
            };

            FromBytesFuncs[typeof(ushort)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_ushort(origin, seek), 2);
            };

            FromBytesFuncs[typeof(uint)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_uint(origin, seek), 4);
            };

            FromBytesFuncs[typeof(ulong)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_ulong(origin, seek), 8);
            };

            FromBytesFuncs[typeof(float)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_float(origin, seek), 4);
            };

            FromBytesFuncs[typeof(double)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_double(origin, seek), 8);
            };

            FromBytesFuncs[typeof(Vector2)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_Vector2(origin, seek), 8);
            };

            FromBytesFuncs[typeof(Vector3)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_Vector3(origin, seek), 12);
            };

            FromBytesFuncs[typeof(LayerMask)] = (origin, seek) =>
            {
                return new ResultWithLength((LayerMask)UnityBitConverter.To_int(origin, seek), 4);
            };

            FromBytesFuncs[typeof(Quaternion)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_Quaternion(origin, seek), 12);
            };

            FromBytesFuncs[typeof(Color)] = (origin, seek) =>
            {
                return new ResultWithLength(UnityBitConverter.To_Color(origin, seek), 16);
            };

            // Strings are a ushort character count followed by 2 bytes per character; for example
            // "hi" reads a prefix of 2 and reports 2 + 2 * 2 = 6 bytes consumed.
            FromBytesFuncs[typeof(string)] = (origin, seek) =>
            {
                var length = UnityBitConverter.To_ushort(origin, seek);
                // The characters start after the 2-byte prefix, so seek is moved past it before
                // the text is read.
                seek += 2;
                return new ResultWithLength(UnityBitConverter.To_string(origin, seek, length), 2 + length * 2);
            };

            FromBytesFuncs[typeof(SGID)] = (origin, seek) =>
            {
                return new ResultWithLength((SGID)UnityBitConverter.To_short(origin, seek), 2);
            };

            FromBytesFuncs[typeof(USGID)] = (origin, seek) =>
            {
                return new ResultWithLength((USGID)UnityBitConverter.To_ushort(origin, seek), 2);
            };
        }

        /// <summary>
        /// True only for types with a registered writer, which excludes collections and classes.
        /// </summary>
        public static bool IsPrimitive(Type type)
        {
            return GetBytesFuncs.ContainsKey(type);
        }

        public static bool IsExtended(Type type)
        {
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                return true;
            }

            if (typeof(ICollection).IsAssignableFrom(type))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks a writer in a fixed order. IDictionary is tested before ICollection because every
        /// IDictionary is also an ICollection and would otherwise be written without its key and
        /// value blocks.
        /// </summary>
        public static byte[] GetBytes(Type type, object value)
        {
            if (GetBytesFuncs.ContainsKey(type))
            {
                return GetBytesFuncs[type].Invoke(value);
            }

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                return GetBytes(value as IDictionary);
            }

            if (typeof(ICollection).IsAssignableFrom(type))
            {
                return GetBytes(value as ICollection);
            }

            // Any exception from the class-level writer is swallowed so that the dynamic fallback
            // below still gets a chance.
            try
            {
                return ClassHeader.GetBytes(value, type);
            }
            catch
            { }

            // Last resort. It can return null when no overload matches the runtime type.
            return GetBytes<object>(value);
        }

        /// <summary>
        /// The prefix holds value.Length as a ushort, which matches the reader registered for
        /// string.
        /// </summary>
        public static byte[] GetBytes(string value)
        {
            return new List<byte>().Concat(UnityBitConverter.GetBytes((ushort)value.Length)).Concat(UnityBitConverter.GetBytes(value)).ToArray();
        }

        /// <summary>
        /// Writes the element count. Counts up to 250 take one byte; larger counts take the marker
        /// byte 253 followed by a 4-byte int, so 3 becomes [3] and 300 becomes 5 bytes.
        /// </summary>
        private static void CreateArrayHeader(ref IEnumerable<byte> response, ICollection values)
        {
            int length = values.Count;
            if (length > 250)
            {
                response = response.Concat(new byte[] { 253 });
                response = response.Concat(UnityBitConverter.GetBytes(length));
            }
            else
            {
                response = response.Concat(new byte[] { (byte)(length) });
            }
        }

        /// <summary>
        /// Every item is written with the declared element type rather than its own runtime type,
        /// so the reader can decode items with a single element reader.
        /// </summary>
        public static byte[] GetBytes(ICollection values)
        {
            // Arrays use their element type; any other collection is expected to name its element
            // type as its first generic argument.
            var type = values.GetType().IsArray ? values.GetType().GetElementType() : values.GetType().GetGenericArguments()[0];

            IEnumerable<byte> response = new List<byte>();
            CreateArrayHeader(ref response, values);

            foreach (var item in values)
            {
                response = response.Concat(BinaryData.GetBytes(type, item));
            }
            return response.ToArray();
        }

        /// <summary>
        /// Writes a count header and all keys, then a count header and all values. The reader
        /// rebuilds pairs by index, so this relies on Keys and Values enumerating in matching
        /// order.
        /// </summary>
        public static byte[] GetBytes(IDictionary values)
        {
            var typeK = values.GetType().GetGenericArguments()[0];
            var typeV = values.GetType().GetGenericArguments()[1];

            IEnumerable<byte> response = new List<byte>();
            var keys = values.Keys;
            CreateArrayHeader(ref response, keys);
            foreach (var item in keys)
            {
                response = response.Concat(GetBytes(typeK, item));
            }

            var valuesI = values.Values;
            CreateArrayHeader(ref response, valuesI);
            foreach (var item in valuesI)
            {
                response = response.Concat(GetBytes(typeV, item));
            }
            return response.ToArray();
        }

        /// <summary>
        /// Sends the value to the overload for its runtime type, then to UnityBitConverter's
        /// overloads, both through dynamic binding that is resolved at run time.
        /// </summary>
        public static byte[] GetBytes<T>(T value)
        {
            object obj = value;

            try
            {
                if (obj?.GetType() != typeof(T)) // else it binds back to this method
                    return GetBytes((dynamic)obj);
            }
            catch { }

            // Reached when the runtime type equals T or when the first dynamic call failed to bind
            // or threw.
            try
            {
                return UnityBitConverter.GetBytes((dynamic)obj);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns a reader for the type and does not read anything itself. Readers for nested
        /// types are looked up again each time the returned function runs.
        /// </summary>
        public static Func<byte[], int, ResultWithLength> GetValueFunc(Type type)
        {
            if (BinaryData.FromBytesFuncs.ContainsKey(type))
            {
                return BinaryData.FromBytesFuncs[type];
            }

            // Decodes the two blocks written by GetBytes(IDictionary) by reading them as lists of
            // the key and value types.
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                return (origin, seek) =>
                {
                    var typeK = type.GetGenericArguments()[0];
                    var resultK = BinaryData.GetValueFunc(typeof(List<>).MakeGenericType(typeK))(origin, seek);
                    var typeV = type.GetGenericArguments()[1];
                    // The value block starts right after the key block, so its start is seek plus
                    // the bytes the key list consumed.
                    var resultV = BinaryData.GetValueFunc(typeof(List<>).MakeGenericType(typeV))(origin, seek + resultK.Length);
                    // Requires the dictionary type to have a parameterless constructor.
                    var dicRes = Activator.CreateInstance(type) as IDictionary;

                    if (resultK.Obj is IList && resultV.Obj is IList)
                    {
                        var listK = resultK.Obj as IList;
                        var listV = resultV.Obj as IList;

                        // Pairs keys and values by position, so the key at index i gets the value
                        // at index i.
                        for (int i = 0; i < listK.Count; i++)
                        {
                            dicRes.Add(listK[i], listV[i]);
                        }
                    }

                    // Consumed length covers both blocks, headers included.
                    return new ResultWithLength(dicRes, resultK.Length + resultV.Length);
                };
            }

            if (typeof(ICollection).IsAssignableFrom(type))
            {
                return (origin, seek) =>
                {
                    // Reads the header written by CreateArrayHeader; offset counts header bytes
                    // first and then element bytes.
                    int totalLength = UnityBitConverter.To_byte(origin, seek);
                    var offset = 1;
                    // The value 253 marks a 4-byte count, so offset grows to 5 before the first
                    // element.
                    if (totalLength == 253)
                    {
                        totalLength = UnityBitConverter.To_int(origin, seek + offset);
                        offset += 4;
                    }

                    var typeV = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

                    // Arrays are allocated at their final size and filled by index; other
                    // collections are made with a parameterless constructor and filled with Add.
                    var res = (type.IsArray ? Array.CreateInstance(typeV, totalLength) : Activator.CreateInstance(type)) as IList;

                    // An empty collection reports only its header bytes as consumed.
                    if (totalLength == 0)
                    {
                        return new ResultWithLength(res, offset);
                    }

                    ResultWithLength builder;

                    for (int i = 0; i < totalLength; i++)
                    {
                        // Each element starts where the previous one ended. For example,
                        // [2][int][int] gives offsets 1, 5 and then 9 in total.
                        builder = BinaryData.GetValueFunc(typeV).Invoke(origin, seek + offset);
                        offset += builder.Length;
                        if (type.IsArray) res[i] = builder.Obj; else res.Add(builder.Obj);
                    }

                    return new ResultWithLength(res, offset);
                };
            }

            // Types that expose a public FromBytes method decode themselves, and the int it
            // returns is taken as the number of bytes consumed.
            if (type.GetMethod("FromBytes") != null)
            {
                return (origin, seek) =>
                {
                    try
                    {
                        dynamic temp = Activator.CreateInstance(type);
                        int res = temp.FromBytes(origin, seek);

                        return new ResultWithLength(temp, res);
                    }
                    catch { }
                    // On any exception this reader returns null rather than a ResultWithLength.
                    return null;
                };
            }

            // Fallback for other types: a new instance is filled through ClassHeader, which moves
            // position forward as it reads.
            return (origin, seek) =>
            {
                try
                {
                    var temp = Activator.CreateInstance(type);
                    var position = seek;
                    var size = ClassHeader.Get(type).MaxSize; // a fixed-size class reads its own bytes, not those after it
                    // int.MaxValue is treated as no fixed size, so the whole buffer is passed in
                    // that case.
                    ClassHeader.FromBytes(type, ref temp, size == int.MaxValue ? origin : origin.Take(seek + size).ToArray(), ref position);
                    // Consumed length is how far ClassHeader moved position from the starting
                    // seek.
                    return new ResultWithLength(temp, position - seek);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                // After a logged error the result has no value and a length of 0, so a caller
                // adding Length stays at the same offset.
                return new ResultWithLength(null, 0);
            };
        }
    }
}
