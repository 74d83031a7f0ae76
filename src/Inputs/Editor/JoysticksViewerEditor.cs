/*
 * Inspector for the viewer, listing its Joystick components without add or remove buttons. Each
 * joystick is drawn read-only as status, id, name, type and first axis. In edit mode it destroys
 * any Joystick components on the target before drawing. In play mode it asks for a repaint
 * periodically so the live values refresh.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;

using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomEditor(typeof(JoysticksViewer))]
    public class JoysticksViewerEditor : WonderlandManagerEditor
    {
        private int _limit = 1;

        protected override System.Type[] ManagedTypes => new System.Type[] { typeof(Joystick) };

        protected override string[] TitlesInInspector => new string[] { "Joysticks" };

        protected JoysticksViewer Target => target as JoysticksViewer;

        /// <summary>
        /// _limit climbs 2, 3 … 50, then the next increment passes 50 and resets it to 0, so in
        /// play mode a repaint is requested about once every 51 calls.
        /// </summary>
        public override bool RequiresConstantRepaint()
        {
            if (++_limit > 50) _limit = 0;
            return Application.isPlaying && _limit == 0;
        }

        protected override void Draw()
        {
            if (!Application.isPlaying)
            {
                // SafeDestroy goes through the editor hook outside play mode, so these components
                // are removed from the edited object.
                Joystick[] joys = Target.GetComponents<Joystick>();
                foreach (Joystick j in joys)
                {
                    j.SafeDestroy();
                }
            }

            base.DrawDefaultContent(null);

            EditorGUILayout.Separator();
            EditorGUILayout.LabelField("Joysticks number : " + JoysticksViewer.Count);
            EditorGUILayout.LabelField("Active Joysticks : " + JoysticksViewer.CountActives);
        }

        protected override ManagedBehaviourEditor CreateManagedBehaviourEditor(System.Type managedType)
        {
            // Every managed type, here only Joystick, gets the read-only joystick drawer.
            return new JoystickManagedBehaviourEditor();
        }

        protected override bool CreateAddButton(System.Type managedType) => false;

        private class JoystickManagedBehaviourEditor : ManagedBehaviourEditor
        {
            protected override bool CreateRemoveButton() => false;

            protected override void Update()
            {
            }

            protected override void Draw()
            {
                Joystick joy = _component as Joystick;

                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Label("Status : ", GUILayout.Width(50f));
                    // Ghost takes precedence over Asleep: red for ghost, blue for asleep, green
                    // otherwise.
                    GUI.color = joy.IsGhost ? Color.red : (joy.Asleep ? Color.blue : Color.green);
                    GUILayout.Label(joy.IsGhost ? "Ghost" : (joy.Asleep ? "Asleep" : "Active"), EditorStyles.whiteLabel);
                    // Reset so that controls drawn later are not tinted.
                    GUI.color = Color.white;
                }
                EditorGUILayout.LabelField("Id : " + joy.Id);
                EditorGUILayout.LabelField("Name : " + joy.Name);
                EditorGUILayout.LabelField("Type : " + joy.Jtype);
                EditorGUILayout.LabelField("Axis1 : " + joy.Axis1);
            }
        }
    }
}
