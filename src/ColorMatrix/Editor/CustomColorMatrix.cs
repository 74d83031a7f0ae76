using System;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Named matrices offered by the "Custom matrices" list of the ScriptableColorMatrix editor (its public static fields).
    /// </summary>
    public static class CustomColorMatrix
    {
        /// <summary>
        /// Every public static Mat4x4 field here is listed under its field name by
        /// ScriptableColorMatrixEditor. Stored entries are matched by value, so changing a value
        /// here makes saved entries show as "Unknown matrix".
        /// </summary>
        public static Mat4x4 Grayscale = Make(m => m.Saturate(0f));
        public static Mat4x4 Negative = Make(m => m.Invert(1f));
        public static Mat4x4 SwapRedBlue = Make(m => m.SwapRGBTo(Mat4x4.SwapType.BGR, 1f));
        public static Mat4x4 Sepia = new Mat4x4(
            0.393f, 0.349f, 0.272f, 0f,
            0.769f, 0.686f, 0.534f, 0f,
            0.189f, 0.168f, 0.131f, 0f,
            0f, 0f, 0f, 0f);

        /// <summary>
        /// The operation is applied to a freshly constructed Mat4x4, which is then returned.
        /// </summary>
        private static Mat4x4 Make(Action<Mat4x4> operation)
        {
            Mat4x4 mat = new Mat4x4();
            operation(mat);
            return mat;
        }
    }
}
