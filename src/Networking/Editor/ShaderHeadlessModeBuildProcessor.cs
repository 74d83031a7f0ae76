/*
 * While the static Enabled flag is set, clears every shader variant list handed to the build, so
 * no variants are compiled; otherwise it changes nothing.
 */
using UnityEngine;
using UnityEditor;

namespace EVLETEC.Wonderland
{
	public class ShaderHeadlessModeBuildProcessor : UnityEditor.Build.IPreprocessShaders
	{
		
		public static bool Enabled = false;

		public int callbackOrder
		{
			get { return 0;	}
		}

		public void OnProcessShader(Shader shader, UnityEditor.Rendering.ShaderSnippetData snippet, System.Collections.Generic.IList<UnityEditor.Rendering.ShaderCompilerData> shaderCompilerData)
		{
			if (Enabled) shaderCompilerData.Clear();
		}
	}
}
