/*
 * Color helpers for the HSB model: hue is taken from HSBColor, while saturation and brightness are
 * computed directly from the channels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public static class ColorExtensions
	{
		public static HSBColor ToHSB(this Color color)
        {
			return new HSBColor(color);
        }

		public static float GetHue(this Color color)
        {
			return new HSBColor(color).h;
        }

		public static float GetSaturation(this Color color)
        {
			float r = color.r;
			float g = color.g;
			float b = color.b;
			float max = Mathf.Max(r, Mathf.Max(g, b));
			if (max <= 0)
			{
				return 0f;
			}

			float min = Mathf.Min(r, Mathf.Min(g, b));
			// Example: (1, 0.5, 0) gives (1-0)/1 = 1; black returns 0 earlier, which avoids a
			// division by zero.
			return (max - min) / max * 1f;
		}

		public static float GetBrightness(this Color color)
		{
			// Brightness is the largest channel, clamped so it is never negative.
			return Mathf.Max(Mathf.Max(color.r, Mathf.Max(color.g, color.b)), 0);
		}
	}
}
