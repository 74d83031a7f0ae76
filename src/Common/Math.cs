using System;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>Extended functions to math in a global context.</summary>
    public static class Math
    {
        /// <summary>Returns a new value with an old range given</summary>
        /// <param name="value">Base value</param>
        /// <param name="oldMin">Old minimum range</param>
        /// <param name="oldMax">Old maximum range</param>
        /// <param name="min">New minimum range</param>
        /// <param name="max">New range</param>
        public static float Remap(float value, float oldMin, float oldMax, float min, float max)
        {
            // Maps linearly, so 5 in [0,10] mapped to [100,200] gives 150. Values outside the old
            // range are extrapolated. oldMin equal to oldMax gives infinity or NaN.
            return min + (value - oldMin) * (max - min) / (oldMax - oldMin);

        }
        
        /// <summary>Converts angle to a 2D vector. Angle 0 is up.</summary>
        public static Vector2 AngleToDirection(float angle)
        {
            // Adding 90 makes 0 point up and turns angles counterclockwise: 0 gives (0,1), 90
            // gives (-1,0).
            angle = angle + 90f; //Offset to make the angle local
            return new Vector2(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad));
        }
        
        /// <summary>Converts a 2D vector into an angle. Direction up corresponds to an angle of 0</summary>
        public static float DirectionToAngle(Vector2 direction)
        {    
            if (direction == Vector2.zero) 
            {
                return 0;
            }
            
            // Inverse of AngleToDirection: (-1,0) gives 90. Results lie in (-180,180].
            return Mathf.Atan2(-direction.x, direction.y) * Mathf.Rad2Deg;
        }
        
        /// <summary>Returns colliding coords between two lines.
        /// If there isn't any colliding coords, then returns null.</summary>
        public static float[] Intersects(Vector2 pA1, Vector2 pA2, Vector2 pB1, Vector3 pB2)
        {
            // det is the cross product of the two directions. Zero means they don't meet in a
            // single point.
            float det = (pA2.x - pA1.x) * (pB2.y - pB1.y) - (pA2.y - pA1.y) * (pB2.x - pB1.x);
                
            if (det == 0) 
            {
                return null; //Lines are parallel or the same.
            }
                
            // lambda and gamma are the positions along A and B. Both must lie in [0,1] for the
            // segments, not just the infinite lines, to cross.
            float lambda = ((pB1.x - pA1.x) * (pB2.y - pB1.y) - (pB1.y - pA1.y) * (pB2.x - pB1.x)) / det;
            float gamma  = ((pB1.x - pA1.x) * (pA2.y - pA1.y) - (pB1.y - pA1.y) * (pA2.x - pA1.x)) / det;
            if ((0 <= lambda) && (lambda <= 1) && (0 <= gamma) && (gamma <= 1)) 
            {
                // The crossing point as {x, y}.
                return new[] 
                {
                    pA1.x + lambda * (pA2.x - pA1.x),
                    pA1.y + lambda * (pA2.y - pA1.y),
                };
            }
                
            return null;
        }

        /// <summary>Returns boolean corresponding to a circle collision with square.</summary>
        public static bool Intersects(Rect rect, Vector2 circlePosition, float circleSize)
        {
            var circleDistance = Vector2.zero;
            circleDistance.x = System.Math.Abs(circlePosition.x - rect.center.x);
            circleDistance.y = System.Math.Abs (circlePosition.y - rect.center.y);
     
            // A circle outside the rect grown by circleSize on either axis can't touch it.
            if (circleDistance.x > rect.width/2f + circleSize)  
            { 
                return false; 
            }
            
            if (circleDistance.y > (rect.height/2f + circleSize)) 
            { 
                return false; 
            }
     
            // Having passed the checks above, a centre within the rect's span on one axis means
            // the circle overlaps an edge.
            if (circleDistance.x <= (rect.width/2f))
            {
                return true; 
            }
            
            if (circleDistance.y <= (rect.height/2)) 
            { 
                return true; 
            } 
      
            // Only a corner can touch now, so the distance to the corner is compared with
            // circleSize.
            return Mathf.Pow(circleDistance.x-rect.width/2f, 2) + Mathf.Pow(circleDistance.y - rect.height/2f, 2) <= Mathf.Pow(circleSize, 2);
        }

        /// <summary>Returns the distance between a point and a line.</summary>
        public static float DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
        {
            var lineDir = lineEnd - lineStart;
            var lineRelativePoint = point - lineStart;
            var lineLength = lineDir.magnitude;
            var lineDirNorm = lineDir;

            // A zero-length line keeps a zero direction, so the result is the distance to
            // lineStart.
            if (lineLength > 0.000001f)
            {
                lineDirNorm /= lineLength;
            }

            // The projection is clamped to the segment, so points past an end measure to that end.
            var dist = Mathf.Clamp(Vector3.Dot(lineDirNorm, lineRelativePoint), 0.0f, lineLength);

            return Vector3.Magnitude(lineStart + lineDirNorm * dist - point);
        }
        
        /// <summary>Performs a rotation of the segment formed by two Vector2 by a certain angles. 0 is up.</summary>
        public static Vector2 Vector2Rotate(Vector2 segmentStart, Vector2 segmentEnd, float angle = 0f) 
        {
            // Only the direction is rotated, counterclockwise by angle degrees. The result is
            // relative to segmentStart.
            var dir = segmentEnd - segmentStart;
            angle *= Mathf.Deg2Rad;
 
            float _cos = Mathf.Cos(angle), _sin = Mathf.Sin(angle);
            return new Vector2(dir.x * _cos - dir.y * _sin, dir.x * _sin + dir.y * _cos);
        }
    }
}
