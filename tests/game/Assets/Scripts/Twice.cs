// A game's own scripts, for .ci/run: they join the Wonderland assembly when the example runs in this folder.
using System.Reflection;
using EVLETEC.Wonderland;
using UnityEngine;

namespace Game
{
    // A generator: each [Twice] method gets a "<name>Twice" method calling it twice.
    public class TwiceAttribute : InheritPrebuildAttribute
    {
        public override string GetContent(MethodInfo m, ScriptInfos s, uint id, uint uid) =>
            PrebuildAttribute.BaseMethod(m, m.Name + "Twice", PrebuildAttribute.Template("${m}(); ${m}();", "m", m.Name));
    }

    public class Stage : MonoBehaviour
    {
        public GameObjectField Prop;
        public SceneField Level;
    }
}
