// Stand-in for Unity's SerializedObject/SerializedProperty: a view over the serialized fields of the targets
// (the rules of UnityEngine's serializer stand-in), with Unity's property paths ("a.b", "list.Array.data[2]").
// Values are read from the first target and written through to every target at once; ApplyModifiedProperties
// reports whether anything was written since the last call, then the targets are deserialized again
// (ISerializationCallbackReceiver.OnAfterDeserialize). A GameObject shows its component slots as "m_Component".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public enum SerializedPropertyType
    {
        Generic = -1, Integer = 0, Boolean = 1, Float = 2, String = 3, Color = 4, ObjectReference = 5, LayerMask = 6, Enum = 7,
        Vector2 = 8, Vector3 = 9, Vector4 = 10, Rect = 11, ArraySize = 12, Character = 13, Quaternion = 17
    }

    public enum InspectorMode { Normal, Debug, DebugInternal }

    public class SerializedObject : IDisposable
    {
        readonly Object[] m_Targets;
        internal bool m_Modified;

        public SerializedObject(Object obj) : this(new[] { obj }) { }

        public SerializedObject(Object[] objs) => m_Targets = objs;

        public Object targetObject => m_Targets.FirstOrDefault();

        public Object[] targetObjects => m_Targets;

        public bool isEditingMultipleObjects => m_Targets.Length > 1;

        public bool hasModifiedProperties => m_Modified;

        internal InspectorMode inspectorMode { get; set; }

        public void Update() { }

        public bool UpdateIfRequiredOrScript() => false;

        public bool ApplyModifiedProperties()
        {
            bool modified = m_Modified;
            m_Modified = false;
            if (modified)
                foreach (var t in m_Targets) AfterDeserialize(t, 0);
            if (modified && !Application.isPlaying)
                foreach (var t in m_Targets) Engine.SendMessage(t, "OnValidate");
            return modified;
        }

        static void AfterDeserialize(object o, int depth)
        {
            if (depth > 7) return;
            foreach (var f in UnityEngine.SerializedFields.Fields(o.GetType()))
            {
                var v = f.GetValue(o);
                if (v is IList l)
                    foreach (var x in l) { if (x != null && !IsLeaf(x.GetType())) AfterDeserialize(x, depth + 1); }
                else if (v != null && !IsLeaf(v.GetType())) AfterDeserialize(v, depth + 1);
            }
            if (o is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
        }

        static bool IsLeaf(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t);

        public bool ApplyModifiedPropertiesWithoutUndo() => ApplyModifiedProperties();

        public void SetIsDifferentCacheDirty() { }

        public SerializedProperty GetIterator() => new SerializedProperty(this, new SerializedProperty.Step[0]);

        public SerializedProperty FindProperty(string propertyPath) => GetIterator().Find(propertyPath);

        public void Dispose() { }
    }

    public class SerializedProperty
    {
        internal struct Step
        {
            public FieldInfo Field;
            public int Index;
            public string Alias;
            public string Name => Alias ?? (Field != null ? Field.Name : $"data[{Index}]");
        }

        readonly SerializedObject m_Owner;
        Step[] m_Path;

        internal SerializedProperty(SerializedObject owner, Step[] path)
        {
            m_Owner = owner;
            m_Path = path;
        }

        public SerializedObject serializedObject => m_Owner;

        public string name => m_Path.Length == 0 ? "" : m_Path[m_Path.Length - 1].Name;

        public string displayName => ObjectNames.NicifyVariableName(name);

        public string tooltip => (m_Path.LastOrDefault().Field?.GetCustomAttribute<TooltipAttribute>())?.tooltip ?? "";

        public string propertyPath => string.Join(".", m_Path.Select(s => s.Field != null ? s.Name : "Array." + s.Name));

        public int depth => m_Path.Length - 1;

        public bool isExpanded { get; set; }

        public bool editable => true;

        public Type FieldType => m_Path.Length == 0 ? m_Owner.targetObject.GetType()
            : m_Path[m_Path.Length - 1].Field?.FieldType ?? UnityEngine.SerializedFields.ElementType(Parent().FieldType);

        SerializedProperty Parent() => new SerializedProperty(m_Owner, m_Path.Take(m_Path.Length - 1).ToArray());

        public bool isArray => UnityEngine.SerializedFields.ElementType(FieldType) != null;

        public bool hasChildren => Children().Count > 0;

        public bool hasVisibleChildren => hasChildren;

        public bool hasMultipleDifferentValues => m_Owner.targetObjects.Select(t => Read(t)).Distinct().Count() > 1;

        public SerializedPropertyType propertyType
        {
            get
            {
                var t = FieldType;
                if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) || t == typeof(uint)) return SerializedPropertyType.Integer;
                if (t == typeof(bool)) return SerializedPropertyType.Boolean;
                if (t == typeof(float) || t == typeof(double)) return SerializedPropertyType.Float;
                if (t == typeof(string)) return SerializedPropertyType.String;
                if (t == typeof(char)) return SerializedPropertyType.Character;
                if (t.IsEnum) return SerializedPropertyType.Enum;
                if (t == typeof(Color)) return SerializedPropertyType.Color;
                if (t == typeof(LayerMask)) return SerializedPropertyType.LayerMask;
                if (t == typeof(Vector2)) return SerializedPropertyType.Vector2;
                if (t == typeof(Vector3)) return SerializedPropertyType.Vector3;
                if (t == typeof(Vector4)) return SerializedPropertyType.Vector4;
                if (t == typeof(Rect)) return SerializedPropertyType.Rect;
                if (t == typeof(Quaternion)) return SerializedPropertyType.Quaternion;
                if (typeof(Object).IsAssignableFrom(t)) return SerializedPropertyType.ObjectReference;
                return SerializedPropertyType.Generic;
            }
        }

        // Reading and writing along the path, writing value-type parents back up the chain.
        object Read(Object target)
        {
            object v = target;
            foreach (var s in m_Path) v = v == null ? null : s.Field != null ? s.Field.GetValue(v) : ((IList)v)[s.Index];
            return v;
        }

        public object boxedValue
        {
            get => Read(m_Owner.targetObject);
            set
            {
                foreach (var t in m_Owner.targetObjects) Write(t, m_Path.Length, value);
                m_Owner.m_Modified = true;
            }
        }

        void Write(object container, int count, object value)
        {
            var chain = new object[count];
            object v = container;
            for (int i = 0; i < count; i++)
            {
                chain[i] = v;
                if (i < count - 1) v = m_Path[i].Field != null ? m_Path[i].Field.GetValue(v) : ((IList)v)[m_Path[i].Index];
            }
            for (int i = count - 1; i >= 0; i--)
            {
                var s = m_Path[i];
                if (s.Field != null) s.Field.SetValue(chain[i], value);
                else ((IList)chain[i])[s.Index] = value;
                value = chain[i];
                if (!value.GetType().IsValueType) break;
            }
        }

        T Get<T>() => boxedValue is T v ? v : default;

        public int intValue { get => Convert.ToInt32(boxedValue); set => boxedValue = Convert.ChangeType(value, FieldType.IsEnum ? Enum.GetUnderlyingType(FieldType) : FieldType); }
        public long longValue { get => Convert.ToInt64(boxedValue); set => boxedValue = Convert.ChangeType(value, FieldType); }
        public bool boolValue { get => Get<bool>(); set => boxedValue = value; }
        public float floatValue { get => Convert.ToSingle(boxedValue); set => boxedValue = Convert.ChangeType(value, FieldType); }
        public double doubleValue { get => Convert.ToDouble(boxedValue); set => boxedValue = Convert.ChangeType(value, FieldType); }
        public string stringValue { get => boxedValue as string; set => boxedValue = value; }
        public Color colorValue { get => Get<Color>(); set => boxedValue = value; }
        public Vector2 vector2Value { get => Get<Vector2>(); set => boxedValue = value; }
        public Vector3 vector3Value { get => Get<Vector3>(); set => boxedValue = value; }
        public Vector4 vector4Value { get => Get<Vector4>(); set => boxedValue = value; }
        public Rect rectValue { get => Get<Rect>(); set => boxedValue = value; }
        public Quaternion quaternionValue { get => Get<Quaternion>(); set => boxedValue = value; }
        public Object objectReferenceValue { get => boxedValue as Object; set => boxedValue = value; }

        public int enumValueIndex
        {
            get => Array.IndexOf(Enum.GetValues(FieldType), boxedValue);
            set => boxedValue = Enum.GetValues(FieldType).GetValue(value);
        }

        public string[] enumNames => FieldType.IsEnum ? Enum.GetNames(FieldType) : new string[0];

        public string[] enumDisplayNames => enumNames.Select(ObjectNames.NicifyVariableName).ToArray();

        public int arraySize
        {
            get => (boxedValue as IList)?.Count ?? 0;
            set
            {
                var list = boxedValue as IList;
                var e = UnityEngine.SerializedFields.ElementType(FieldType);
                if (FieldType.IsArray)
                {
                    var a = Array.CreateInstance(e, value);
                    for (int i = 0; i < value; i++) a.SetValue(list != null && list.Count > 0 ? list[Math.Min(i, list.Count - 1)] : Default(e), i);
                    boxedValue = a;
                }
                else
                {
                    while (list.Count > value) list.RemoveAt(list.Count - 1);
                    while (list.Count < value) list.Add(list.Count > 0 ? list[list.Count - 1] : Default(e));
                    m_Owner.m_Modified = true;
                }
            }
        }

        static object Default(Type t) => t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : null;

        public SerializedProperty GetArrayElementAtIndex(int index) =>
            new SerializedProperty(m_Owner, m_Path.Concat(new[] { new Step { Index = index } }).ToArray());

        public void InsertArrayElementAtIndex(int index)
        {
            var items = ((IList)boxedValue).Cast<object>().ToList();
            items.Insert(index, items.Count > 0 ? items[Math.Max(0, index - 1)] : Default(UnityEngine.SerializedFields.ElementType(FieldType)));
            SetItems(items);
        }

        public void ClearArray() => arraySize = 0;

        public void DeleteArrayElementAtIndex(int index)
        {
            var items = ((IList)boxedValue).Cast<object>().ToList();
            items.RemoveAt(index);
            SetItems(items);
        }

        public bool MoveArrayElement(int srcIndex, int dstIndex)
        {
            var items = ((IList)boxedValue).Cast<object>().ToList();
            var x = items[srcIndex];
            items.RemoveAt(srcIndex);
            items.Insert(dstIndex, x);
            SetItems(items);
            return true;
        }

        void SetItems(List<object> items)
        {
            var e = UnityEngine.SerializedFields.ElementType(FieldType);
            if (FieldType.IsArray)
            {
                var a = Array.CreateInstance(e, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                boxedValue = a;
            }
            else
            {
                var list = (IList)boxedValue;
                list.Clear();
                foreach (var x in items) list.Add(x);
                m_Owner.m_Modified = true;
            }
        }

        internal List<SerializedProperty> Children()
        {
            if (m_Path.Length == 0 && m_Owner.targetObject is GameObject)
                return new List<SerializedProperty> { new SerializedProperty(m_Owner, new[] { new Step { Field = s_components, Index = -1, Alias = "m_Component" } }) };
            if (m_Path.Length == 0)
                return UnityEngine.SerializedFields.Fields(m_Owner.targetObject.GetType()).Select(f => Child(f)).ToList();
            var t = FieldType;
            if (isArray) return Enumerable.Range(0, arraySize).Select(GetArrayElementAtIndex).ToList();
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Namespace == "UnityEngine") return new List<SerializedProperty>();
            return UnityEngine.SerializedFields.Fields(t).Select(f => Child(f)).ToList();
        }

        static readonly FieldInfo s_components = typeof(GameObject).GetField("m_components", BindingFlags.Instance | BindingFlags.NonPublic);

        SerializedProperty Child(FieldInfo f) => new SerializedProperty(m_Owner, m_Path.Concat(new[] { new Step { Field = f, Index = -1 } }).ToArray());

        public bool Next(bool enterChildren) => NextVisible(enterChildren);

        public bool NextVisible(bool enterChildren)
        {
            if (enterChildren)
            {
                var children = Children().Where(c => m_Path.Length > 0 || !IsHidden(c)).ToList();
                if (children.Count > 0)
                {
                    m_Path = children[0].m_Path;
                    return true;
                }
            }
            while (m_Path.Length > 0)
            {
                var parent = Parent();
                var siblings = parent.Children().Where(c => parent.m_Path.Length > 0 || !IsHidden(c)).ToList();
                int i = siblings.FindIndex(s => s.propertyPath == propertyPath);
                if (i >= 0 && i + 1 < siblings.Count)
                {
                    m_Path = siblings[i + 1].m_Path;
                    return true;
                }
                m_Path = parent.m_Path;
            }
            return false;
        }

        static bool IsHidden(SerializedProperty p) => p.m_Path[0].Field.IsDefined(typeof(HideInInspector), true);

        internal FieldInfo fieldInfo => m_Path.LastOrDefault().Field;

        public SerializedProperty Copy() => new SerializedProperty(m_Owner, m_Path.ToArray());

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) => Find(relativePropertyPath);

        internal SerializedProperty Find(string path)
        {
            var p = this;
            foreach (var part in Regex.Replace(path, @"\.Array\.data\[(\d+)\]", ".[$1]").Split('.'))
            {
                if (part.StartsWith("["))
                {
                    if (!p.isArray) return null;
                    p = p.GetArrayElementAtIndex(int.Parse(part.Trim('[', ']')));
                    continue;
                }
                var child = p.Children().FirstOrDefault(c => c.name == part);
                if (child == null) return null;
                p = child;
            }
            return p;
        }

        public override string ToString() => propertyPath;
    }

    public static class ObjectNames
    {
        // "m_fooBar" and "_fooBar" and "fooBar" read "Foo Bar".
        public static string NicifyVariableName(string name)
        {
            if (name.StartsWith("m_")) name = name.Substring(2);
            name = name.TrimStart('_');
            if (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1])) name = name.Substring(1);
            var s = Regex.Replace(name, @"(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
            return s.Length > 0 ? char.ToUpper(s[0]) + s.Substring(1) : s;
        }
    }
}
