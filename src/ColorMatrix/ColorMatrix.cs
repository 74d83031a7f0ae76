/*
 * Builds a list of 4x4 color matrices from the ColorMatrixElement components on this GameObject.
 * It merges in matrices inherited from an ancestor ColorMatrix and sends the result to the
 * renderer, either through a MaterialPropertyBlock or through a per-object copy of an override
 * component's material. Awake resolves the parent, subscribes to its update and destroy events,
 * collects the plugins and prepares the render target; Start then runs the first rebuild.
 * UpdateMatrix only sets a flag that the next Update consumes, while UpdateMatrixImmediately
 * rebuilds at once, raises OnUpdateMatrix so subscribed child matrices rebuild in turn, and
 * renders. Plugins are called at fixed points of the rebuild and may replace the parent lookup or
 * the default rendering.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

using UnityEngine;


namespace EVLETEC.Wonderland
{

    /// <summary>
    /// ExecuteInEditMode makes the Unity callbacks run in the editor as well, which is why several
    /// methods branch on Application.isPlaying.
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("Wonderland/ColorMatrix")]
    public class ColorMatrix : MonoBehaviour
    {

        /// <summary>
        /// Holds the instance ID this component last awoke with, and is -1 before the first Awake.
        /// Because it is serialized, a copy made by duplication or instantiation carries the
        /// source's ID, and Awake detects the mismatch.
        /// </summary>
        [SerializeField, HideInInspector()]
        protected int _parentID = -1;
        [TooltipAttribute("Debugs for this object")]
        public EDebug Debug = EDebug.No;
        [TooltipAttribute("If this gameObject contains a special renderer likes UI.Image")]
        public TypeRef OverrideRenderer;
        /// <summary>
        /// Source material for the override path; Awake and Reset assign instances of it, so
        /// changes only touch this object's copy.
        /// </summary>
        [SerializeField, HideInInspector()]
        private Material _ovMaterialDefault = null;
        [TooltipAttribute("Parents: Find the first ColorMatrix recursively;\nParent: Take only the parent matrix;\nNether: No inheritance")]
        public EInherit Inherit = EInherit.Parents;
        /// <summary>
        /// Each parent matrix is cloned and passed through Mat4x4.Ratio with this value before it
        /// is merged.
        /// </summary>
        [TooltipAttribute("Inherit ratio of the parent ColorMatrix"), Range(0.0f, 1.0f)]
        public float InheritRatio = 1.0f;

        /// <summary>
        /// Kept sorted by Index by RefreshPluginList; that order is the order in which every plugin
        /// hook is called.
        /// </summary>
        protected List<ColorMatrixPlugin> _plugins = new List<ColorMatrixPlugin>();

        /// <summary>
        /// While set, each edit-mode Update that has no pending rebuild calls EditorUpdate.
        /// </summary>
        public static bool InEditorRefreshGlobalCM = false;
        /// <summary>
        /// When assigned, Reset swaps listed shaders for their replacement materials on the
        /// renderer or the override material.
        /// </summary>
        public static ShaderReplaceList ShaderReplaceList;

        public List<Mat4x4> Matrices { get; protected set; }

        protected ColorMatrix _parent = null;

        /// <summary>
        /// Both events start with an empty delegate, so raising them never fails when nothing is
        /// subscribed.
        /// </summary>
        public event Action OnUpdateMatrix = delegate { };
        public event Action OnDestroyMatrix = delegate { };

        /// <summary>
        /// Set by UpdateMatrix and cleared at the start of UpdateMatrixImmediately, so several
        /// requests in one frame cost one rebuild.
        /// </summary>
        protected bool _updateRequired = false;

        /// <summary>
        /// Number of matrix slots written to the shader; plugins may change it through the ref
        /// argument of OnAwake.
        /// </summary>
        protected int _maxMatrices = 5;

        /// <summary>
        /// RenderColorMatrix uses _props if it exists, and otherwise _ovMaterial.
        /// </summary>
        protected Renderer _renderer = null;
        protected MaterialPropertyBlock _props = null;
        protected Material _ovMaterial = null;

        /// <summary>
        /// Gives every plugin this component and the current _parent, so it must run after _parent
        /// is resolved for plugins to see the right parent.
        /// </summary>
        public void RefreshPluginList()
        {
            _plugins = GetComponents<ColorMatrixPlugin>().OrderBy(p => p.Index).ToList();
            foreach (var plug in _plugins)
            {
                plug.ColorMatrix = this;
                plug.ParentColorMatrix = _parent;
            }
        }

        /// <summary>
        /// Matches the exact runtime type only, so a subclass of the given type does not count.
        /// </summary>
        public bool HasPlugin(Type type)
        {
            return _plugins.Find(p => p.GetType() == type) != null;
        }

        public int MaxMatricesNumber { get { return _maxMatrices; } }

        public virtual void Awake()
        {
            Matrices = new List<Mat4x4>();
            // On the first Awake the field just records this instance's own ID.
            if (_parentID == -1)
                _parentID = GetInstanceID();
            // A differing ID means the serialized data belongs to another object, so each local
            // element gets its own MatrixData clone (or a new ScriptableColorMatrix if it still
            // has none) and edits no longer reach the source.
            if (_parentID != GetInstanceID())
            {
                _parentID = GetInstanceID();

                GetComponents<ColorMatrixElement>().Where(cme => cme.IsLocal).ToList().ForEach(cme =>
                {
                    if (cme.MatrixData == null)
                        cme.Awake();
                    cme.MatrixData = cme.MatrixData != null ? cme.MatrixData.Clone() : ScriptableObject.CreateInstance<ScriptableColorMatrix>();
                });
            }

            // This runs before RefreshPluginList, so plugin overrides of the lookup are consulted
            // only if _plugins already holds plugins from an earlier call.
            _parent = FindInheritColorMatrix();
            if (_parent != null)
            {
                // Removing before adding keeps exactly one subscription when Awake runs again, for
                // example from OnDestroyParentMatrixRoutine; removing a handler that is absent
                // does nothing.
                _parent.OnUpdateMatrix -= UpdateMatrixImmediately;
                _parent.OnDestroyMatrix -= OnDestroyParentMatrix;
                _parent.OnUpdateMatrix += UpdateMatrixImmediately;
                _parent.OnDestroyMatrix += OnDestroyParentMatrix;
            }

            RefreshPluginList();

            // Without an override type the GameObject's Renderer is used, and its current property
            // block is read first so that SetPropertyBlock later writes back the properties that
            // were already there.
            if (OverrideRenderer == null || OverrideRenderer.Type == null)
            {
                if (_renderer == null)
                {
                    _renderer = GetComponent<Renderer>();
                    if (_renderer != null)
                    {
                        _props = new MaterialPropertyBlock();
                        _renderer.GetPropertyBlock(_props);
                    }
                }
            }
            else
            {
                // In play mode the override component's "material" property is set by reflection
                // to a fresh instance of _ovMaterialDefault; any exception is swallowed.
                if (Application.isPlaying)
                {
                    try
                    {
                        var component = GetComponent(OverrideRenderer.Type);
                        if (component != null)
                        {
                            var materialProperty = OverrideRenderer.Type.GetProperty("material");
                            _ovMaterial = Instantiate(_ovMaterialDefault);
                            materialProperty.SetValue(component, _ovMaterial);
                        }
                    }
                    catch { }
                }
            }

            // Plugins can change the slot count here, before Start's first rebuild and render.
            foreach (var plugin in _plugins)
                plugin.OnAwake(ref _maxMatrices);
        }

        /// <summary>
        /// The child may rebuild before its parent has any matrices, but the parent's own rebuild
        /// raises OnUpdateMatrix, which runs this again.
        /// </summary>
        protected void Start()
        {
            UpdateMatrixImmediately();
        }

        /// <summary>
        /// Plugins go first, then the parent subscriptions are removed, and finally OnDestroyMatrix
        /// lets children re-resolve their parent.
        /// </summary>
        protected virtual void OnDestroy()
        {
            foreach (var plugin in _plugins)
                plugin.SafeDestroy(false);

            if (_parent != null)
            {
                _parent.OnUpdateMatrix -= UpdateMatrixImmediately;
                _parent.OnDestroyMatrix -= OnDestroyParentMatrix;
            }

            OnDestroyMatrix();
        }

        /// <summary>
        /// Called when the parent is destroyed. Re-running Awake is deferred by one frame through a
        /// coroutine, which needs an active and enabled component, so an inactive object keeps its
        /// stale _parent reference.
        /// </summary>
        protected void OnDestroyParentMatrix()
        {
            foreach (var plugin in _plugins)
                plugin.OnDestroyParentColorMatrix();

            if (_parent != null && isActiveAndEnabled)
            {
                _parent.OnUpdateMatrix -= UpdateMatrixImmediately;
                _parent.OnDestroyMatrix -= OnDestroyParentMatrix;

                StartCoroutine(OnDestroyParentMatrixRoutine());
            }
        }

        protected virtual IEnumerator OnDestroyParentMatrixRoutine()
        {
            yield return null;
            Awake();
        }

        /// <summary>
        /// A pending rebuild takes priority over the global edit-mode refresh in the same frame.
        /// </summary>
        protected virtual void Update()
        {
            if (_updateRequired)
                UpdateMatrixImmediately();
            else if (InEditorRefreshGlobalCM && Application.isEditor && !Application.isPlaying)
                EditorUpdate();
        }

        protected virtual void OnValidate()
        {
            Reset();
        }

        /// <summary>
        /// Rebuilds the render target. On the renderer path it applies ShaderReplaceList to the
        /// shared materials and rereads the property block; on the override path it works only
        /// outside play mode.
        /// </summary>
        public virtual void Reset()
        {
            Matrices = new List<Mat4x4>();
            if (OverrideRenderer == null || OverrideRenderer.Type == null)
            {
                _ovMaterialDefault = null;
                _renderer = GetComponent<Renderer>();
                if (_renderer != null)
                {
                    if (ShaderReplaceList != null)
                        ReplaceMaterialShader(_renderer, ShaderReplaceList);

                    _props = new MaterialPropertyBlock();
                    _renderer.GetPropertyBlock(_props);
                }
            }
            else
            {
                if (!Application.isPlaying)
                {
                    try
                    {
                        var component = GetComponent(OverrideRenderer.Type);
                        var materialProperty = OverrideRenderer.Type.GetProperty("material");
                        var material = materialProperty.GetValue(component) as Material;

                        if (_ovMaterialDefault != null)
                        {
                            // If the component no longer holds this object's copy, a new instance
                            // of the known default is assigned before the rebuild.
                            if (material != _ovMaterial)
                            {
                                _ovMaterial = Instantiate(_ovMaterialDefault);
                                materialProperty.SetValue(component, _ovMaterial);
                            }

                            UpdateMatrixImmediately();
                        }
                        else if (!material.name.EndsWith("(Clone)"))
                        {
                            var newMaterial = material;
                            var defaultMaterialProperty = OverrideRenderer.Type.GetProperty("defaultMaterial");
                            // If the type has no defaultMaterial property, the material itself is
                            // read back, the shader comparison is then always true, and a
                            // replacement is looked up.
                            var defaultMaterial = (defaultMaterialProperty ?? materialProperty).GetValue(component) as Material;

                            if (ShaderReplaceList != null && defaultMaterial != null && newMaterial.shader == defaultMaterial.shader)
                            {
                                var pair = ShaderReplaceList.Shaders.FirstOrDefault(kp => kp.Replace == newMaterial.shader);
                                if (pair != null)
                                    newMaterial = pair.By;
                            }

                            _ovMaterialDefault = newMaterial;
                            _ovMaterial = Instantiate(_ovMaterialDefault);
                            materialProperty.SetValue(component, _ovMaterial);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Reset prepares the target and RefreshPluginList binds the plugins before their
        /// OnEditorEnable hooks and the first EditorUpdate run.
        /// </summary>
        public virtual void EditorEnable()
        {
            Reset();
            RefreshPluginList();
            foreach (var plugin in _plugins)
                plugin.OnEditorEnable();
            EditorUpdate();
        }

        /// <summary>
        /// In edit mode the parent is looked up again on each call, because the hierarchy may have
        /// changed, and the rebuild runs at once. In play mode the call only schedules a rebuild.
        /// </summary>
        public virtual void EditorUpdate()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                _parent = FindInheritColorMatrix();
                if (_parent != null)
                {
                    _parent.OnUpdateMatrix -= UpdateMatrixImmediately;
                    _parent.OnDestroyMatrix -= OnDestroyParentMatrix;
                    _parent.OnUpdateMatrix += UpdateMatrixImmediately;
                    _parent.OnDestroyMatrix += OnDestroyParentMatrix;
                }

                // The renderer path only rereads the property block, while the override path needs
                // Reset to restore the material copy.
                if (OverrideRenderer == null || OverrideRenderer.Type == null)
                {
                    if (_renderer != null)
                    {
                        _props = new MaterialPropertyBlock();
                        _renderer.GetPropertyBlock(_props);
                    }
                }
                else
                    Reset();

                // The rebuild uses the plugin list as it stood; RefreshPluginList then passes the
                // newly found parent to the plugins.
                UpdateMatrixImmediately();
                RefreshPluginList();

                foreach (var plugin in _plugins)
                    plugin.OnEditorUpdate();
                return;
            }
            UpdateMatrix();
        }

        public void UpdateMatrix()
        {
            _updateRequired = true;
        }

        /// <summary>
        /// Elements are taken in Index order. Each one is merged into the first existing matrix
        /// that Mergable accepts, or is appended as a clone. Parent matrices, scaled by
        /// InheritRatio, are then merged the same way. Example: elements A, B, C where A and C
        /// share column 3 give two entries, A merged with C, then B.
        /// </summary>
        public void UpdateMatrixImmediately()
        {
            _updateRequired = false;

            foreach (var plugin in _plugins)
                plugin.BeforeUpdate();

            Matrices = new List<Mat4x4>();
            var elements = GetComponents<ColorMatrixElement>().OrderBy(c => c.Index);
            int n = 0;
            foreach (var cme in elements)
            {
                cme.UpdateMatrix(null);

                foreach (var plugin in _plugins)
                    plugin.BeforeUpdate(cme, n);

                // Merge local matrices
                var sub = Matrices.FirstOrDefault(mat => Mergable(mat, cme.Matrix));
                if (sub != null)
                {
                    // Mult changes sub in place. Column(3, …) is given the element's column 3, so
                    // the merged matrix keeps the key that Mergable compares.
                    sub.Mult(cme.Matrix);
                    sub.Column(3, cme.Matrix.Column(3));
                    foreach (var plugin in _plugins)
                        plugin.AfterLocalUpdate(cme, n, sub);
                }
                else
                {
                    // The clone keeps later merges from changing the element's own matrix.
                    Matrices.Add(cme.Matrix.Clone());
                    foreach (var plugin in _plugins)
                        plugin.AfterLocalUpdate(cme, n, null);
                }

                n++;
            }

            foreach (var plugin in _plugins)
                plugin.AfterLocalUpdate();

            // Prepare inheritance
            if (_parent != null && _parent.Matrices != null)
            {
                foreach (var pmat in _parent.Matrices)
                {
                    // Merge parent matrices
                    var sub = Matrices.FirstOrDefault(mat => Mergable(mat, pmat));
                    // The clone leaves the parent's list unchanged when Ratio and later merges
                    // alter it.
                    var psub = pmat.Clone();
                    psub.Ratio(InheritRatio);
                    if (sub != null)
                    {
                        sub.Mult(psub);
                        sub.Column(3, psub.Column(3));
                        foreach (var plugin in _plugins)
                            plugin.AfterUpdate(sub, false);
                    }
                    else
                    {
                        Matrices.Add(psub);
                        foreach (var plugin in _plugins)
                            plugin.AfterUpdate(psub, true);
                    }
                }
            }

            foreach (var plugin in _plugins)
                plugin.AfterUpdate();

            // Subscribed children rebuild synchronously here, and they read this component's
            // Matrices, which is already final.
            OnUpdateMatrix();

            RenderColorMatrix();
        }

        /// <summary>
        /// If any plugin asks to remove the default rendering, every plugin's OnRender runs and
        /// nothing else is written. On the property-block path, _MatrixCount is clamped to the slot
        /// count: 7 matrices with 5 slots gives 5, and the extra two are not sent. The override
        /// path writes the same values without calling plugin OnRender.
        /// </summary>
        public void RenderColorMatrix()
        {
            foreach (var plugin in _plugins)
            {
                if (plugin.RemoveDefaultRendering())
                {
                    foreach (var plugin2 in _plugins)
                        plugin2.OnRender(ref _renderer, ref _props);
                    return;
                }
            }

            if (_props != null)
            {
                _props.SetMatrixArray("_ColorMatrices", GenerateMatrixArray());
                if (Matrices.Count > 0)
                {
                    _props.SetFloat("_MatrixCount", Mathf.Min(Matrices.Count, _maxMatrices));
                    // _DebugCM is only written when at least one matrix exists.
                    _props.SetFloat("_DebugCM", Debug == EDebug.Ranges ? 1f : 0f);
                }
                else
                    _props.SetFloat("_MatrixCount", 0f);

                foreach (var plugin in _plugins)
                    plugin.OnRender(ref _renderer, ref _props);

                _renderer.SetPropertyBlock(_props);
            }
            else if (_ovMaterial != null)
            {
                _ovMaterial.SetMatrixArray("_ColorMatrices", GenerateMatrixArray());
                if (Matrices.Count > 0)
                {
                    _ovMaterial.SetFloat("_MatrixCount", Mathf.Min(Matrices.Count, _maxMatrices));
                    _ovMaterial.SetFloat("_DebugCM", Debug == ColorMatrix.EDebug.Ranges ? 1f : 0f);
                }
                else
                    _ovMaterial.SetFloat("_MatrixCount", 0f);
            }
        }

        /// <summary>
        /// Always returns exactly _maxMatrices entries. With 2 matrices and 5 slots, the 3 unused
        /// slots hold CreateIdentityMatrix values.
        /// </summary>
        public Matrix4x4[] GenerateMatrixArray()
        {
            var list = new List<Matrix4x4>();
            for (int i = 0; i < _maxMatrices; i++)
            {
                if (i < Matrices.Count)
                    list.Add(Matrices[i].Matrix);
                else
                    list.Add(CreateIdentityMatrix());
            }
            return list.ToArray();
        }

        /// <summary>
        /// The first plugin returning a non-null matrix wins, in plugin order; otherwise the
        /// hierarchy is searched according to Inherit.
        /// </summary>
        public ColorMatrix FindInheritColorMatrix()
        {
            foreach (var plugin in _plugins)
            {
                var cm = plugin.FindInheritColorMatrix();
                if (cm != null)
                    return cm;
            }

            return FindInheritColorMatrix(transform, Inherit);
        }

        /// <summary>
        /// Reports false when there are more matrices than slots, because RenderColorMatrix sends
        /// only the first _maxMatrices.
        /// </summary>
        public virtual Tuple<bool, string> GetStatusString()
        {
            if (Matrices.Count > _maxMatrices)
            {
                return Tuple.Create<bool, string>(false, "Too much Matrices ranges (" + Matrices.Count + " > " + _maxMatrices + ")");
            }
            return Tuple.Create<bool, string>(true, "The component is ready (with " + Matrices.Count + " matrices)");
        }

        /// <summary>
        /// Identity with m33 cleared, so column 3 of the padding matrix is all zeros.
        /// </summary>
        public static Matrix4x4 CreateIdentityMatrix()
        {
            var matrix = Matrix4x4.identity;
            matrix.m33 = 0f;
            return matrix;
        }

        /// <summary>
        /// Compares the four entries of column 3 (Matrix4x4 indexes row first) with exact float
        /// equality.
        /// </summary>
        public static bool Mergable(Mat4x4 mata, Mat4x4 matb)
        {
            var a = mata.Matrix;
            var b = matb.Matrix;

            return a[0, 3] == b[0, 3] && a[1, 3] == b[1, 3] && a[2, 3] == b[2, 3] && a[3, 3] == b[3, 3];
        }

        /// <summary>
        /// The search starts at tr.parent, so a ColorMatrix on the object itself is never returned.
        /// With Parent, only the direct parent is checked, which may give null; with Parents, it
        /// climbs until one is found or the root is reached.
        /// </summary>
        public static ColorMatrix FindInheritColorMatrix(Transform tr, EInherit inheritance)
        {
            if (tr.parent == null || inheritance == EInherit.Never)
                return null;

            if (inheritance == EInherit.Parent)
                return tr.parent.GetComponent<ColorMatrix>();

            var cm = tr.parent.GetComponent<ColorMatrix>();
            if (cm != null)
                return cm;

            return FindInheritColorMatrix(tr.parent.transform, inheritance);
        }

        /// <summary>
        /// Builds a new sharedMaterials array, putting pair.By in place of each material whose
        /// shader is listed and keeping the rest, then assigns it to the renderer.
        /// </summary>
        public static void ReplaceMaterialShader(Renderer r, ShaderReplaceList srl)
        {
            var materials = new List<Material>();
            for (int i = 0; i < r.sharedMaterials.Length; i++)
            {
                var pair = srl.Shaders.FirstOrDefault(kp => kp.Replace == r.sharedMaterials[i].shader);
                if (pair != null)
                    materials.Add(pair.By);
                else
                    materials.Add(r.sharedMaterials[i]);
            }
            r.sharedMaterials = materials.ToArray();
        }

        /// <summary>
        /// Returns an API for the first element whose NameInInspector equals name, or null if none
        /// matches.
        /// </summary>
        public API Matrix(string name, bool @global)
        {
            ColorMatrixElement cme = null;
            foreach (var matrix in GetComponents<ColorMatrixElement>())
            {
                if (matrix.NameInInspector == name)
                {
                    cme = matrix;
                    break;
                }
            }

            if (cme != null)
                return new API(this, cme, @global);

            return null;
        }

        /// <summary>
        /// Each setter wraps the assignment between SetGlobalEdit(_globalcm) and
        /// SetGlobalEdit(false), then calls UpdateMatrix, so the change appears at the next Update
        /// rather than immediately.
        /// </summary>
        public class API
        {
            public ColorMatrixElement Target
            {
                get { return _target; }
            }

            public float Ratio
            {
                get { return _target.Ratio; }
                set { _target.SetGlobalEdit(_globalcm); _target.Ratio = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public float HueRotation
            {
                get { return _target.HueRotation; }
                set { _target.SetGlobalEdit(_globalcm); _target.HueRotation = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public float Saturation
            {
                get { return _target.Saturation; }
                set { _target.SetGlobalEdit(_globalcm); _target.Saturation = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public float Lightness
            {
                get { return _target.Lightness; }
                set { _target.SetGlobalEdit(_globalcm); _target.Lightness = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public bool Inversion
            {
                get { return _target.Inversion; }
                set { _target.SetGlobalEdit(_globalcm); _target.Inversion = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public float SwapRatio
            {
                get { return _target.SwapRatio; }
                set { _target.SetGlobalEdit(_globalcm); _target.SwapRatio = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public int[] Swap
            {
                get { return _target.Swap; }
                set { _target.SetGlobalEdit(_globalcm); _target.Swap = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public Color RangeColor
            {
                get { return _target.RangeColor; }
                set { _target.SetGlobalEdit(_globalcm); _target.RangeColor = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public Vector2 RangeRatio
            {
                get { return _target.RangeRatio; }
                set { _target.SetGlobalEdit(_globalcm); _target.RangeRatio = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            public List<ScriptableColorMatrix.SubMatrix> CustomMatrices
            {
                get { return _target.CustomMatrices; }
                set { _target.SetGlobalEdit(_globalcm); _target.CustomMatrices = value; _target.SetGlobalEdit(false); _cm.UpdateMatrix(); }
            }

            private ColorMatrix _cm = null;
            private ColorMatrixElement _target = null;
            private bool _globalcm = false;

            public API(ColorMatrix cm, ColorMatrixElement target, bool globalcm = false)
            {
                _cm = cm;
                _target = target;
                _globalcm = globalcm;
            }
        }

        /// <summary>
        /// Ranges sets the shader's _DebugCM to 1.
        /// </summary>
        public enum EDebug
        {
            No, Ranges
        }

        /// <summary>
        /// Read by the static FindInheritColorMatrix.
        /// </summary>
        public enum EInherit
        {
            Parents, Parent, Never
        }
    }
}
