/*
 * Keeps a System.Type in a form Unity can serialize. The Type setter stores the type and at once
 * writes its text reference into the serialized _ref field. After deserialization, that text is
 * resolved back into a Type. The text holds the full type name and the assembly's simple name, so
 * it resolves only when Type.GetType can find that assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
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
				// Setting Type keeps _ref in step, which is why OnBeforeSerialize has nothing to
				// do.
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
				// A reference that no longer resolves leaves Type null but keeps _ref, so the text
				// is written back unchanged on the next save.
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
}
