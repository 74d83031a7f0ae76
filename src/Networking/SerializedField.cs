/*
 * Holds one value that ClassHeader serialized to bytes and rebuilds it on demand, either by
 * filling an existing instance by reference, by building a new one, or by reading a primitive.
 */
using EVLETEC.Wonderland.Networking;
using System;
using System.Text;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class SerializedField
    {
        public byte[] Data;

        public SerializedField(object obj, Type type)
        {
            Data = ClassHeader.GetBytes(obj, type);
        }

        public void Extract<T>(ref T o)
        {
            // Each extraction starts at offset 0, because Data holds exactly one serialized value.
            int seek = 0;
            ClassHeader.FromBytes(ref o, Data, ref seek);
        }

        public void Extract(Type type, ref object o)
        {
            int seek = 0;
            ClassHeader.FromBytes(type, ref o, Data, ref seek);
        }

        public T Extract<T>() where T: new()
        {
            int seek = 0;
            return ClassHeader.FromBytes<T>(Data, ref seek);
        }

        public T ExtractPrimitive<T>()
        {
            int seek = 0;
            return ClassHeader.PrimitiveFromBytes<T>(Data, ref seek);
        }
    }
}
