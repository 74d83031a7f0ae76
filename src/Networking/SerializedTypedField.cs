/*
 * Stores a serialized value together with a reference to its runtime type, so the value can be
 * rebuilt without the caller knowing the type.
 */
using EVLETEC.Wonderland.Networking;
using System;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class SerializedTypedField
    {
        public TypeRef Type;
        public SerializedField Data;

        public SerializedTypedField(object obj, Type type)
        {
            Type = type;
            Data = new SerializedField(obj, type);
        }

        public object Extract()
        {
            // Returns null when no type is recorded; otherwise Activator must be able to construct
            // the type.
            if (Type != null && Type.Type != null)
            {
                object o = Activator.CreateInstance(Type);
                Data.Extract(Type, ref o);
                return o;
            }
            return null;
        }
    }
}
