/*
 * Exposes five fixed bool/float field pairs that Unity's animation window can keyframe, and
 * forwards them to the ColorMatrixAnimationPlugin components on the same GameObject. Awake, and
 * OnEditorUpdate in the editor, collect those components sorted by Index. Each Update then copies
 * pair N onto the Nth of them.
 */
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("")]
    public class ColorMatrixUnityAnimationPlugin : ColorMatrixPlugin
    {
        public bool AnimationIsActive0 = false;

        public float AnimationPosition0 = 0f;

        public bool AnimationIsActive1 = false;

        public float AnimationPosition1 = 0f;

        public bool AnimationIsActive2 = false;

        public float AnimationPosition2 = 0f;

        public bool AnimationIsActive3 = false;

        public float AnimationPosition3 = 0f;

        public bool AnimationIsActive4 = false;

        public float AnimationPosition4 = 0f;

        /// <summary>
        /// Sorted by Index, so pair N drives the plugin at position N; the field is null until
        /// Awake or OnEditorUpdate runs.
        /// </summary>
        private ColorMatrixAnimationPlugin[] _animations;

        public override string EditorTitle => "Unity Animation";
        public override string EditorDescription => "This plugin exposes fields of animation plugins. This is a simple hack tu use array in animation window. (max 5 animations)";
        public override string IconPath => "ColorMatrix_pluginUnityAnimation";

        public override bool ActiveCustomEditor() => true;
        public override void OnEditorUpdate()
        {
            _animations = GetComponents<ColorMatrixAnimationPlugin>().OrderBy(p => p.Index).ToArray();
            // Applies the fields right after the list is refreshed.
            Update();
        }

        private void Awake()
        {
            _animations = GetComponents<ColorMatrixAnimationPlugin>().OrderBy(p => p.Index).ToArray();
        }

        private void Update()
        {
            // Each later length check stops once the index passes the number of plugins found, so
            // missing plugins are skipped; with two plugins, only pairs 0 and 1 are applied.
            if (_animations.Length < 1)
            {
                return;
            }

            // A false flag leaves the plugin unchanged rather than deactivating it; only a true
            // flag sets IsActive and Position.
            if (AnimationIsActive0)
            {
                _animations[0].IsActive = true;
                _animations[0].Position = AnimationPosition0;
            }

            if (_animations.Length < 2)
            {
                return;
            }

            if (AnimationIsActive1)
            {
                _animations[1].IsActive = true;
                _animations[1].Position = AnimationPosition1;
            }

            if (_animations.Length < 3)
            {
                return;
            }

            if (AnimationIsActive2)
            {
                _animations[2].IsActive = true;
                _animations[2].Position = AnimationPosition2;
            }

            if (_animations.Length < 4)
            {
                return;
            }

            if (AnimationIsActive3)
            {
                _animations[3].IsActive = true;
                _animations[3].Position = AnimationPosition3;
            }

            if (_animations.Length < 5)
            {
                return;
            }

            if (AnimationIsActive4)
            {
                _animations[4].IsActive = true;
                _animations[4].Position = AnimationPosition4;
            }
        }
    }
}
