/*
 * Blends keyframed color matrices by a normalized position and feeds the blend into the owning
 * ColorMatrix. Editor updates copy a changed Position into _lastPosition and ask the owner to
 * rebuild. AfterUpdate then interpolates between the keys around _lastPosition and merges the
 * result into the first mergeable matrix, or appends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	[AddComponentMenu("")]
	public class ColorMatrixAnimationPlugin : ColorMatrixPlugin
	{
		[Serializable]
		public class AnimationKey
		{
			public float Time;
			public ScriptableColorMatrix.ColorMatrixData Data;

			private ScriptableColorMatrix _runtimeData;

			/// <summary>
			/// Built from Data on first access and reused after that.
			/// </summary>
			public ScriptableColorMatrix RuntimeData
			{
				get
				{
					if (_runtimeData == null)
					{
						_runtimeData = ScriptableObject.CreateInstance<ScriptableColorMatrix>();
						_runtimeData.Data = Data;
					}
					return _runtimeData;
				}
			}
		}

		public float Position;
		public bool IsActive;

		public AnimationKey[] AnimationKeyList = new AnimationKey[0];

		private float _lastPosition;

		public override string EditorTitle { get { return "Animation"; } }
		public override string EditorDescription { get { return "This plugin adds a capability to animate matrices"; } }
		public override string IconPath { get { return "ColorMatrix_pluginAnimation"; } }

		public override bool ActiveCustomEditor()
		{        
			return true;
		}
    
		public override bool Multiple()
		{        
			return true;
		}

		public override void OnEditorUpdate()
		{        
			Update();
		}

		/// <summary>
		/// Fewer than two keys yields a default matrix. Keys must be in ascending Time order,
		/// because neighbours are picked by index.
		/// </summary>
		public Matrix4x4 GenerateMatrix(float time)
		{
			Mat4x4 matrix = new Mat4x4();

			if (AnimationKeyList.Length <= 1)
				return matrix;

			List<float> listTimes = AnimationKeyList.Select((AnimationKey ak) => ak.Time).ToList();

			AnimationKey keyOne = null, keyTwo = null;
			float distance = 0f;

			// Outside the first-to-last span the blend wraps from the last key back to the first.
			// With keys at 0.2 and 0.8, distance is (1 - 0.8) + 0.2 = 0.4.
			if (time < listTimes.First() || time >= listTimes.Last())
			{
				keyOne = AnimationKeyList.Last();
				keyTwo = AnimationKeyList.First();
				distance = (1f - keyOne.Time) + keyTwo.Time;
			}
			else
			{
				for (int i = 0; i < listTimes.Count; i++)
				{
					if (time < listTimes[i])
					{
						keyOne = AnimationKeyList[i - 1];
						keyTwo = AnimationKeyList[i];
						distance = keyTwo.Time - keyOne.Time;
						break;
					}
				}
			}

			float ratioOne = 1f;
			if (distance != 0f)
				ratioOne = Mathf.Abs(((keyTwo.Time > keyOne.Time) ? keyTwo.Time : keyTwo.Time + 1f) - (time < keyOne.Time ? time + 1f : time)) / distance;

			Mat4x4 matrixOne = (keyOne.Data != null) ? keyOne.RuntimeData.GenMatrix(null) : new Mat4x4();
			matrixOne.Ratio(ratioOne);
			matrix.Mult(matrixOne);

			Mat4x4 matrixTwo = (keyTwo.Data != null) ? keyTwo.RuntimeData.GenMatrix(null) : new Mat4x4();
			matrixTwo.Ratio(1f - ratioOne);
			matrix.Mult(matrixTwo);

			return matrix;
		}

		public override void AfterUpdate()
		{        
			if (IsActive && ColorMatrix != null && ColorMatrix.Matrices != null)
			{
				Matrix4x4 matrix = GenerateMatrix(_lastPosition);
				Mat4x4 mergableMat4 = ColorMatrix.Matrices.FirstOrDefault(m => ColorMatrix.Mergable(m, matrix));

				if (mergableMat4 != null)
					mergableMat4.Mult(matrix);
				else
					ColorMatrix.Matrices.Add(matrix);
			}
		}

		private void Update()
		{
			if (IsActive)
			{
				// Only a change triggers the owner's rebuild, and AfterUpdate reads _lastPosition
				// rather than Position.
				if (_lastPosition != Position)
				{
					_lastPosition = Position;
					ColorMatrix.UpdateMatrix();
				}
			}
		}
	}
}
