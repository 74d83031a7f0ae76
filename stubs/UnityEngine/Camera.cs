// Stand-in for Unity's Camera: projection settings and the screen-to-world maths; rendering is the engine's,
// so Render() leaves the target's pixels as they are.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_aspect = -1;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => m_aspect > 0 ? m_aspect : (float)pixelWidth / pixelHeight;
            set => m_aspect = value;
        }

        public static Camera main => FindObjectOfType<Camera>();

        public void Render() { }

        // A ray from the near plane through a screen point (pixels, origin at the bottom left).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = pos.x / pixelWidth * 2f - 1f, ny = pos.y / pixelHeight * 2f - 1f;
            if (orthographic)
            {
                var local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(transform.TransformPoint(local), transform.forward);
            }
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = transform.TransformDirection(new Vector3(nx * t * aspect, ny * t, 1f)).normalized;
            return new Ray(transform.position + dir * (nearClipPlane / Vector3.Dot(dir, transform.forward)), dir);
        }
    }
}
