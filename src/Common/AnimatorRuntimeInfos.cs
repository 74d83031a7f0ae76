/*
 * Two nested serializable records describe a controller state (layer, index, hash, name, clip
 * name) and a parameter (index, hash, name, type), and the component stores an array of each
 * alongside the SaveStates and SaveParameters flags. Both records compare by all their fields but
 * hash by Hash alone, so records that are equal always share a hash code.
 */
using System;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Keeps the states and parameters of the Animator's controller (copied in the editor by AnimatorRuntimeInfosEditor)
    /// so that AnimationExtensions can query them at runtime
    /// </summary>
    public class AnimatorRuntimeInfos : MonoBehaviour
    {
        [Serializable]
        public class State
        {
            public int LayerId;
            public int Id;
            public int Hash;
            public string Name;
            public string AnimationName;

            public override bool Equals( object obj )
            {
                return obj is State s && s.LayerId == LayerId && s.Id == Id && s.Hash == Hash && s.Name == Name && s.AnimationName == AnimationName;
            }

            public override int GetHashCode()
            {
                // Hashing by Hash alone is consistent with Equals, which also requires Hash to
                // match.
                return Hash;
            }

            public override string ToString()
            {
                // Example: Id 3, Name "Run", AnimationName "RunClip" gives "[3] Run (RunClip)";
                // with an empty clip name it gives "[3] Run".
                return "[" + Id + "] " + Name + ( string.IsNullOrEmpty( AnimationName ) ? "" : " (" + AnimationName + ")" );
            }
        }

        [Serializable]
        public class Parameter
        {
            public int Id;
            public int Hash;
            public string Name;
            public AnimatorControllerParameterType Type;

            public override bool Equals( object obj )
            {
                return obj is Parameter p && p.Id == Id && p.Hash == Hash && p.Name == Name && p.Type == Type;
            }

            public override int GetHashCode()
            {
                return Hash;
            }

            public override string ToString()
            {
                // Example: Id 2, Name "Speed", Type Float gives "[2] Speed : Float".
                return "[" + Id + "] " + Name + " : " + Type;
            }
        }

        public bool SaveStates = true;
        public bool SaveParameters = true;

        /// <summary>
        /// Both arrays start empty rather than null, so code can iterate them on a new component
        /// without a null check.
        /// </summary>
        public State[] States = new State[0];
        public Parameter[] Parameters = new Parameter[0];
    }
}
