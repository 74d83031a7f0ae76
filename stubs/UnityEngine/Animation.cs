// Stand-in for Unity's animation types as plain data: an Animator holds its controller, a controller its clips;
// playing animations is the engine's work.
namespace UnityEngine
{
    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        /// <summary>
        /// Settable here; Unity's clip length is read-only.
        /// </summary>
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>
        /// Settable here; Unity's animationClips is read-only, taken from the controller.
        /// </summary>
        public virtual AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

        internal virtual string LayerName(int index) => index == 0 ? "Base Layer" : "";
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool isInitialized => runtimeAnimatorController != null && isActiveAndEnabled;

        public string GetLayerName(int layerIndex) => runtimeAnimatorController?.LayerName(layerIndex) ?? "";

        // Unity hashes names with CRC32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }
    }
}
