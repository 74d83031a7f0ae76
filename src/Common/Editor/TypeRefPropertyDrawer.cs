/*
 * Draws a TypeRef field as a popup-styled button showing its stored type reference string.
 * Clicking it opens a TypeLibraryPopup whose type list depends on an attribute on the field. The
 * chosen type is written back into the field's _ref string through a fresh SerializedObject built
 * from the target object and property path.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CustomPropertyDrawer(typeof(TypeRef))]
    public class TypeRefPropertyDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            SerializedProperty refProperty = property.FindPropertyRelative("_ref");
            position = EditorGUI.PrefixLabel(position, label);
            string refName = refProperty.stringValue;
            // The label is cut at the first comma, e.g. "Game.Player, Assembly-CSharp" shows
            // "Game.Player". With no comma, or a comma at index 0, the whole string is shown.
            int i = refProperty.stringValue.IndexOf(',');
            if (i > 0)
            {
                refName = refProperty.stringValue.Substring(0, i);
            }

            if (GUI.Button(position, refName, EditorStyles.popup))
            {
                // The popup opens just below the field in screen coordinates, matches its width
                // and is 300 pixels tall.
                Rect popupRect = new Rect(GUIUtility.GUIToScreenPoint(new Vector2(position.xMin, position.yMax)), new Vector2(position.width, 300));
                // Only the target object and property path are passed on; each selection callback
                // rebuilds its own SerializedObject from them when a type is picked.
                OpenPopup(property.serializedObject.targetObject, property.propertyPath, popupRect);
            }
        }

        private void OpenPopup(UnityEngine.Object target, string name, Rect popupRect)
        {
            // fieldInfo is the field this drawer was created for. Attributes are checked in the
            // order Ignore, Assemblies, Types, Inherit; only the first matching kind is used, and
            // only its first instance is read.
            if (fieldInfo.IsDefined(typeof(TypeRefConfig.IgnoreAttribute), false))
            {
                var objs = fieldInfo.GetCustomAttributes(typeof(TypeRefConfig.IgnoreAttribute), false);
                TypeLibraryPopup.ShowIgnore(popupRect, (objs[0] as TypeRefConfig.IgnoreAttribute).Assemblies, (Type t) =>
                {
                    SerializedObject serializedObject = new UnityEditor.SerializedObject(target);
                    SerializedProperty serializedProperty = serializedObject.FindProperty(name).FindPropertyRelative("_ref");
                    // ApplyModifiedProperties writes the new reference into the target object;
                    // without it the change would stay in this temporary SerializedObject.
                    serializedProperty.stringValue = TypeRef.GetRef(t);
                    serializedProperty.serializedObject.ApplyModifiedProperties();
                });
            }
            else if (fieldInfo.IsDefined(typeof(TypeRefConfig.AssembliesAttribute), false))
            {
                var objs = fieldInfo.GetCustomAttributes(typeof(TypeRefConfig.AssembliesAttribute), false);
                TypeLibraryPopup.ShowAssemblies(popupRect, (objs[0] as TypeRefConfig.AssembliesAttribute).Assemblies, (Type t) =>
                {
                    SerializedObject serializedObject = new UnityEditor.SerializedObject(target);
                    SerializedProperty serializedProperty = serializedObject.FindProperty(name).FindPropertyRelative("_ref");
                    serializedProperty.stringValue = TypeRef.GetRef(t);
                    serializedProperty.serializedObject.ApplyModifiedProperties();
                });
            }
            else if (fieldInfo.IsDefined(typeof(TypeRefConfig.TypesAttribute), false))
            {
                var objs = fieldInfo.GetCustomAttributes(typeof(TypeRefConfig.TypesAttribute), false);
                TypeLibraryPopup.ShowTypes(popupRect, (objs[0] as TypeRefConfig.TypesAttribute).Types, (Type t) =>
                {
                    SerializedObject serializedObject = new UnityEditor.SerializedObject(target);
                    SerializedProperty serializedProperty = serializedObject.FindProperty(name).FindPropertyRelative("_ref");
                    serializedProperty.stringValue = TypeRef.GetRef(t);
                    serializedProperty.serializedObject.ApplyModifiedProperties();
                });
            }
            else if (fieldInfo.IsDefined(typeof(TypeRefConfig.InheritAttribute), false))
            {
                var objs = fieldInfo.GetCustomAttributes(typeof(TypeRefConfig.InheritAttribute), false);
                TypeLibraryPopup.ShowInheritance(popupRect, (objs[0] as TypeRefConfig.InheritAttribute).Type, (Type t) =>
                {
                    SerializedObject serializedObject = new UnityEditor.SerializedObject(target);
                    SerializedProperty serializedProperty = serializedObject.FindProperty(name).FindPropertyRelative("_ref");
                    serializedProperty.stringValue = TypeRef.GetRef(t);
                    serializedProperty.serializedObject.ApplyModifiedProperties();
                });
            }
            else
            {
                // With no configuring attribute, the popup is opened with a fixed ignore list of
                // names.
                TypeLibraryPopup.ShowIgnore(popupRect, new List<string>{ "UnityEditor", "Boo.Lang", "MS."}, (Type t) =>
                {
                    SerializedObject serializedObject = new UnityEditor.SerializedObject(target);
                    SerializedProperty serializedProperty = serializedObject.FindProperty(name).FindPropertyRelative("_ref");
                    serializedProperty.stringValue = TypeRef.GetRef(t);
                    serializedProperty.serializedObject.ApplyModifiedProperties();
                });
            }
        }
    }
}
