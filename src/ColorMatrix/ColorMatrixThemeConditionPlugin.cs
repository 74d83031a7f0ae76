/*
 * Sets a matrix element's LocalRatio from the theme plugin on the parent ColorMatrix. Init
 * resolves the target from _selectedMatrix and the theme from ParentColorMatrix. BeforeUpdate then
 * writes the theme's value for _activeConditions, but stays idle unless both were found.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
	[AddComponentMenu("")]
	public class ColorMatrixThemeConditionPlugin : ColorMatrixPlugin
	{
		protected ColorMatrixElement _target;
		protected ColorMatrixThemePlugin _theme;

		[SerializeField, HideInInspector]
		private int[] _activeConditions = new int[0];

		[SerializeField, HideInInspector]
		private int _selectedMatrix = -1;

		public override string EditorTitle { get { return "Theme Condition"; } }
		public override string EditorDescription { get { return "This plugin allow to enable a matrix according to the parent theme"; } }
		public override string IconPath { get { return "ColorMatrix_pluginThemeCondition"; } }

		public override bool ActiveCustomEditor()
		{        
			return true;
		}
    
		public override bool Multiple()
		{        
			return true;
		}

		public virtual void Start()
		{
			Init();
		}

		public virtual void Init()
		{
			_target = FindColorMatrix(_selectedMatrix);
			_theme = ParentColorMatrix != null ? ParentColorMatrix.GetComponent<ColorMatrixThemePlugin>() : null;
		}

		public override void BeforeUpdate()
		{
			if (_target == null || _theme == null)
				return;

			_target.LocalRatio = _theme.GetActualValue(_activeConditions);
		}

		/// <summary>
		/// Starts at the parent, so the object itself is skipped. It climbs recursively and returns
		/// the closest ancestor whose ColorMatrix carries a ColorMatrixThemePlugin, or null once
		/// the root is passed.
		/// </summary>
		private ColorMatrix FindInheritColorMatrix(Transform tr)
		{        
			if (tr.parent == null)
				return null;

			ColorMatrix cm = tr.parent.GetComponent<ColorMatrix>();

			if (cm != null && cm.HasPlugin(typeof(ColorMatrixThemePlugin)))		
				return cm;

			return FindInheritColorMatrix(tr.parent.transform);
		}

		public override ColorMatrix FindInheritColorMatrix()
		{
			return FindInheritColorMatrix(transform);
		}
	}
}
