/*
 * Extension methods on Animator that look up clips, states and parameters by name and compute
 * durations. Clip lookups read the clips of the animator's runtime controller directly, while
 * state and parameter lookups read the States and Parameters arrays of an AnimatorRuntimeInfos
 * component on the same GameObject. The state duration methods chain both sources: they find a
 * state by name, then pass its AnimationName to GetClipDuration. All matching uses plain string
 * equality, so it is exact and case-sensitive, and each call does a linear scan.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Get the clip of an Animator
        /// </summary>
        public static AnimationClip GetClip( this Animator anim , string animationName )
        {
            // The first clip in the controller's list whose name matches wins; null means no clip
            // has that name.
            AnimationClip[] clips = anim.runtimeAnimatorController.animationClips;

            for ( int i = 0 ; i < clips.Length ; i++ )
            {
                if ( clips[ i ].name == animationName )
                {
                    return clips[ i ];
                }
            }
            return null;
        }

        /// <summary>
        /// Get the duration of an Animator's clip
        /// </summary>
        public static float GetClipDuration( this Animator anim , string animationName )
        {
            // Same scan as GetClip but returns the clip's length; 0 is returned when no clip
            // matches, so a missing name cannot be told apart from a zero-length clip.
            AnimationClip[] clips = anim.runtimeAnimatorController.animationClips;

            for ( int i = 0 ; i < clips.Length ; i++ )
            {
                if ( clips[ i ].name == animationName )
                {
                    return clips[ i ].length;
                }
            }
            return 0;
        }

        /// <summary>
        /// Get the clips of an Animator
        /// </summary>
        public static List<AnimationClip> GetClips( this Animator anim , params string[] animationNames )
        {
            List<AnimationClip> retval = new List<AnimationClip>();
            AnimationClip[] clips = anim.runtimeAnimatorController.animationClips;
            for ( int i = 0 ; i < clips.Length ; i++ )
            {
                // Results follow the controller's clip order, not the order of the requested
                // names; names with no clip are skipped silently, and an empty name list yields an
                // empty list rather than null.
                if ( animationNames.Contains( clips[ i ].name ) )
                {
                    retval.Add( clips[ i ] );
                }
            }
            return retval;
        }

        /// <summary>
        /// Get the sum of durations of all listed clips of an animator (that could be found)
        /// </summary>
        public static float GetClipsDuration( this Animator anim , params string[] animationNames )
        {
            // A working copy of the names, so matched names can be crossed off without touching
            // the caller's array.
            List<string>    list = animationNames.ToList();

            float           retval = 0.0f;
            var             clips = anim.runtimeAnimatorController.animationClips;
            for ( int i = 0 ; i < clips.Length ; i++ )
            {
                if ( list.Contains( clips[ i ].name ) )
                {
                    retval += clips[ i ].length;
                    // Crossing the name off makes each requested name add at most one clip length,
                    // even when several clips share it. Example: names Run and Jump with clips Run
                    // 1.2, Jump 0.5 and another Run 1.2 give 1.7, not 2.9.
                    list.Remove( clips[ i ].name );
                }
            }
            return retval;
        }

        /// <summary>
        /// Check if an Animator has a state (requires an AnimatorRuntimeInfos component on the animator)
        /// </summary>
        public static bool HasState( this Animator anim , string name )
        {
            // Every state and parameter method below starts with this same lookup; without the
            // component it logs a warning and returns that method's not-found value (false, null
            // or 0) instead of throwing.
            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.HasState] This method requires an AnimatorRuntimeInfos component" );
                return false;
            }
            var states = anims.States;
            for ( int i = 0 ; i < states.Length ; i++ )
            {
                if ( states[ i ].Name == name )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if an Animator has all of the listed states (requires an AnimatorRuntimeInfos component on the animator)
        /// </summary>
        public static bool HasStates( this Animator anim , params string[] names )
        {
            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.HasStates] This method requires an AnimatorRuntimeInfos component" );
                return false;
            }
            // Names are crossed off a copy as matching states are found, and the result is true
            // only when none remain; an empty name list therefore returns true whenever the
            // component exists.
            List<string>    list = names.ToList();
            var             states = anims.States;

            for ( int i = 0 ; i < states.Length ; i++ )
            {
                if ( names.Contains(states[ i ].Name) )
                {
                    list.Remove( states[ i ].Name );
                }
            }

            return list.Count == 0;
        }

        /// <summary>
        /// Get the infos of a StateMachine's state (requires an AnimatorRuntimeInfos component)
        /// </summary>
        public static AnimatorRuntimeInfos.State GetStateInfos( this Animator anim , string name )
        {
            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.GetStateInfos] This method requires an AnimatorRuntimeInfos component" );
                return null;
            }
            var states = anims.States;
            for ( int i = 0 ; i < states.Length ; i++ )
            {
                if ( states[ i ].Name == name )
                {
                    return states[ i ];
                }
            }
            return null;
        }

        /// <summary>
        /// Get the infos of multiple of StateMachine's states (requires an AnimatorRuntimeInfos component)
        /// </summary>
        public static List< AnimatorRuntimeInfos.State > GetStatesInfos( this Animator anim , params string[] names )
        {
            List<AnimatorRuntimeInfos.State> retval = new List<AnimatorRuntimeInfos.State>();

            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.GetStatesInfos] This method requires an AnimatorRuntimeInfos component" );
                // Null here, whereas a present component with no matching state yields an empty
                // list, so callers must handle both results.
                return null;
            }
            var states = anims.States;
            for ( int i = 0 ; i < states.Length ; i++ )
            {
                if ( names.Contains(states[ i ].Name) )
                {
                    retval.Add( states[ i ] );
                }
            }
            return retval;
        }

        /// <summary>
        /// Get the duration of an Animator's state's clip (requires an AnimatorRuntimeInfos component)
        /// </summary>
        public static float GetStateDuration( this Animator anim , string name )
        {
            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.GetStateDuration] This method requires an AnimatorRuntimeInfos component" );
                return 0;
            }
            var states = anims.States;
            for ( int i = 0 ; i < states.Length ; i++ )
            {
                if ( states[ i ].Name == name )
                {
                    // The duration comes from a two-step lookup: the state's AnimationName is
                    // resolved to a clip by GetClipDuration, so a state whose clip name matches no
                    // controller clip gives 0, the same as a missing state.
                    return anim.GetClipDuration( states[ i ].AnimationName );
                }
            }
            return 0;
        }

        /// <summary>
        /// Get the total duration of an Animator's state's clip (requires an AnimatorRuntimeInfos component)
        /// </summary>
        public static float GetStatesDuration( this Animator anim , params string[] names )
        {
            float retval = 0.0f;

            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.GetStatesDuration] This method requires an AnimatorRuntimeInfos component" );
                return 0;
            }
            var states = anims.States;

            for ( int i = 0 ; i < states.Length ; i++ )
            {
                // Names are not crossed off here, so every listed state adds its clip length.
                // Example: states Idle (clip of 2.0 s) and Walk (clip of 1.0 s) with names Idle
                // and Walk give 3.0; a listed name with no state adds nothing.
                if ( names.Contains(states[ i ].Name) )
                {
                    retval += anim.GetClipDuration( states[ i ].AnimationName );
                }
            }
            return retval;
        }

        /// <summary>
        /// Check if an Animator has a parameter (requires an AnimatorRuntimeInfos component on the animator)
        /// </summary>
        public static bool HasParameter( this Animator anim , string name )
        {
            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.HasParameter] This method requires an AnimatorRuntimeInfos component" );
                return false;
            }
            // Scans the Parameters array by Name and stops at the first match.
            var parameters = anims.Parameters;
            for ( int i = 0 ; i < parameters.Length ; i++ )
            {
                if ( parameters[ i ].Name == name )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if an Animator has all of the listed parameters (requires an AnimatorRuntimeInfos component on the animator)
        /// </summary>
        public static bool HasParameters( this Animator anim , params string[] names )
        {
            AnimatorRuntimeInfos anims = anim.GetComponent<AnimatorRuntimeInfos>();
            if ( anims == null )
            {
                Debug.LogWarning ( "[Animator.HasParameters] This method requires an AnimatorRuntimeInfos component" );
                return false;
            }

            List<string>    list = names.ToList();
            var parameters = anims.Parameters;
            for ( int i = 0 ; i < parameters.Length ; i++ )
            {
                // Same cross-off scheme as HasStates: true only when every listed name is matched
                // by some parameter, and true for an empty list.
                if ( names.Contains(parameters[ i ].Name) )
                {
                    list.Remove( parameters[ i ].Name );
                }
            }
            return list.Count == 0;
        }
    }
}
