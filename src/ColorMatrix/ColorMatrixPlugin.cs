/*
 * Base class for components that hook into a ColorMatrix's rebuild and render.
 * ColorMatrix.RefreshPluginList sets ColorMatrix and ParentColorMatrix and orders plugins by
 * Index, and ColorMatrix calls the virtual hooks, whose default bodies do nothing or return false,
 * null or empty values. Helpers find sibling ColorMatrixElement components by Index or name.
 */
using System;
using System.Linq;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("")]
    public abstract class ColorMatrixPlugin : MonoBehaviour, IManagedComponent, IIndexabled
    {
        [SerializeField, HideInInspector()]
        protected int _index = 0;
#pragma warning disable 0108

        /// <summary>
        /// Not serialized; null until RefreshPluginList runs on the owning ColorMatrix.
        /// </summary>
        [NonSerialized, HideInInspector()]
        public ColorMatrix ColorMatrix = null;
        [NonSerialized, HideInInspector()]
        public ColorMatrix ParentColorMatrix = null;
#pragma warning restore 0108

        public virtual int Index { get { return _index; } set { _index = value; } }

        /// <summary>
        /// On an object without a ColorMatrix, any hide flags are cleared so the plugin shows up.
        /// </summary>
        void OnValidate()
        {
            if (GetComponent<ColorMatrix>() == null)
                hideFlags = HideFlags.None;
        }

        public virtual string EditorTitle { get { return ""; } }
        public virtual string EditorDescription { get { return "This plugin adds features to ColorMatrix"; } }
        public virtual Texture2D EditorIcon { get { return null; } }
        public virtual string IconPath { get { return "ColorMatrix_plugin"; } }

        public virtual void BeforeUpdate(ColorMatrixElement element, int index) { }
        public virtual void AfterLocalUpdate(ColorMatrixElement element, int index, Mat4x4 merged = null) { }

        public virtual void AfterUpdate(Mat4x4 merged, bool fromParent = false) { }
        public virtual void BeforeUpdate() { }
        public virtual void AfterLocalUpdate() { }
        /// <summary>
        /// Only forwards to AfterLocalUpdate.
        /// </summary>
        public void BeforeInherit() { AfterLocalUpdate(); }
        public virtual void AfterUpdate() { }
        public virtual ColorMatrix FindInheritColorMatrix() { return null; }

        /// <summary>
        /// Receives the slot count by reference so an override can change what ColorMatrix renders.
        /// </summary>
        public virtual void OnAwake(ref int maxMatrices)
        {
        }

        public virtual void OnDestroyParentColorMatrix()
        {
        }

        public virtual void OnRender(ref Renderer renderer, ref MaterialPropertyBlock props)
        {
        }

        /// <summary>
        /// Returning true makes RenderColorMatrix skip its own property writes and call only
        /// OnRender on every plugin.
        /// </summary>
        public virtual bool RemoveDefaultRendering()
        {
            return false;
        }

        public virtual void OnEditorEnable()
        {
        }

        public virtual void OnEditorUpdate()
        {
        }

        public virtual bool ActiveCustomEditor()
        {
            return false;
        }

        public virtual bool Multiple()
        {
            return false;
        }

        /// <summary>
        /// Returns the first element whose Index matches, or null.
        /// </summary>
        public ColorMatrixElement FindColorMatrix(int index)
        {
            var elements = GetComponents<ColorMatrixElement>().ToList().OrderBy(c => c.Index);
            foreach (var element in elements)
                if (element.Index == index)
                    return element;

            return null;
        }

        public ColorMatrixElement FindColorMatrix(string name)
        {
            foreach (var element in GetComponents<ColorMatrixElement>())
                if (element.NameInInspector == name)
                    return element;

            return null;
        }

        /// <summary>
        /// Returns -1 when no element's NameInInspector matches.
        /// </summary>
        public int FindColorMatrixIndex(string name)
        {
            foreach (var element in GetComponents<ColorMatrixElement>())
                if (element.NameInInspector == name)
                    return element.Index;

            return -1;
        }
    }
}
