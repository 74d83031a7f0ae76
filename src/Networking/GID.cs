/*
 * Pairs a 32-bit Value with a wire width of 16, 24 or 32 bits, and that width decides how many
 * bytes GetBytes writes and FromBytes reads. DefaultIdGenerator hands out sequential identifiers
 * through IIdGenerator. Equality and hashing look only at Value, not at the width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVLETEC.Wonderland
{
    public class GID: IEquatable<GID>, IGID, IBinary
    {
        public enum Type
        {
            uint16,
            uint24,
            uint32
        }

        public class DefaultIdGenerator : IIdGenerator
        {
            /// <summary>
            /// Take pre-increments this, so the first identifier issued is 1. It counts in 32 bits
            /// whatever the chosen width.
            /// </summary>
            protected UInt32 _current = 0;
            protected Type _type = Type.uint24;

            public DefaultIdGenerator(Type type = Type.uint24)
            {
                _type = type;
            }

            public virtual GID Take()
            {
                return new GID(++_current, _type);
            }
        }

        public interface IIdGenerator
        {
            GID Take();
        }

        public UInt32 Value;

        public int ByteNumber
        {
            get
            {
                switch (NetDataType)
                {
                    case Type.uint16: return sizeof(UInt16);
                    case Type.uint24: return 3;
                    default: return sizeof(UInt32);
                }
            }
        }

        public Type NetDataType = Type.uint24;

        public GID() { }
        public GID(UInt32 value, Type type = Type.uint24)
        {
            Value = value;
            NetDataType = type;
        }

        /// <summary>
        /// Compares Value only, so GID(5, uint16) equals GID(5, uint32).
        /// </summary>
        public bool Equals(GID other)
        {
            return Value == other.Value;
        }

        /// <summary>
        /// Uses the value bits as the hash; values above int.MaxValue wrap to negatives in the
        /// default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Value;
        }

        public override string ToString()
        {
            return "GID[" + NetDataType + "]: " + Value;
        }

        /// <summary>
        /// For narrow widths, keeps the first bytes of BitConverter's four-byte output, which are
        /// the low-order bytes on a little-endian host; 0x01020304 as uint24 gives 04 03 02 and
        /// drops 01.
        /// </summary>
        public byte[] GetBytes()
        {
            if (NetDataType == Type.uint32)
                return UnityBitConverter.GetBytes(Value);
            else if (NetDataType == Type.uint24)
            {
                byte[] r = BitConverter.GetBytes(Value);
                return new byte[] { r[0], r[1], r[2] };
            }
            else if (NetDataType == Type.uint16)
            {
                byte[] r = BitConverter.GetBytes(Value);
                return new byte[] { r[0], r[1] };
            }
            return new byte[0];
        }

        /// <summary>
        /// Returns the byte count consumed so the caller can advance seek; narrow widths get zero
        /// high bytes before the UInt32 is rebuilt.
        /// </summary>
        public int FromBytes(byte[] origin, int seek = 0)
        {
            if (NetDataType == Type.uint32)
            {
                Value = UnityBitConverter.ToUInt32(origin, seek);
                return 4;
            }
            else if (NetDataType == Type.uint24)
            {
                byte[] b = new byte[] {
                UnityBitConverter.ToByte(origin, seek),
                UnityBitConverter.ToByte(origin, seek + 1),
                UnityBitConverter.ToByte(origin, seek + 2),
                0
            };
                Value = BitConverter.ToUInt32(b, 0);
                return 3;
            }
            else if (NetDataType == Type.uint16)
            {
                byte[] b = new byte[] {
                UnityBitConverter.ToByte(origin, seek),
                UnityBitConverter.ToByte(origin, seek + 1),
                0,
                0
            };
                Value = BitConverter.ToUInt32(b, 0);
                return sizeof(UInt16);
            }
            return 0;
        }

        /// <summary>
        /// Yields bits most significant first, doubling b to shift the next bit to the top; 0xA0
        /// gives 1,0,1,0,0,0,0,0.
        /// </summary>
        private IEnumerable<bool> GetBits(byte b)
        {
            for (int i = 0; i < 8; i++)
            {
                yield return (b & 0x80) != 0;
                b *= 2;
            }
        }

        /// <summary>
        /// Adds a space after every fourth bit, so those bits print as "1010 0000 " with a trailing
        /// space.
        /// </summary>
        private String FormatBools(bool[] bs)
        {
            String str = "";
            for (int i = 0; i < bs.Length; i++)
            {
                str += (bs[i] ? "1" : "0");
                if (i % 4 == 3)
                    str += " ";
            }
            return str;
        }

        private String FormatBytes(byte[] bs)
        {
            return FormatBools(bs.SelectMany(GetBits).ToArray());
        }
    }
}
