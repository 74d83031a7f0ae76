/*
 * An asset that holds one set of color-matrix settings, ColorMatrixData, and turns it into a
 * Mat4x4 through GenMatrix. GenMatrix starts from a copy of an optional parent matrix, multiplies
 * in weighted custom matrices and then each adjustment whose value differs from its neutral
 * default, writes the range into column 3, and finally blends the whole toward identity by Ratio.
 * Clone and Equals work field by field, and the custom matrices are copied deeply.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CreateAssetMenu(fileName = "ColorMatrix", menuName = "Wonderland/ColorMatrix", order = 480)]
    public class ScriptableColorMatrix : ScriptableObject, IEquatable<ScriptableColorMatrix>
    {
        [Serializable]
        public class SubMatrix
        {
            /// <summary>
            /// Key is a matrix applied with Value as its blend weight; GenMatrix skips entries
            /// whose Value is 0 or less.
            /// </summary>
            public Mat4x4 Key;
            public float Value;

            public SubMatrix(Mat4x4 key, float value)
            {
                Key = key;
                Value = value;
            }
        }

        [Serializable]
        public class ColorMatrixData
        {
            /// <summary>
            /// These defaults are the values GenMatrix treats as no change, so a fresh instance
            /// adds only the all-zero range column.
            /// </summary>
            public float Ratio = 1f;
            public float Saturation = 1f;
            public float Lightness = 0f;
            public float HueRotation = 0f;
            public float SwapRatio = 0f;
            public int[] Swap = new int[0];
            public bool Inversion = false;

            public List<SubMatrix> Matrices = new List<SubMatrix>();
            public Vector4 Range = Vector4.zero;

            public ColorMatrixData Clone()
            {
                ColorMatrixData data = new ColorMatrixData();
                data.Ratio = Ratio;
                data.Saturation = Saturation;
                data.Lightness = Lightness;
                data.HueRotation = HueRotation;
                data.SwapRatio = SwapRatio;
                // Swap is shared by reference, while each custom matrix gets its own copy.
                data.Swap = Swap;
                data.Inversion = Inversion;
                data.Matrices = new List<SubMatrix>();
                foreach (SubMatrix mat in Matrices)
                {
                    data.Matrices.Add(new SubMatrix(mat.Key.Clone(), mat.Value));
                }
                data.Range = Range;
                return data;
            }
        }

        [SerializeField]
        public ColorMatrixData Data;

        /* Compute the global matrix of our color */
        public Mat4x4 GenMatrix(Mat4x4 inherit = null)
        {
            // Cloning leaves the caller's parent matrix unchanged.
            Mat4x4 mat = inherit != null ? inherit.Clone() : new Mat4x4();
            if (Data == null)
            {
                return mat;
            }

            for (int i = 0; i < Data.Matrices.Count; i++)
            {
                // Each entry is blended toward identity by its Value before being multiplied in;
                // values above 1 act as 1 because Ratio clamps.
                if (Data.Matrices[i].Value > 0)
                {
                    Mat4x4 m = Data.Matrices[i].Key.Clone();
                    m.Ratio(Data.Matrices[i].Value);
                    mat.Mult(m);
                }
            }
            if (Data.Saturation != 1f)
            {
                mat.Saturate(Data.Saturation);
            }
            if (Data.Lightness != 0f)
            {
                mat.Lighten(Data.Lightness);
            }
            if (Data.HueRotation != 0f)
            {
                mat.HueRotate(Data.HueRotation, true);
            }
            if (Data.Swap.Length > 0)
            {
                // A SwapRatio of 0 makes SwapRGBTo return without change.
                mat.SwapRGBTo(Data.Swap, Data.SwapRatio);
            }
            if (Data.Inversion)
            {
                mat.Invert(1);
            }
            // Must follow every Mult, since each product resets column 3 to zero; Ratio below
            // leaves it alone.
            mat.Column(3, Data.Range.x, Data.Range.y, Data.Range.z, Data.Range.w);
            if (Data.Ratio != 1)
            {
                // Blends the whole result, parent included, toward identity.
                mat.Ratio(Data.Ratio);
            }
            return mat;
        }

        public ScriptableColorMatrix Clone()
        {
            ScriptableColorMatrix clone = CreateInstance<ScriptableColorMatrix>();
            if (Data == null)
            {
                // With no data, the new asset is returned without anything being copied.
                return clone;
            }
            clone.Data = new ColorMatrixData();
            clone.Data.Ratio = Data.Ratio;
            clone.Data.Saturation = Data.Saturation;
            clone.Data.Lightness = Data.Lightness;
            clone.Data.HueRotation = Data.HueRotation;
            clone.Data.SwapRatio = Data.SwapRatio;
            clone.Data.Swap = Data.Swap;
            clone.Data.Inversion = Data.Inversion;
            clone.Data.Matrices = new List<SubMatrix>();
            foreach (SubMatrix mat in Data.Matrices)
            {
                clone.Data.Matrices.Add(new SubMatrix(mat.Key.Clone(), mat.Value));
            }
            clone.Data.Range = Data.Range;

            return clone;
        }

        public bool Equals(ScriptableColorMatrix other)
        {
            // A null Data equals only another null Data; other itself must not be null.
            if (Data == null)
            {
                return other.Data == null;
            }
            if (other.Data == null)
            {
                return false;
            }
            if (Data.HueRotation != other.Data.HueRotation ||
                Data.Inversion != other.Data.Inversion ||
                Data.Lightness != other.Data.Lightness ||
                Data.Ratio != other.Data.Ratio ||
                Data.Saturation != other.Data.Saturation ||
                Data.SwapRatio != other.Data.SwapRatio ||
                Data.Matrices.Count != other.Data.Matrices.Count ||
                Data.Swap.Length != other.Data.Swap.Length)
            {
                return false;
            }
            for (int i = 0; i < Data.Swap.Length; i++)
            {
                if (Data.Swap[i] != other.Data.Swap[i])
                {
                    return false;
                }
            }
            // Custom matrices must match in order, with key entries compared exactly.
            for (int i = 0; i < Data.Matrices.Count; i++)
            {
                if (!Data.Matrices[i].Key.Equals(other.Data.Matrices[i].Key) ||
                    Data.Matrices[i].Value != other.Data.Matrices[i].Value)
                {
                    return false;
                }
            }
            // Unity's Vector4 inequality uses a small tolerance, unlike the exact float checks
            // above.
            if (Data.Range != other.Data.Range)
            {
                return false;
            }
            return true;
        }
    }
}
