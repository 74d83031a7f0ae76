/*
 * Unsigned counterpart of SGID: a 16-bit id from 0 to 65535 that compares, hashes, converts
 * implicitly to and from ushort, and reads or writes itself as two bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EVLETEC.Wonderland
{
    public class USGID : IEquatable<USGID>, IEquatable<ushort>, IGID, IBinary
    {
        public ushort Value;

        public USGID() { }
        public USGID(ushort value)
        {
            Value = value;
        }

        public static implicit operator ushort(USGID v)
        {
            return v.Value;
        }

        public static implicit operator USGID(ushort v)
        {
            return new USGID(v);
        }

        public bool Equals(USGID other)
        {
            return Value == other.Value;
        }

        public bool Equals(ushort other)
        {
            return Value == other;
        }

        public override int GetHashCode()
        {
            // The ushort widens to a non-negative int, a distinct hash for each of the 65536
            // values.
            return Value;
        }

        public byte[] GetBytes()
        {
            return UnityBitConverter.GetBytes(Value);
        }

        public int FromBytes(byte[] origin, int seek)
        {
            Value = UnityBitConverter.ToUInt16(origin, seek);
            // Returns 2 so the caller moves its read offset past this id, for example from 8 to
            // 10.
            return sizeof(ushort);
        }

        public override string ToString()
        {
            return "USGID: " + Value;
        }
    }
}
