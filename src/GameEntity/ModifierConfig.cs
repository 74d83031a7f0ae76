/*
 * Describes one stat modifier as a kind and a number, editable in the inspector. Get builds the
 * matching modifier on its first call and then keeps returning that same instance, so callers can
 * add it to a stat's set and later remove it by identity. Create returns a new instance on every
 * call. Any kind not matched below, which is add, becomes Add.
 */
using System;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	[Serializable]
	public class ModifierConfig
	{
		public enum Etype
		{
			add = 0,
			addHigh,
			addLow,
			mult = 3,
			multList,
			multHigh,
			multLow
		}

		[SerializeField]
		public Etype Type;
		[SerializeField]
		public float Value;

		[NonSerialized]
		StatModifier _statModifier;

		public StatModifier Get()
		{
			if (_statModifier == null)
			{
				if (Type == Etype.mult)
				{
					_statModifier = new Modifier.Mult(Value);
				}
				else if (Type == Etype.multList)
				{
					_statModifier = new Modifier.MultList(Value);
				}
				else if (Type == Etype.multHigh)
				{
					_statModifier = new Modifier.MultHigh(Value);
				}
				else if (Type == Etype.multLow)
				{
					_statModifier = new Modifier.MultLow(Value);
				}
				else if (Type == Etype.addHigh)
				{
					_statModifier = new Modifier.AddHigh(Value);
				}
				else if (Type == Etype.addLow)
				{
					_statModifier = new Modifier.AddLow(Value);
				}
				else
				{
					_statModifier = new Modifier.Add(Value);
				}

				return _statModifier;
			}
			else
			{
				return _statModifier;
			}
		}

		public StatModifier Create()
		{
			if (Type == Etype.mult)
			{
				return new Modifier.Mult(Value);
			}
			else if (Type == Etype.multList)
			{
				return new Modifier.MultList(Value);
			}
			else if (Type == Etype.multHigh)
			{
				return new Modifier.MultHigh(Value);
			}
			else if (Type == Etype.multLow)
			{
				return new Modifier.MultLow(Value);
			}
			else if (Type == Etype.addHigh)
			{
				return new Modifier.AddHigh(Value);
			}
			else if (Type == Etype.addLow)
			{
				return new Modifier.AddLow(Value);
			}
			else
			{
				return new Modifier.Add(Value);
			}
		}
	}
}
