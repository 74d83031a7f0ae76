/*
 * Builds a color matrix from the hue, saturation and brightness of two colors, with a toggle for
 * each part. UpdateRotation, called from OnEditorUpdate, rebuilds the cached _transmat from the
 * colors and toggles. AfterUpdate multiplies that cached matrix into an entry of
 * ColorMatrix.Matrices, so it reflects the colors only as of the last UpdateRotation.
 */
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("")]
    public class ColorMatrixColorToColorPlugin : ColorMatrixPlugin
    {
        public Color Origin;
        public Color Destination;
        [Tooltip("Enable hue")]
        public bool Hue = true;
        [Tooltip("Enable saturation")]
        public bool Saturation = false;
        [Tooltip("Enable lightness")]
        public bool Lightness = false;

        [SerializeField, HideInInspector]
        private Mat4x4 _transmat = new Mat4x4();

        public override string EditorTitle
        {
            get
            {
                return "ColorToColor";
            }
        }

        public override string EditorDescription
        {
            get
            {
                // Lines for disabled channels become empty strings, so only enabled channels list
                // their current value.
                return "Apply a hue rotation to transform the first color to the second" + (Hue ? $"\nActual rotation : {ActualRotation}" : "") + (Saturation ? $"\nActual saturation : {ActualSaturation}" : "") + (Lightness ? $"\nActual lightness : {ActualBrightness}" : "");
            }
        }

        public override string IconPath
        {
            get
            {
                return "ColorMatrix_pluginColor2Color";
            }
        }

        public override bool Multiple()
        {
            return true;
        }


        public float ActualRotation
        {
            get
            {
                // The hue difference is multiplied by 360 and passed to HueRotate, which reads its
                // argument as degrees; a negative difference turns the hue the other way.
                return (Destination.GetHue() - Origin.GetHue()) * 360;
            }
        }

        public float ActualSaturation
        {
            get
            {
                return Destination.GetSaturation();
            }
        }

        public float ActualBrightness
        {
            get
            {
                return Destination.GetBrightness() - Origin.GetBrightness();
            }
        }

        public override void OnEditorUpdate()
        {
            UpdateRotation();
        }

        public void UpdateRotation()
        {
            // Starting from a fresh matrix on each call keeps earlier results from compounding;
            // steps are then added in hue, saturation, lightness order.
            _transmat = new Mat4x4();
            if (Hue)
            {
                _transmat.HueRotate(ActualRotation, true);
            }
            if (Saturation)
            {
                _transmat.Saturate(ActualSaturation);
            }
            if (Lightness)
            {
                _transmat.Lighten(ActualBrightness);
            }
        }

        public override void AfterUpdate()
        {
            // Reuses the first list entry that ColorMatrix.Mergable accepts for _transmat, or
            // appends a new default matrix; since Mat4x4 is a class, the Mult below changes the
            // listed entry in place.
            Mat4x4 m = ColorMatrix.Matrices.FirstOrDefault(mat => ColorMatrix.Mergable(mat, _transmat));

            if (m == null)
            {
                m = new Mat4x4();
                ColorMatrix.Matrices.Add(m);
            }

            m.Mult(_transmat);
        }
    }
}
