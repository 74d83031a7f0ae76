/*
 * A class tagged for prebuilding by TwiceAttribute, with Jump marked [Twice].
 */
using EVLETEC.Wonderland;

namespace Game
{
    [Prebuild(typeof(TwiceAttribute))]
    public class Hero
    {
        [Twice] void Jump() { }
    }
}
