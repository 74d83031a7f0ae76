// Stand-in for Unity's serializer rules: which fields Unity serializes (public or [SerializeField], not static,
// const, readonly or [NonSerialized], of a serializable type), the defaults it gives them, and deep copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour)
                                     && t != typeof(ScriptableObject) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
                    list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => !x.IsInitOnly && !x.IsNotSerialized && (x.IsPublic || x.IsDefined(typeof(SerializeField), true)) && IsSerializable(x.FieldType)));
                return s_fields[type] = list.ToArray();
            }
        }

        internal static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        internal static bool IsSerializable(Type t, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return !element && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializable(e, true);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                   && !(t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t));
        }

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && ElementType(t) == null;

        // Unity gives serialized fields left null an empty string, an empty array or list, or a new instance.
        internal static void InitializeFields(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var v = f.GetValue(o);
                if (v == null)
                {
                    var t = f.FieldType;
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (ElementType(t) != null || IsPlainClass(t) && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
                    if (v != null) f.SetValue(o, v);
                }
                if (v != null && IsPlainClass(f.FieldType)) InitializeFields(v, depth + 1);
            }
        }

        // Copies the serialized fields of src into dst, deeply; object references found in map are remapped.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map = null)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
            if (src is Behaviour b && dst is Behaviour d) d.m_enabled = b.m_enabled;
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                // A null string or plain-class value copies as null here; Unity's serializer,
                // which Instantiate goes through, would give the copy an empty string or a new
                // instance.
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                    return arr;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(Copy(x, map));
                    return list;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            var copy = type.IsValueType ? Activator.CreateInstance(type) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            foreach (var f in Fields(type)) f.SetValue(copy, Copy(f.GetValue(v), map));
            return copy;
        }
    }
}
