/*
 * A component that owns one color-matrix layer, whose settings live in a ScriptableColorMatrix:
 * either an assigned asset or, after Awake, a runtime instance wrapping the component's own
 * serialized _localData. UpdateMatrix turns those settings, an optional parent matrix and the
 * LocalRatio weight into the Matrix property, and the editor members build a title and a 4x4
 * preview icon from it. Property setters write through to MatrixData.Data only when CanSet allows,
 * so editing a non-local asset needs SetGlobalEdit(true) first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("")]
    public class ColorMatrixElement : MonoBehaviour, IManagedComponent, IIndexabled
    {
        [SerializeField, HideInInspector]
        protected int _index = -1;

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        public Mat4x4 Matrix { get; set; }
        /// <summary>
        /// Settings source; when left null, Awake fills it with a runtime instance backed by
        /// _localData.
        /// </summary>
        public ScriptableColorMatrix MatrixData;

        /// <summary>
        /// Not serialized, so it returns to 1 on load; any value below 1 makes UpdateMatrix blend
        /// the result toward identity.
        /// </summary>
        [System.NonSerialized]
        public float LocalRatio = 1f;
        public bool IsLocal = true;

        /// <summary>
        /// Serialized fallback settings; because ColorMatrixData is a class, Awake shares this same
        /// object with the runtime MatrixData, so setter writes land here and are saved with the
        /// component.
        /// </summary>
        [SerializeField, HideInInspector]
        protected ScriptableColorMatrix.ColorMatrixData _localData = null;

        protected bool _setGlobal = false;

        [HideInInspector]
        public string NameInInspector = "";

        /// <summary>
        /// Does work only when no asset is assigned, and creates default settings if _localData is
        /// missing, for example after EditorRemoveLocal.
        /// </summary>
        public void Awake()
        {
            if (MatrixData == null)
            {
                if (_localData == null)
                {
                    _localData = new ScriptableColorMatrix.ColorMatrixData();
                }
                MatrixData = ScriptableObject.CreateInstance<ScriptableColorMatrix>();
                MatrixData.Data = _localData;
            }
        }

        private void OnValidate()
        {
            // Clears hideFlags when no ColorMatrix sits on the same GameObject, so the component
            // is shown in the Inspector; otherwise its flags are left as they are.
            if (GetComponent<ColorMatrix>() == null)
            {
                hideFlags = HideFlags.None;
            }
        }

        public void UpdateMatrix(Mat4x4 parent = null)
        {
            // Without settings the parent is ignored and a default matrix is used.
            if (MatrixData == null)
            {
                Matrix = new Mat4x4();
                return;
            }
            Matrix = MatrixData.GenMatrix(parent);
            // Mat4x4.Ratio leaves column 3 alone, so this blend keeps the range data intact.
            if (LocalRatio < 1)
            {
                Matrix.Ratio(LocalRatio);
            }
        }

        public string EditorTitle
        {
            get
            {
                if (NameInInspector.Length > 0)
                {
                    return NameInInspector;
                }
                // With no data or a zero Range the title is just "Matrix"; otherwise the Range
                // vector's text is appended.
                return "Matrix" + (MatrixData == null || MatrixData.Data == null || MatrixData.Data.Range == Vector4.zero ? "" : " " + MatrixData.Data.Range.ToString());
            }
        }

        public Texture2D EditorIcon => GenerateEditorIcon(Matrix);

        public string IconPath
        {
            get
            {
                return "";
            }
        }

        public static Texture2D GenerateEditorIcon(Mat4x4 matrix)
        {
            // The icon is a 4x4 grid of primary, mixed and gray colors, each run through the
            // matrix so it previews the effect; pixel (3,0) instead shows the range color taken
            // from the matrix's column 3 and is left untransformed.
            Texture2D icon = new Texture2D(4, 4);

            /* Set base color values */
            icon.SetPixel(0, 3, new Color(.8f, 0, 0));
            icon.SetPixel(1, 3, new Color(.8f, .8f, 0));
            icon.SetPixel(2, 3, new Color(.8f, 0, .8f));
            icon.SetPixel(3, 3, new Color(.9f, .4f, .4f));

            icon.SetPixel(0, 2, new Color(.8f, .8f, 0));
            icon.SetPixel(1, 2, new Color(0, .8f, 0));
            icon.SetPixel(2, 2, new Color(0, .8f, .8f));
            icon.SetPixel(3, 2, new Color(.4f, .9f, .4f));

            icon.SetPixel(0, 1, new Color(.8f, 0, .8f));
            icon.SetPixel(1, 1, new Color(0, .8f, .8f));
            icon.SetPixel(2, 1, new Color(0, 0, .8f));
            icon.SetPixel(3, 1, new Color(.4f, .4f, .9f));

            icon.SetPixel(0, 0, new Color(.8f, .8f, .8f));
            icon.SetPixel(1, 0, new Color(.8f, .8f, .8f));
            icon.SetPixel(2, 0, new Color(.8f, .8f, .8f));
            if (matrix != null)
            {
                icon.SetPixel(3, 0, new Color(matrix.Matrix[0, 3], matrix.Matrix[1, 3], matrix.Matrix[2, 3]));
            }
            

            /* Change the color values by the matrix */
            if (matrix != null)
            {
                for (int x = 0; x < 4; x++)
                {
                    for (int y = 0; y < 4; y++)
                    {
                        if (x == 3 && y == 0)
                        {
                            continue;
                        }
                        Color c = icon.GetPixel(x, y);

                        // The color is treated as a row vector times the matrix: column k gives
                        // output channel k and row 3 adds an offset, matching Mat4x4.Xformpnt; new
                        // Color(r, g, b) sets alpha to 1.
                        float r = c.r * matrix.Matrix[0, 0] + c.g * matrix.Matrix[1, 0] + c.b * matrix.Matrix[2, 0] + matrix.Matrix[3, 0];
                        float g = c.r * matrix.Matrix[0, 1] + c.g * matrix.Matrix[1, 1] + c.b * matrix.Matrix[2, 1] + matrix.Matrix[3, 1];
                        float b = c.r * matrix.Matrix[0, 2] + c.g * matrix.Matrix[1, 2] + c.b * matrix.Matrix[2, 2] + matrix.Matrix[3, 2];

                        icon.SetPixel(x, y, new Color(r, g, b));
                    }
                }
            }

            icon.Apply();
            return icon;
        }

        public void EditorSaveLocal()
        {
            // Deep-copies the current settings into _localData, so the component keeps its own
            // serialized copy apart from MatrixData.
            if (MatrixData != null && MatrixData.Data != null)
            {
                _localData = MatrixData.Data.Clone();
            }
        }

        public void EditorRemoveLocal()
        {
            _localData = null;
        }

        /// <summary>
        /// When false, every property setter below silently ignores the write.
        /// </summary>
        protected bool CanSet => IsLocal || _setGlobal;

        public void SetGlobalEdit(bool v)
        {
            _setGlobal = v;
        }

        /* Ratio */
        public float Ratio
        {
            get
            {
                // The getters read MatrixData.Data directly, so MatrixData must be set (an asset,
                // or Awake having run) before they are used.
                return MatrixData.Data.Ratio;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.Ratio = value;
                }
            }
        }

        /* HueRotation */
        public float HueRotation
        {
            get
            {
                return MatrixData.Data.HueRotation;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.HueRotation = value;
                }
            }
        }

        /* Saturation */
        public float Saturation
        {
            get
            {
                return MatrixData.Data.Saturation;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.Saturation = value;
                }
            }
        }

        /* Lightness */
        public float Lightness
        {
            get
            {
                return MatrixData.Data.Lightness;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.Lightness = value;
                }
            }
        }

        /* Invertion */
        public bool Inversion
        {
            get
            {
                return MatrixData.Data.Inversion;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.Inversion = value;
                }
            }
        }

        /* SwapRatio */
        public float SwapRatio
        {
            get
            {
                return MatrixData.Data.SwapRatio;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.SwapRatio = value;
                }
            }
        }

        /* Swap */
        public int[] Swap
        {
            get
            {
                return MatrixData.Data.Swap;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.Swap = value;
                }
            }
        }

        /* Color */
        public Color RangeColor
        {
            get
            {
                // Vector4 converts to Color component by component, so alpha carries Range.w, the
                // packed RangeRatio value.
                return MatrixData.Data.Range;
            }
            set
            {
                if (CanSet)
                {
                    // Only x, y and z are written, which leaves Range.w and its RangeRatio packing
                    // untouched.
                    MatrixData.Data.Range.x = value.r;
                    MatrixData.Data.Range.y = value.g;
                    MatrixData.Data.Range.z = value.b;
                }
            }
        }

        /* Ratio */
        public Vector2 RangeRatio
        {
            get
            {
                // Range.w packs two numbers: the integer part holds y times 100 and the fraction
                // holds x, so w = 50.25 reads back as (0.25, 0.5).
                float intPart = Mathf.FloorToInt(MatrixData.Data.Range.w);
                float floatPart = MatrixData.Data.Range.w - intPart;
                intPart *= 0.01f;

                return new Vector2(floatPart, intPart);
            }
            set
            {
                if (CanSet)
                {
                    // Setting (0.25, 0.5) stores floor(50) + 0.25 = 50.25; x must stay in [0, 1)
                    // or it spills into the integer part, and y keeps only two decimals.
                    MatrixData.Data.Range.w = Mathf.FloorToInt(value.y * 100) + value.x;
                }
            }
        }

        /* Custom matrices */
        public List<ScriptableColorMatrix.SubMatrix> CustomMatrices
        {
            get
            {
                return MatrixData.Data.Matrices;
            }
            set
            {
                if (CanSet)
                {
                    MatrixData.Data.Matrices = value;
                }
            }
        }
    }
}
