// Stand-in for Unity's rigidbodies as plain data: the simulation is the engine's.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 velocity { get; set; }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 position { get; set; }
        public float rotation { get; set; }
        public Vector2 velocity { get; set; }
    }
}
