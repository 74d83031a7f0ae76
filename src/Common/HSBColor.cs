/*
 * Converts an RGB Color into hue, saturation and brightness with the hexcone formulas, and keeps
 * alpha unchanged.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// A color as hue, saturation and brightness, each in [0,1]
    /// </summary>
    public struct HSBColor
    {
        public float h;
        public float s;
        public float b;
        public float a;

        public HSBColor( Color color )
        {
            float max = Mathf.Max( color.r , Mathf.Max( color.g , color.b ) );
            float min = Mathf.Min( color.r , Mathf.Min( color.g , color.b ) );
            float delta = max - min;

            h = 0f;
            if ( delta > 0f )
            {
                // The largest channel selects the hue sector; for example, (1, 0.5, 0) gives
                // (0.5-0)/1 = 0.5, and dividing by 6 gives about 0.083. Grays have a delta of 0
                // and keep a hue of 0.
                if ( max == color.r )
                    h = ( color.g - color.b ) / delta;
                else if ( max == color.g )
                    h = ( color.b - color.r ) / delta + 2f;
                else
                    h = ( color.r - color.g ) / delta + 4f;
                // Repeat wraps negative sectors into [0,1); for example, -0.5/6 becomes about
                // 0.917.
                h = Mathf.Repeat( h / 6f , 1f );
            }
            s = max > 0f ? delta / max : 0f;
            b = max;
            a = color.a;
        }
    }
}
