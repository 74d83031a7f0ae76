/*
 * Generic stat component that turns a serialized base value and a set of modifiers into a cached
 * modified value. Reading Value recomputes it only when it is marked stale. Setting Value stores
 * the base, marks the stat stale and queues it on its GameEntity, whose LateUpdate applies it so
 * change events fire once per frame. Add and Remove only mark the stat stale, so their effect
 * appears on the next read or ApplyValue. Awake and OnDestroy make the entity refresh every stat,
 * which is how MaxStat attaches its clamp.
 */
using EVLETEC.Wonderland.Modifier;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [RequireComponent(typeof(GameEntity))]
    public abstract class StatBase<T> : MonoBehaviour, IStat, IManagedComponent where T : IEquatable<T>
    {
        GameEntity _entity;
        public GameEntity GameEntity
        {
            get
            {
                if(_entity == null)
                {
                    _entity = GetComponent<GameEntity>();
                }

                return _entity;
            }
        }

        public GameEntity Owner { get => GameEntity.Owner; }

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action ValueChanged = () => { };

        /// <summary>
        /// Reading Value here runs ApplyValue, so drawing the title can raise the change events. A
        /// HealthStat with base 3 and an Add of 2 shows "Health (int) : 3 -&gt; 5".
        /// </summary>
        public virtual string EditorTitle { get => GetType().Name.Replace("Stat", "") + " (" + GetStringOfType(typeof(T)) + ") : " + value + " -> " + Value; }

        public virtual Texture2D EditorIcon { get => null; }
        
        public virtual string IconPath { get => "GameEntity_StatIcon"; }

        public void ForceUpdate()
        {
            _uptodate = false;
        }

        public virtual void OnRefresh()
        { }

        protected virtual void OnValueChanged()
        { }

        /// <summary>
        /// Sorted by Priority into a new list on every call; modifiers with equal Priority keep the
        /// set's enumeration order.
        /// </summary>
        public List<StatModifier> Modifiers { get => _modifiers.OrderBy((sm) => sm.Priority).ToList(); }
        HashSet<StatModifier> _modifiers = new HashSet<StatModifier>();

        [SerializeField] T value;

        /// <summary>
        /// Starts stale, so the first read computes the value.
        /// </summary>
        bool _uptodate = false;
        /// <summary>
        /// Holds the last result. A first computed value that equals default(T), such as 0, raises
        /// no change event.
        /// </summary>
        protected T _modifiedValue = default(T);

        public virtual T Value
        {
            get
            {
                ApplyValue();
                return _modifiedValue;
            }
            set
            {
                this.value = value;
                _uptodate = false;
                GameEntity.AddToRefreshList(this);
            }
        }

        protected virtual void Awake()
        {
            // Every stat's Awake re-runs OnRefresh on all stats of the entity, so a MaxStat that
            // wakes before its target still attaches its clamp once the target appears.
            GetComponent<GameEntity>().Refresh();
        }

        void OnDestroy()
        {
            GameEntity ge = GetComponent<GameEntity>();

            if (ge != null)
            {
                ge.Refresh();
            }
        }

        public virtual void ApplyValue()
        {
            if (!_uptodate)
            {
                // The flag is set before computing, so an event handler that reads Value gets the
                // cached result instead of recursing.
                _uptodate = true;

                T modifiedValue = ApplyModifiers(value);

                // Equals from IEquatable<T> decides here; a result equal to the last one raises no
                // events.
                if (!modifiedValue.Equals(_modifiedValue))
                {
                    _modifiedValue = modifiedValue;

                    OnValueChanged();
                    ValueChanged();
                }
            }
        }

        public virtual bool Add(StatModifier mod)
        {
            if (_modifiers.Add(mod))
            {
                _uptodate = false;
                return true;
            }

            return false;
        }

        public virtual bool Remove(StatModifier mod)
        {
            if (_modifiers.Remove(mod))
            {
                _uptodate = false;
                return true;
            }

            return false;
        }

        public bool Has(StatModifier mod)
        {
            return _modifiers.Contains(mod);
        }

        /// <summary>
        /// Runs the sorted modifiers in order. Modifiers with UseApplyAll are collected in runs of
        /// one concrete type. Each run is applied at once by its last member's ApplyAll when the
        /// type changes, a plain modifier arrives or the list ends. Base 10 with Add 2, Mult 2,
        /// AddHigh 3 and 5, and MultList 0.1 and 0.2 gives 12, then 24, then 29 from the largest
        /// AddHigh, then about 37.7 from MultList's summed factor of 1.3.
        /// </summary>
        public T ApplyModifiers(T value)
        {
            Type groupingType = null;
            List<StatModifier> group = new List<StatModifier>();

            foreach(var sm in Modifiers)
            {
                if(sm.UseApplyAll)
                {
                    if(sm.GetType() == groupingType)
                    {
                        group.Add(sm);
                    }
                    else
                    {
                        if(group.Count > 0)
                        {
                            value = group.Last().ApplyAll(value, group);
                            group.Clear();
                        }

                        groupingType = sm.GetType();
                        group.Add(sm);
                    }
                }
                else
                {
                    // A plain modifier closes any open run first, so the results of earlier groups
                    // come before it.
                    if(group.Count > 0)
                    {
                        value = group.Last().ApplyAll(value, group);
                        group.Clear();
                    }
                }

                // This is checked for every modifier, so a type with both flags joins its run and
                // is also applied on its own.
                if(sm.UseApply)
                {
                    value = sm.Apply(value);
                }
            }

            if(group.Count > 0 && group[0].UseApplyAll)
            {
                value = group.Last().ApplyAll(value, group);
            }

            return value;
        }

        protected virtual void OnValidate()
        {
            if (GetComponent<GameEntity>() == null)
            {
                hideFlags = HideFlags.None;
            }
        }

        /// <summary>
        /// Gives C# keyword names for common types in the editor title; other types fall back to
        /// Type.ToString, such as UnityEngine.Vector2.
        /// </summary>
        public static string GetStringOfType(Type type)
        {
            if(type == typeof(void)) return "void";
            if(type == typeof(bool)) return "bool";
            if(type == typeof(short)) return "short";
            if(type == typeof(int)) return "int";
            if(type == typeof(long)) return "long";
            if(type == typeof(ushort)) return "ushort";
            if(type == typeof(uint)) return "uint";
            if(type == typeof(ulong)) return "ulong";
            if(type == typeof(float)) return "float";
            if(type == typeof(double)) return "double";
            if(type == typeof(string)) return "string";

            return type.ToString();
        }
    }
}
