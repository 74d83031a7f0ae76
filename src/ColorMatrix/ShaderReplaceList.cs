/*
 * An asset listing pairs of a shader to replace and the material to use in its place; nothing here
 * applies them.
 */
using System;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [CreateAssetMenu(fileName = "ShaderReplaceList", menuName = "Wonderland/ShaderReplaceList", order = 481)]
    public class ShaderReplaceList : ScriptableObject
    {
        [Serializable]
        public class KpShader
        {
            public Shader Replace;
            public Material By;
        }

        public KpShader[] Shaders;
    }
}
