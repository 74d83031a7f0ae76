/*
 * A custom inspector for AnimatorRuntimeInfos that, on every inspector draw, reads the
 * AnimatorController used by the Animator on the same GameObject. It collects that controller's
 * states per layer and its parameters, compares them with the arrays stored on the component, and
 * overwrites the stored arrays only when they differ. Undo, prefab overrides and dirty flags are
 * recorded when it writes. It then draws the stored arrays, not the freshly built lists, as two
 * collapsible FadeGroupContainer sections: states grouped by layer and parameters grouped by type.
 * Each list is collected and shown only when its SaveStates or SaveParameters flag is set.
 */
using UnityEditor;
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;

namespace EVLETEC.Wonderland
{
    [CustomEditor(typeof(AnimatorRuntimeInfos))]
    public class AnimatorRuntimeInfosEditor : Editor
    {
        /// <summary>
        /// Fold state for the states section. The label passed in OnEnable is overwritten with the
        /// current count before each draw.
        /// </summary>
        FadeGroupContainer _statesFgc;
        FadeGroupContainer _parametersFgc;
        AnimatorRuntimeInfos Target
        {
            get { return target as AnimatorRuntimeInfos; }
        }

        void OnEnable()
        {
            _statesFgc = new FadeGroupContainer(this, "Title");
            _parametersFgc = new FadeGroupContainer(this, "Title");
        }

        public override void OnInspectorGUI()
        {
            serializedObject.Update();
            // Draws every serialized field except the script reference and the two arrays, which
            // are shown further down as grouped read-only labels instead.
            DrawPropertiesExcluding(serializedObject, new string[] {"m_Script","States","Parameters"});
            serializedObject.ApplyModifiedProperties();
            

            Animator animator = Target.GetComponent<Animator>(); 
            if (animator != null)
            {
                List<AnimatorRuntimeInfos.State> statelist = new List<AnimatorRuntimeInfos.State>();
                List<AnimatorRuntimeInfos.Parameter> paramlist = new List<AnimatorRuntimeInfos.Parameter>();

                // The cast gives null when the Animator has no controller or uses an
                // AnimatorOverrideController. In that case both lists stay empty, nothing is
                // written, and the previously stored arrays are still drawn.
                UnityEditor.Animations.AnimatorController controller = animator.runtimeAnimatorController as UnityEditor.Animations.AnimatorController;
                if(Target.SaveStates && controller != null)
                {
                    // Only the direct states of each layer's root state machine are read. For
                    // example, layers with 3 and 2 states give five entries: LayerId 0,0,0,1,1
                    // with Id 0,1,2,0,1.
                    for(int layerId=0;layerId<controller.layers.Length;layerId++)
                    {
                        UnityEditor.Animations.ChildAnimatorState[] states = controller.layers[layerId].stateMachine.states;
                        for (int i = 0; i < states.Length; i++)
                        {
                            statelist.Add(new AnimatorRuntimeInfos.State(){
                                LayerId = layerId,
                                Id = i,
                                Name = states[i].state.name,
                                Hash = states[i].state.nameHash,
                                AnimationName = states[i].state.motion != null ? states[i].state.motion.name : "",
                            });
                        }
                    }
                }
                if(Target.SaveParameters && controller != null)
                {
                    // Id is the parameter's position in the controller's parameter array.
                    AnimatorControllerParameter[] parameters = controller.parameters;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        paramlist.Add(new AnimatorRuntimeInfos.Parameter()
                        {
                            Id = i,
                            Name = parameters[i].name,
                            Hash = parameters[i].nameHash,
                            Type = parameters[i].type,
                        });
                    }
                }



                // Writing only on a difference keeps repaints from dirtying the object every
                // frame. RecordObject must come before the assignments so undo captures the old
                // arrays. The prefab call keeps instance overrides, and SetDirty makes the change
                // get saved.
                if (controller != null && ListsChanged(statelist, paramlist))
                {
                    Undo.RecordObject(target, "AnimatorRuntimeInfos Changed");
                    Target.States = statelist.ToArray();
                    Target.Parameters = paramlist.ToArray();
                    PrefabUtility.RecordPrefabInstancePropertyModifications(target);
                    EditorUtility.SetDirty(target);
                }

                if(Target.SaveStates)
                {
                    _statesFgc.Label = Target.States.Length + " States";
                    using (var f = new FadeGroupScope(_statesFgc))
                    {
                        if (f.Visible)
                        {
                            // GroupBy keeps layers in the order they first appear, which is
                            // ascending LayerId because the states were added layer by layer.
                            IEnumerable<IGrouping<int, AnimatorRuntimeInfos.State>> groups = Target.States.GroupBy(s => s.LayerId);
                            foreach (var g in groups)
                            {
                                // Layer names can only be read from an initialized Animator;
                                // otherwise a generic "Layer n" heading is shown.
                                EditorGUILayout.LabelField("[" + g.Key + "] " + (animator.isInitialized ? animator.GetLayerName(g.Key) : "Layer " + g.Key), EditorStyles.boldLabel);
                                EditorGUI.indentLevel++;
                                foreach (AnimatorRuntimeInfos.State state in g)
                                {
                                    EditorGUILayout.LabelField(state.ToString());
                                }
                                EditorGUI.indentLevel--;
                            }
                        }
                    }   
                }
                
                if(Target.SaveParameters)
                {
                    _parametersFgc.Label = Target.Parameters.Length + " Parameters";
                    using (var f = new FadeGroupScope(_parametersFgc))
                    {
                        if (f.Visible)
                        {
                            // One bold heading per parameter type that occurs, such as Float or
                            // Trigger, followed by that type's parameters.
                            IEnumerable<IGrouping<AnimatorControllerParameterType, AnimatorRuntimeInfos.Parameter>> groups = Target.Parameters.GroupBy(s => s.Type);
                            foreach (var g in groups)
                            {
                                EditorGUILayout.LabelField(g.Key.ToString(), EditorStyles.boldLabel);
                                EditorGUI.indentLevel++;
                                foreach (AnimatorRuntimeInfos.Parameter p in g)
                                {
                                    EditorGUILayout.LabelField(p.ToString());
                                }
                                EditorGUI.indentLevel--;
                            }
                        }
                    }   
                }
            }
            else
            {
                EditorGUILayout.LabelField("Animator Component not found");
            }
        }

        /// <summary>
        /// Returns true at the first difference found. Only the kinds whose Save flag is set are
        /// checked, so with both flags off it returns false. A null stored array or a different
        /// length counts as changed, and elements are compared by position with the types' own
        /// Equals.
        /// </summary>
        bool ListsChanged(List<AnimatorRuntimeInfos.State> statelist, List<AnimatorRuntimeInfos.Parameter> paramlist)
        {
            if (Target.SaveStates)
            {
                if (Target.States == null || Target.States.Length != statelist.Count) return true;

                for (int i = 0; i < statelist.Count; i++)
                {
                    if (!Target.States[i].Equals(statelist[i]))
                    {
                        return true;
                    }
                }
            }
            if (Target.SaveParameters)
            {
                if (Target.Parameters == null || Target.Parameters.Length != paramlist.Count) return true;

                for (int i = 0; i < paramlist.Count; i++)
                {
                    if (!Target.Parameters[i].Equals(paramlist[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
