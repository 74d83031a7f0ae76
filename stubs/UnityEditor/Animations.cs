// Stand-in for Unity's editor animation types: AnimFloat (the animation of a value is drawing work, so the value
// is at its target as soon as the target is set) and the AnimatorController asset as plain data (layers, their
// state machines' states, parameters; its clips are those its states play).
using System.Linq;
using UnityEngine;

namespace UnityEditor.AnimatedValues
{
    public class AnimFloat
    {
        float m_Value;

        public AnimFloat(float value) => m_Value = value;

        public float speed { get; set; } = 2f;
        public float target { get => m_Value; set => m_Value = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public bool isAnimating => false;
    }
}

namespace UnityEditor.Animations
{
    public class AnimatorController : RuntimeAnimatorController
    {
        public AnimatorControllerLayer[] layers { get; set; } = new AnimatorControllerLayer[0];
        public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];

        public override AnimationClip[] animationClips => layers.SelectMany(l => l.stateMachine.states).Select(s => s.state?.motion).OfType<AnimationClip>().Distinct().ToArray();

        internal override string LayerName(int index) => index >= 0 && index < layers.Length ? layers[index].name : "";
    }

    public class AnimatorControllerLayer
    {
        public string name { get; set; } = "";
        public AnimatorStateMachine stateMachine { get; set; } = new AnimatorStateMachine();
    }

    public class AnimatorStateMachine : Object
    {
        public ChildAnimatorState[] states { get; set; } = new ChildAnimatorState[0];
    }

    public struct ChildAnimatorState
    {
        public AnimatorState state { get; set; }
        public Vector3 position { get; set; }
    }

    public class AnimatorState : Object
    {
        public int nameHash => Animator.StringToHash(name);
        public Motion motion { get; set; }
    }
}
