using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public static class CameraExtensions
    {
        /// <summary>Calculate the size of the camera frustum in meters.</summary>
        public static Vector2 GetSizeAtDistance(this Camera camera, float distance)
        {
            // An orthographic frustum does not depend on distance, and orthographicSize is half
            // the height. For example, size 5 with aspect 1.6 gives 16 x 10.
            if (camera.orthographic) 
            {
                return new Vector2(camera.aspect * camera.orthographicSize * 2f, camera.orthographicSize * 2f);
            }
                
            // height = 2·|d|·tan(fov/2). For example, fov 60 at distance 10 gives a height of
            // about 11.55, and the width is height times aspect.
            var height = 2 * Mathf.Abs(distance) * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(height * camera.aspect, height);
        }
        
        /// <summary>Calculate the distance between the camera and the subject in order to have
        /// the camera ang the subject exactly in the same place. It equals to the fact that the
        /// subject will take the entire frustum of the camera.</summary>
        public static float GetDistanceFromFrustumHeight(this Camera camera, float frustumHeight)
        {
            // This inverts the height formula and returns a negative value. For example, a height
            // of 11.55 with fov 60 gives -10.
            return -(frustumHeight / (2.0f * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad)));
        }

        /// <summary>Return the field of view needed in order to have the same
        /// field of view at a certain distance.</summary>
        public static float GetFieldOfView(this Camera camera, float frustumHeight, float distance)
        {
            // Dividing by π/360 converts radians to degrees and doubles the half-angle into the
            // full angle. For example, a height of 11.55 at distance 10 gives atan(0.577) = 0.5236
            // rad, which is 60°.
            return Mathf.Atan(frustumHeight / (2.0f * distance)) / 0.0087266460f;
        }
        
        public static float GetFieldOfView(this Camera camera, Vector2 size, float distance)
        {
            var fieldOfViewWidth = Mathf.Atan(size.x / (2.0f * distance)) / 0.0087266460f;
            var fieldOfViewHeight = Mathf.Atan(size.y / (2.0f * distance)) / 0.0087266460f;
            // The larger of the two angles is used so that both width and height fit.
            return Mathf.Max(fieldOfViewWidth, fieldOfViewHeight);
        }
        
        /// <summary>Return the field of view needed in order to have the same
        /// field of view at a certain distance.</summary>
        public static float GetFieldOfView(this Camera camera, float distance)
        {
            // The size comes from the camera's own frustum at this distance.
            var size = GetSizeAtDistance(camera, distance);
            var fieldOfViewWidth = Mathf.Atan(size.x / (2.0f * distance)) / 0.0087266460f;
            var fieldOfViewHeight = Mathf.Atan(size.y / (2.0f * distance)) / 0.0087266460f;
            return Mathf.Max(fieldOfViewWidth, fieldOfViewHeight);
        }

        /// <summary>Returns a position in world space using raycast on a plane.</summary>
        public static Vector3? RaycastPosition(this Camera camera, Vector3 position, Plane plane)
        {
            // The y coordinate is flipped because Unity screen coordinates start at the bottom,
            // while the input is treated as measured from the top.
            position.y = camera.pixelHeight - position.y;
            var ray = camera.ScreenPointToRay(position);
            var dist = 0f;
            // Raycast fails when the ray is parallel to the plane or points away from it, and null
            // is returned in that case.
            if (plane.Raycast(ray, out dist))
            {
                return ray.GetPoint(dist);
            }
            
            return null;
        }
        
        /// <summary>Return texture rendered by the camera.</summary>
        public static async Task<Texture2D> TakeScreenshot(this Camera camera)
        {
            await new WaitForUpdate();
            
            var width = camera.pixelWidth;
            var height = camera.pixelHeight;
            
            // With no target texture, the camera renders into a temporary RenderTexture the size
            // of its pixel rect. Both targetTexture and active are reset to null afterwards, and
            // the temporary texture is destroyed.
            if (camera.targetTexture == null)
            {
                var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
                var renderTexture = new RenderTexture(width, height, 24);

                camera.targetTexture = renderTexture;
                camera.Render();

                // ReadPixels reads from RenderTexture.active, so active must be set before the
                // read.
                RenderTexture.active = renderTexture;
                result.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
                result.Apply();
                    
                camera.targetTexture = null;
                RenderTexture.active = null;

                Object.Destroy(renderTexture);
                
                return result;
            }
            
            
            // An existing target texture may not match pixelWidth/pixelHeight.
            return await AlignTexture(camera.targetTexture);

            async Task<Texture2D> AlignTexture(RenderTexture offscreenTarget)
            {
                var result = new Texture2D(offscreenTarget.width, offscreenTarget.height, TextureFormat.RGBA32, false);
                camera.Render();
                RenderTexture.active = camera.targetTexture;
                result.ReadPixels(new Rect(0f, 0f, offscreenTarget.width, offscreenTarget.height), 0, 0);
                result.Apply();
                RenderTexture.active = null;

                // The result is scaled to the camera's pixel size so both branches return the same
                // dimensions.
                if (width != offscreenTarget.width || height != offscreenTarget.height)
                {
                    result = await result.Scale(width, height, ETexture2DScale.Auto);
                }

                return result;
            }
        }
        
        /// <summary>Return texture rendered by the camera.
        /// Cameras can be overridden to render several cameras on the same texture.</summary>
        public static async Task<Texture2D> TakeScreenshot(this Camera camera, params Camera[] cameras)
        {
            
            // The calling camera is added to the others. Sorting by depth draws lower-depth
            // cameras first, with higher ones composited on top.
            var allCameras = cameras.ToList();
            allCameras.Add(camera);

            var result = new Texture2D(camera.pixelWidth, camera.pixelHeight);
            
            foreach (var cam in allCameras.OrderBy(c => c.depth))
            {
                var t2d = await cam.TakeScreenshot();

                // Each layer is scaled to the calling camera's size so that the pixel arrays line
                // up index for index.
                if (result.width != t2d.width || result.height != t2d.height)
                {
                    t2d = await t2d.Scale(result.width, result.height, ETexture2DScale.Auto);
                }
                    
                    
                var colorsLayer1 = t2d.GetPixels();
                var colorsLayer0 = result.GetPixels();

                for (var i = 0; i < colorsLayer1.Length; i++)
                {
                    // This is an "over" blend driven by the layer's alpha, and the result is
                    // forced opaque. For example, a layer alpha of 0.25 keeps 75% of what is
                    // below.
                    colorsLayer0[i] = colorsLayer0[i] * (1.0f - colorsLayer1[i].a) + colorsLayer1[i] * colorsLayer1[i].a;
                    colorsLayer0[i].a = 1f;
                }
                
                result.SetPixels(colorsLayer0);
            }
            
            // SetPixels changes only the CPU copy, so a single Apply at the end uploads the
            // result.
            result.Apply();
            return result;
        }
    }
}
