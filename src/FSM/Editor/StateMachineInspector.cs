using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Custom inspector for the StateMachine component, which displays the last state and the current state while playing
    /// </summary>
    [CustomEditor(typeof(StateMachine))]
    public class StateMachineInspector : Editor
    {
        public override void OnInspectorGUI()
        {
            DrawDefaultInspector();
            // The debug section is drawn only in play mode.
            if (Application.isPlaying)
            {
                StateMachine script = target as StateMachine;

                GUILayout.Space(5f);
                GUILayout.Label("[Debug]", EditorStyles.boldLabel);
                GUILayout.Label($@"Last State: {(script.LastState != null ? script.LastState.GetType().Name : "None")}");
                GUILayout.Label($@"Current State: {(script.CurrentState != null ? script.CurrentState.GetType().Name : "None")}");

                // Requests a redraw on every pass so the labels follow state changes during play,
                // not only when the inspector gets input.
                Repaint();
            }
        }

    }
}
