/*
 * A serializable 4x4 color matrix wrapping Unity's Matrix4x4. The upper 3x3 block mixes red, green
 * and blue, row 3 holds per-channel offsets, and column 3 (m03 to m33) carries range data that
 * ordinary products leave at zero. Transform helpers such as Saturate, HueRotate, SwapRGBTo and
 * Invert each build a standalone matrix and combine it through Mult, which relies on the static
 * Matrixmult; HueRotate also uses the private rotate, shear and point-transform helpers.
 */
using System;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [Serializable]
    public class Mat4x4 : IEquatable<Mat4x4>
    {
        /// <summary>
        /// Channel permutations as index arrays: entry i names the output channel that input
        /// channel i is moved to by SwapRGBTo.
        /// </summary>
        public static class SwapType
        {
            public static int[] Make(string value)
            {
                int[] val = new int[3];
                for (int i = 0; i < 3; i++)
                {
                    // Any character other than R or G maps to 2, so "GRB" gives {1, 0, 2}; the
                    // string needs at least three characters.
                    val[i] = value[i] == 'R' ? 0 : value[i] == 'G' ? 1 : 2;
                }
                return val;
            }

            public static bool Equals(int[] a, int[] b)
            {
                return a[0] == b[0] && a[1] == b[1] && a[2] == b[2];
            }

            public static int[] RGB = { 0, 1, 2 };
            public static int[] RBG = { 0, 2, 1 };
            public static int[] BGR = { 2, 1, 0 };
            public static int[] BRG = { 2, 0, 1 };
            public static int[] GRB = { 1, 0, 2 };
            public static int[] GBR = { 1, 2, 0 };
        }

        public Matrix4x4 Matrix => _mat;

        /// <summary>
        /// Identity for the color part but with m33 = 0, so a new matrix starts with no offsets and
        /// an all-zero range column.
        /// </summary>
        public static readonly Matrix4x4 Matrix4x4Identity2 = new Matrix4x4()
        {
            m00 = 1,
            m01 = 0,
            m02 = 0,
            m03 = 0,
            m10 = 0,
            m11 = 1,
            m12 = 0,
            m13 = 0,
            m20 = 0,
            m21 = 0,
            m22 = 1,
            m23 = 0,
            m30 = 0,
            m31 = 0,
            m32 = 0,
            m33 = 0
        };

        /// <summary>
        /// Per-channel luminance weights summing to 1, used for desaturation and for the non-simple
        /// hue path.
        /// </summary>
        private static readonly float[] _luminance = { 0.3086f, 0.6094f, 0.0820f };

        [SerializeField]
        private Matrix4x4 _mat = Matrix4x4Identity2;

        public Mat4x4()
        {
        }

        public Mat4x4(Matrix4x4 mat4x4)
        {
            // Multiplying the default matrix by mat copies its 3x3 block and row-3 offsets but not
            // column 3, which Matrixmult leaves at zero; the implicit conversion from Matrix4x4
            // goes through here.
            Mult(mat4x4);
        }

        public Mat4x4(params float[] values)
        {
            _mat = Matrix4x4.zero;
            // Four values fill whole rows, so row i becomes values[i] in every column; otherwise
            // at least 16 values are read in row-major order.
            if (values.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    _mat[i, 0] = values[i];
                    _mat[i, 1] = values[i];
                    _mat[i, 2] = values[i];
                    _mat[i, 3] = values[i];
                }
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    _mat[i, j] = values[i * 4 + j];
                }
            }
        }

        public static implicit operator Mat4x4(Matrix4x4 mat) => new Mat4x4(mat);
        public static implicit operator Matrix4x4(Mat4x4 mat) => mat.Matrix;

        public override string ToString()
        {
            return $"{_mat[0, 0]}, {_mat[0, 1]}, {_mat[0, 2]}, {_mat[0, 3]}\n" +
                   $"{_mat[1, 0]}, {_mat[1, 1]}, {_mat[1, 2]}, {_mat[1, 3]}\n" +
                   $"{_mat[2, 0]}, {_mat[2, 1]}, {_mat[2, 2]}, {_mat[2, 3]}\n" +
                   $"{_mat[3, 0]}, {_mat[3, 1]}, {_mat[3, 2]}, {_mat[3, 3]}";
        }

        /// <summary>
        /// Sets the matrix to mult times the current one; with colors as row vectors, as Xformpnt
        /// computes them, mult acts on a color before everything already accumulated. Column 3 is
        /// reset to zero.
        /// </summary>
        public void Mult(Matrix4x4 mult)
        {
            _mat = Matrixmult(_mat, mult);
        }

        public void Mult(Mat4x4 mult)
        {
            _mat = Matrixmult(_mat, mult.Matrix);
        }

        /// <summary>
        /// Writes values[i] into row i of column col, so up to four values fit.
        /// </summary>
        public void Column(int col, params float[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                _mat[i, col] = values[i];
            }
        }

        public float[] Column(int col)
        {
            return new float[] { _mat[0, col], _mat[1, col], _mat[2, col], _mat[3, col] };
        }

        public void Row(int row, params float[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                _mat[row, i] = values[i];
            }
        }

        /// <summary>
        /// Blends toward identity: at ratio r each 3x3 and offset entry becomes identity + (entry -
        /// identity) * r, so m00 = 2 with r = 0.25 gives 2 + (1 - 2) * 0.75 = 1.25. The input is
        /// clamped to [0, 1], and column 3 is untouched.
        /// </summary>
        public void Ratio(float ratio = 1)
        {
            ratio = Mathf.Clamp(ratio, 0, 1);
            _mat.m00 = _mat.m00 + (1f - _mat.m00) * (1 - ratio);
            _mat.m01 = _mat.m01 * ratio;
            _mat.m02 = _mat.m02 * ratio;
            _mat.m10 = _mat.m10 * ratio;
            _mat.m11 = _mat.m11 + (1f - _mat.m11) * (1 - ratio);
            _mat.m12 = _mat.m12 * ratio;
            _mat.m20 = _mat.m20 * ratio;
            _mat.m21 = _mat.m21 * ratio;
            _mat.m22 = _mat.m22 + (1f - _mat.m22) * (1 - ratio);
            _mat.m30 = _mat.m30 + (-_mat.m30) * (1 - ratio);
            _mat.m31 = _mat.m31 + (-_mat.m31) * (1 - ratio);
            _mat.m32 = _mat.m32 + (-_mat.m32) * (1 - ratio);
        }

        public Mat4x4 Clone()
        {
            // Row-major copy through the 16-value constructor, so column 3 is kept, unlike with
            // the Matrix4x4 constructor.
            return new Mat4x4(new float[]
            {
                _mat.m00, _mat.m01, _mat.m02, _mat.m03,
                _mat.m10, _mat.m11, _mat.m12, _mat.m13,
                _mat.m20, _mat.m21, _mat.m22, _mat.m23,
                _mat.m30, _mat.m31, _mat.m32, _mat.m33,
            });
        }

        /* The classic color transform methods */
        public void Scale(float sca)
        {
            Matrix4x4 mat = Matrix4x4.identity;
            mat.m00 = sca;
            mat.m11 = sca;
            mat.m22 = sca;
            Mult(mat);
        }

        public void Lighten(float light)
        {
            Matrix4x4 mat = Matrix4x4.identity;
            mat.m30 = light;
            mat.m31 = light;
            mat.m32 = light;
            Mult(mat);
        }

        public void Saturate(float sat)
        {
            Matrix4x4 mat = Matrix4x4.identity;
            // At sat = 1 this is identity; at sat = 0 every output channel becomes 0.3086 r +
            // 0.6094 g + 0.0820 b, a gray; values above 1 increase each channel's distance from
            // that gray.
            float v0 = (1 - sat) * _luminance[0];
            float v1 = (1 - sat) * _luminance[1];
            float v2 = (1 - sat) * _luminance[2];
            mat.m00 = v0 + sat;
            mat.m01 = v0;
            mat.m02 = v0;
            mat.m10 = v1;
            mat.m11 = v1 + sat;
            mat.m12 = v1;
            mat.m20 = v2;
            mat.m21 = v2;
            mat.m22 = v2 + sat;
            Mult(mat);
        }

        public void HueRotate(float rot, bool simple = true)
        {
            Matrix4x4 mat = Matrix4x4.identity;
            // Turns the gray diagonal (1, 1, 1) onto the Z axis. An X rotation with sine and
            // cosine both 1/sqrt 2 gives (1, 0, sqrt 2), and a Y rotation with sine -1/sqrt 3 then
            // gives (0, 0, sqrt 3), so the hue turn by rot degrees is a plain Z rotation.
            float magnitude = Mathf.Sqrt(2f);
            {
                float xSin = 1 / magnitude;
                float xCos = 1 / magnitude;
                mat = Xrotatemat(mat, xSin, xCos);

                magnitude = Mathf.Sqrt(3f);

                float ySin = -1 / magnitude;
                float yCos = (Mathf.Sqrt(2f) / magnitude);
                mat = Yrotatemat(mat, ySin, yCos);

                float shearX = 0f;
                float shearY = 0f;

                // Only when simple is false: the luminance weights are pushed through the
                // alignment, and a Z shear from their x/z and y/z ratios is applied before the
                // turn and undone after it.
                if (!simple)
                {
                    var actual = Xformpnt(mat, new Vector3(_luminance[0], _luminance[1], _luminance[2]));
                    shearX = actual.x / actual.z;
                    shearY = actual.y / actual.z;
                    mat = Zshearmat(mat, shearX, shearY);
                }

                float zSin = Mathf.Sin(rot * Mathf.Deg2Rad);
                float zCos = Mathf.Cos(rot * Mathf.Deg2Rad);
                mat = Zrotatemat(mat, zSin, zCos);

                if (!simple)
                {
                    mat = Zshearmat(mat, -shearX, -shearY);
                }

                // Undoes the two alignment rotations in reverse order by negating the sine.
                mat = Yrotatemat(mat, -ySin, yCos);
                mat = Xrotatemat(mat, -xSin, xCos);
                Mult(mat);
            }
        }

        /// <summary>
        /// A ratio of 1 moves each channel fully, 0 returns early, and values between mix; with
        /// swapType GRB at 0.5, both red and green output half red plus half green.
        /// </summary>
        public void SwapRGBTo(int[] swapType, float ratio = 1)
        {
            if (ratio == 0)
            {
                return;
            }

            Matrix4x4 mat = Matrix4x4.identity;
            float val;

            for (int i = 0; i < 3; ++i)
            {
                // Each pass touches only row i, trading the weights of columns i and swapType[i]
                // by ratio; val is computed from the original entries before either is
                // overwritten.
                val = (mat[i, swapType[i]] * (1 - ratio)) + (mat[i, i] * ratio);
                mat[i, i] = (mat[i, i] * (1 - ratio)) + (mat[i, swapType[i]] * ratio);
                mat[i, swapType[i]] = val;
            }

            Mult(mat);
        }

        public void Invert(float ratio = 1)
        {
            if (ratio == 0)
            {
                return;
            }

            Matrix4x4 mat = Matrix4x4.identity;
            // At ratio 1 each channel becomes 1 - c; at 0.5 the diagonal is 0, so every channel
            // outputs 0.5.
            mat.m00 = 1 - (ratio * 2f);
            mat.m11 = 1 - (ratio * 2f);
            mat.m22 = 1 - (ratio * 2f);
            mat.m30 = ratio;
            mat.m31 = ratio;
            mat.m32 = ratio;
            Mult(mat);
        }

        public bool Equals(Mat4x4 other)
        {
            return _mat.m00 == other._mat.m00 && _mat.m01 == other._mat.m01 && _mat.m02 == other._mat.m02 && _mat.m03 == other._mat.m03 && _mat.m10 == other._mat.m10 && _mat.m11 == other._mat.m11 && _mat.m12 == other._mat.m12 && _mat.m13 == other._mat.m13 && _mat.m20 == other._mat.m20 && _mat.m21 == other._mat.m21 && _mat.m22 == other._mat.m22 && _mat.m23 == other._mat.m23 && _mat.m30 == other._mat.m30 && _mat.m31 == other._mat.m31 && _mat.m32 == other._mat.m32 && _mat.m33 == other._mat.m33;
        }

        /* Matrix  methods */
        public static Matrix4x4 Matrixmult(Matrix4x4 mat1, Matrix4x4 mat2, bool withRanges = false)
        //    Pre multiplies mat1 by mat2, I.e. mat = mat2 * mat1.  This is so
        // that the operations occur in the order they would be written in a
        // technical paper.
        {
            int i, j;
            // Starts from zero, so column 3 stays zero unless withRanges fills it below.
            Matrix4x4 mat = Matrix4x4.zero;

            for (j = 0; j < 3; j++) /* rotation & scale */
                for (i = 0; i < 3; i++)
                    mat[j, i] = mat2[j, 0] * mat1[0, i] +
                            mat2[j, 1] * mat1[1, i] +
                            mat2[j, 2] * mat1[2, i];

            // Offset row: mat2's offsets pushed through mat1's 3x3 block, plus mat1's own offsets.
            mat[3, 0] = mat2[3, 0] * mat1[0, 0] + mat2[3, 1] * mat1[1, 0] + mat2[3, 2] * mat1[2, 0] + mat1[3, 0]; /* translation */
            mat[3, 1] = mat2[3, 0] * mat1[0, 1] + mat2[3, 1] * mat1[1, 1] + mat2[3, 2] * mat1[2, 1] + mat1[3, 1]; /* translation */
            mat[3, 2] = mat2[3, 0] * mat1[0, 2] + mat2[3, 1] * mat1[1, 2] + mat2[3, 2] * mat1[2, 2] + mat1[3, 2]; /* translation */

            if (!withRanges)
            {
                return mat;
            }

            // The range colors of the two inputs are averaged.
            mat[0, 3] = (mat1[0, 3] + mat2[0, 3]) / 2f;
            mat[1, 3] = (mat1[1, 3] + mat2[1, 3]) / 2f;
            mat[2, 3] = (mat1[2, 3] + mat2[2, 3]) / 2f;


            // m33 packs an integer part and a fraction (see ColorMatrixElement.RangeRatio), and
            // each is averaged separately, the integer with integer division: 50.2 and 30.4 give
            // (50 + 30) / 2 = 40 and (0.2 + 0.4) / 2 = 0.3, so 40.3.
            int round = (Mathf.RoundToInt(mat1[3, 3]) + Mathf.RoundToInt(mat2[3, 3])) / 2;
            float val = ((mat1[3, 3] - Mathf.RoundToInt(mat1[3, 3])) + (mat2[3, 3] - Mathf.RoundToInt(mat2[3, 3]))) / 2f;

            mat[3, 3] = round + val;
            return mat;
        }

        static Matrix4x4 Xrotatemat(Matrix4x4 mat, float rs, float rc)
        //    Returns given matrix X-rotated by angle whose sine is rs and cosine
        // is rc.
        {
            Matrix4x4 rmat = Matrix4x4.identity;

            rmat.m11 = rc;
            rmat.m12 = rs;
            rmat.m21 = -rs;
            rmat.m22 = rc;

            return Matrixmult(rmat, mat);
        }

        static Matrix4x4 Yrotatemat(Matrix4x4 mat, float rs, float rc)
        //    Returns given matrix Y-rotated by angle whose sine is rs and cosine
        // is rc.
        {
            Matrix4x4 rmat = Matrix4x4.identity;

            rmat.m00 = rc;
            rmat.m02 = -rs;
            rmat.m20 = rs;
            rmat.m22 = rc;

            return Matrixmult(rmat, mat);
        }

        static Matrix4x4 Zrotatemat(Matrix4x4 mat, float rs, float rc)
        //    Returns given matrix Z-rotated by angle whose sine is rs and cosine
        // is rc.
        {
            Matrix4x4 rmat = Matrix4x4.identity;

            rmat.m00 = rc;
            rmat.m01 = rs;
            rmat.m10 = -rs;
            rmat.m11 = rc;

            return Matrixmult(rmat, mat);
        }

        static Matrix4x4 Zshearmat(Matrix4x4 mat, float dx, float dy)
        //    Returns given matrix Z-sheared by dx in X and dy in Y.
        {
            Matrix4x4 smat = Matrix4x4.identity;

            smat.m02 = dx;
            smat.m12 = dy;
            return Matrixmult(smat, mat);
        }

        static Vector3 Xformpnt(Matrix4x4 mat, Vector3 point)
        // Returns a point pre-transformed by a matrix.
        // I.e. result = mat * point
        {
            // Row-vector transform: the point times the 3x3 block, plus the row-3 offsets.
            return new Vector3(point.x * mat.m00 + point.y * mat.m10 + point.z * mat.m20 + mat.m30,
                                 point.x * mat.m01 + point.y * mat.m11 + point.z * mat.m21 + mat.m31,
                                 point.x * mat.m02 + point.y * mat.m12 + point.z * mat.m22 + mat.m32);
        }
    }
}
