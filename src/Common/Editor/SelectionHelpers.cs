/*
 * Answers questions about the current selection by calling a stored delegate that returns the
 * selected game objects. Each method calls the delegate again, so its answer reflects the
 * selection at the time of the call. When the delegate is null, each of the three queries returns
 * false.
 */
using System;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class SelectionHelpers
    {
        /// <summary>
        /// Supplies the selected objects. Each method below reads it and treats null as an empty
        /// selection.
        /// </summary>
        private static Func<GameObject[]> _getSelectedGameObjects;

        public static bool ComponentExists<T>()
        {
            if (_getSelectedGameObjects is null)
            {
                return false;
            }
            
            var selections = _getSelectedGameObjects.Invoke();

            foreach (var selection in selections)
            {
                // Returns on the first selected object that has a component of type T.
                if (selection.GetComponent(typeof(T)) == null) continue;
                return true;
            }

            return false;
        }

        public static bool Contains(GameObject obj)
        {
            if (_getSelectedGameObjects is null)
            {
                return false;
            }

            foreach (var selected in _getSelectedGameObjects.Invoke())
            {
                if (obj == selected)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool Contains<T>(T mb) where T : MonoBehaviour
        {
            if (_getSelectedGameObjects is null)
            {
                return false;
            }
            
            foreach (var selected in _getSelectedGameObjects.Invoke())
            {
                var allMb = selected.GetComponents<T>();

                // Checks every component of type T on each selected object, so mb is found even
                // when one object carries several of them.
                if (allMb.Contains(mb))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
