/*
 * Converts between Vector2, Vector3 and Quaternion. Also rotates a Vector2 about the origin by
 * calling Math.Vector2Rotate.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class VectorExtensions
    {
        public static Vector3 ToVector3(this Vector2 vect, float z = 0f)
        {
            return new Vector3(vect.x, vect.y, z);
        }

        public static Vector2 Rotate(this Vector2 vect, float angle = 0f)
        {
            // With the zero vector as the start, the segment direction equals vect, so it is
            // rotated about the origin by angle degrees.
            return Math.Vector2Rotate(Vector2.zero, vect, angle);
        }

        public static Vector2 ToVector2(this Vector3 vect)
        {
            // The z component is dropped.
            return new Vector2(vect.x, vect.y);
        }

        /// <summary>Converts a Vector3 to a Quaternion</summary>
        public static Quaternion ToQuaternion(this Vector3 vect)
        {
            // The vector's components are read as Euler angles in degrees.
            return new Quaternion { eulerAngles = vect };
        }
    }
    
}
