// Stand-in for Unity's colliders and contacts as plain data: the simulation is the engine's. The host raises
// OnTriggerEnter/OnCollisionEnter (and 2D, Exit) with SendMessage, passing the collider hit or a contact on it.
namespace UnityEngine
{
    public class Collider : Component { }

    public class Collider2D : Behaviour { }

    public class Collision
    {
        public Collision(Collider collider) => this.collider = collider;
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Collision2D
    {
        public Collision2D(Collider2D collider) => this.collider = collider;
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;
    }
}
