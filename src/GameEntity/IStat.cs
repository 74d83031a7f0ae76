/*
 * Contract for a stat that keeps a list of StatModifier objects, adds or removes them, and
 * refreshes or applies its value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public interface IStat : IManagedComponent
    {
        bool Add(StatModifier mod);
        bool Remove(StatModifier mod);
        List<StatModifier> Modifiers { get; }
        void OnRefresh(); 
        void ForceUpdate();
        void ApplyValue();
    }
}
