/*
 * Blends two ColorMatrixElement themes on one object. Before each rebuild every element's
 * LocalRatio is set to 0, and the two chosen themes get 1 − Position and Position, so Position 0
 * shows Theme1 and Position 1 shows Theme2. Update schedules a rebuild whenever Position changes.
 * SetTheme alternates which slot receives the new theme. The parent lookup is replaced so that
 * only an ancestor ColorMatrix that also has this plugin is inherited from.
 */
#pragma warning disable 0649

using System;

using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("")]
    public class ColorMatrixThemePlugin : ColorMatrixPlugin
    {
        public override string EditorTitle
        {
            get { return "Theme"; }
        }

        public override string EditorDescription
        {
            get { return "This plugin transform actual matrix into a theme set"; }
        }

        public override string IconPath
        {
            get { return "ColorMatrix_pluginTheme"; }
        }

        /// <summary>
        /// Element Index values, resolved to components by Init.
        /// </summary>
        public int Theme1;
        public int Theme2;
        public float Position;

        protected ColorMatrixElement _theme1 = null;
        protected ColorMatrixElement _theme2 = null;

        /// <summary>
        /// Chooses the slot for the next SetTheme. From true: SetTheme(X) sets Position to 0 and
        /// Theme2 to X, and Position then rises toward 1. Next, SetTheme(Y) sets Position to 1 and
        /// Theme1 to Y, and Position falls toward 0. In both phases AbsPosition runs from 0 to 1.
        /// </summary>
        protected bool _from = true;

        /// <summary>
        /// Starts at -1, so the first Update schedules a rebuild unless Position is also -1.
        /// </summary>
        private float _lastPosition = -1f;

        public override bool ActiveCustomEditor()
        {
            return true;
        }

        public virtual void Start()
        {
            Init();
        }

        /// <summary>
        /// Resolves the theme indices and shows Theme1 fully, with every other element at 0.
        /// </summary>
        public virtual void Init()
        {
            _theme1 = FindColorMatrix(Theme1);
            _theme2 = FindColorMatrix(Theme2);

            foreach (var component in GetComponents<ColorMatrixElement>())
                component.LocalRatio = 0f;

            if (_theme1 != null)
                _theme1.LocalRatio = 1f;
        }

        public virtual void Update()
        {
            if (_lastPosition != Position)
            {
                _lastPosition = Position;
                ColorMatrix.UpdateMatrix();
            }
        }

        /// <summary>
        /// Restores every element to full LocalRatio so the matrices behave as if no theme was
        /// applied.
        /// </summary>
        public virtual void OnDestroy()
        {
            foreach (var component in GetComponents<ColorMatrixElement>())
                component.LocalRatio = 1f;
        }

        /// <summary>
        /// Climbs ancestors, skipping any ColorMatrix without a theme plugin, and returns null at
        /// the root.
        /// </summary>
        private ColorMatrix FindInheritColorMatrix(Transform tr)
        {
            if (tr.parent == null)
                return null;

            var cm = tr.parent.GetComponent<ColorMatrix>();
            if (cm != null && cm.HasPlugin(typeof(ColorMatrixThemePlugin)))
                return cm;

            return FindInheritColorMatrix(tr.parent.transform);
        }

        /// <summary>
        /// Set by OnEditorEnable; while it is set, each AfterUpdate reinitializes the theme
        /// condition plugins in children.
        /// </summary>
        bool _initRequired = false;

        public override void OnEditorEnable()
        {
            Init();
            _initRequired = true;
        }

        public override ColorMatrix FindInheritColorMatrix()
        {
            return FindInheritColorMatrix(transform);
        }

        /// <summary>
        /// Runs at the start of each rebuild, so these weights override the LocalRatio values set
        /// anywhere else.
        /// </summary>
        public override void BeforeUpdate()
        {
            foreach (var component in GetComponents<ColorMatrixElement>())
                component.LocalRatio = 0f;

            if (_theme1 != null)
                _theme1.LocalRatio = 1f - Position;
            if (_theme2 != null)
                _theme2.LocalRatio = Position;
        }

        public override void AfterUpdate()
        {
            if (_initRequired)
            {
                foreach (var cmtc in GetComponentsInChildren<ColorMatrixThemeConditionPlugin>())
                    cmtc.Init();
            }
        }

        #region API

        public float AbsPosition
        {
            set { Position = _from ? 1.0f - value : value; }
            get { return _from ? 1.0f - Position : Position; }
        }

        public void SetTheme(int index)
        {
            SetTheme(FindColorMatrix(index));
        }

        public void SetTheme(string name)
        {
            SetTheme(FindColorMatrix(name));
        }

        public void SetTheme(ColorMatrixElement cme)
        {
            if (!_from)
            {
                Position = 1f;
                Theme1 = cme.Index;
                _theme1 = cme;
            }
            else
            {
                Position = 0f;
                Theme2 = cme.Index;
                _theme2 = cme;
            }
            _from = !_from;
        }

        /// <summary>
        /// Sums the weights of the listed themes. With Theme1 = 2, Theme2 = 5, Position 0.25 and
        /// the list [2, 5, 7], the result is 0.75 + 0.25 + 0 = 1.
        /// </summary>
        public float GetActualValue(int[] activeThemeList)
        {
            var val = 0f;
            foreach (var themeId in activeThemeList)
                val += GetThemeValue(themeId);
            return val;
        }

        /// <summary>
        /// If Theme1 equals Theme2, the first check wins and the result is 1 − Position.
        /// </summary>
        public float GetThemeValue(int index)
        {
            if (index == Theme1)
                return 1f - Position;
            if (index == Theme2)
                return Position;
            return 0f;
        }

        public Tuple<int, float, int, float> getInfos()
        {
            return Tuple.Create(Theme1, 1 - Position, Theme2, Position);
        }

        #endregion
    }
}
#pragma warning restore 0649
