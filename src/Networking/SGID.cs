/*
 * Wraps a 16-bit signed id so it can be compared, hashed, and read from or written to bytes, and
 * converts implicitly to and from short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVLETEC.Wonderland
{
    public class SGID: IEquatable<SGID>, IEquatable<short>, IGID, IBinary
    {
        public short Value;

        public SGID() { }
        public SGID(short value) 
        {
            Value = value;
        }

        public static implicit operator short(SGID v)
        {
            return v.Value;
        }

        public static implicit operator SGID(short v)
        {
            return new SGID(v);
        }

        public bool Equals(SGID other)
        {
            return Value == other.Value;
        }

        public bool Equals(short other)
        {
            return Value == other;
        }

        public override int GetHashCode()
        {
            // Equal values give equal hashes; negative ids give negative hash codes.
            return Value;
        }

        public byte[] GetBytes()
        {
            return UnityBitConverter.GetBytes(Value);
        }

        public int FromBytes(byte[] origin, int seek)
        {
            Value = UnityBitConverter.ToInt16(origin, seek);
            // Returns the two bytes consumed so the caller can advance: with seek 4 it reads bytes
            // 4 and 5, and the next field starts at 6.
            return sizeof(short);
        }

        public override string ToString()
        {
            return "SGID: " + Value;
        }
    }
}
