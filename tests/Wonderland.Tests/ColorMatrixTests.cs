using System.Linq;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEngine;
using Xunit;
using Data = EVLETEC.Wonderland.ScriptableColorMatrix.ColorMatrixData;

namespace Wonderland.Tests
{
    public class ColorMatrixTests : EngineTest
    {
        // A colour through a colour matrix, as the shader does it: c' = c·A + t (row vector, offsets in row 3).
        static Color Apply(Matrix4x4 m, Color c) => new Color(
            c.r * m[0, 0] + c.g * m[1, 0] + c.b * m[2, 0] + m[3, 0],
            c.r * m[0, 1] + c.g * m[1, 1] + c.b * m[2, 1] + m[3, 1],
            c.r * m[0, 2] + c.g * m[1, 2] + c.b * m[2, 2] + m[3, 2]);

        static void Near(float r, float g, float b, Color c)
        {
            Assert.True(Mathf.Abs(c.r - r) < 1e-4f && Mathf.Abs(c.g - g) < 1e-4f && Mathf.Abs(c.b - b) < 1e-4f, $"expected ({r}, {g}, {b}), got {c}");
        }

        static ColorMatrixElement Layer(GameObject go, int index, string name = "", Data data = null)
        {
            var e = go.AddComponent<ColorMatrixElement>();
            e.Index = index;
            e.NameInInspector = name;
            e.Awake();
            if (data != null) e.MatrixData.Data = data;
            return e;
        }

        static ScriptableColorMatrix Asset(Data data)
        {
            var a = ScriptableObject.CreateInstance<ScriptableColorMatrix>();
            a.Data = data;
            return a;
        }

        static MaterialPropertyBlock Block(Component c)
        {
            var block = new MaterialPropertyBlock();
            c.GetComponent<Renderer>().GetPropertyBlock(block);
            return block;
        }

        static Matrix4x4[] Matrices(Component c) => Block(c).GetMatrixArray("_ColorMatrices");

        static readonly Color Red = new Color(1, 0, 0);

        public override void Dispose()
        {
            ColorMatrix.ShaderReplaceList = null;
            base.Dispose();
        }

        [Fact]
        public void ColorMatrixMergesLayersAndParentIntoThePropertyBlock()
        {
            var byMaterial = new Material(Shader.Find("ColorMatrix/Sprites/Default"));
            var list = ScriptableObject.CreateInstance<ShaderReplaceList>();
            list.Shaders = new[] { new ShaderReplaceList.KpShader { Replace = Shader.Find("Sprites/Default"), By = byMaterial } };
            ColorMatrix.ShaderReplaceList = list;

            var parent = new GameObject("Parent");
            var parentCm = parent.AddComponent<ColorMatrix>();
            Layer(parent, 0, data: new Data { Saturation = 0 });
            var child = new GameObject("Child");
            child.transform.SetParent(parent.transform);
            var other = new Material(Shader.Find("Standard"));
            child.AddComponent<SpriteRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Sprites/Default")), other };
            var cm = child.AddComponent<ColorMatrix>();
            Assert.Equal(new[] { byMaterial, other }, child.GetComponent<Renderer>().sharedMaterials);
            cm.InheritRatio = 0.5f;
            cm.Debug = ColorMatrix.EDebug.Ranges;
            Layer(child, 1, data: new Data { HueRotation = 120, Lightness = 0.1f });
            var shared = child.AddComponent<ColorMatrixElement>();
            shared.IsLocal = false;
            shared.MatrixData = Asset(new Data { Inversion = true, Range = new Vector4(1, 0, 0, 50.2f) });

            parentCm.EditorEnable();
            cm.EditorEnable();

            var block = Block(cm);
            var m = block.GetMatrixArray("_ColorMatrices");
            Assert.Equal(5, m.Length);
            Assert.Equal(2f, block.GetFloat("_MatrixCount"));
            Assert.Equal(1f, block.GetFloat("_DebugCM"));
            // Index 0: the shared asset with its range (1,0,0) and gradient 50.2, inverted: red -> (0,1,1).
            Near(0, 1, 1, Apply(m[0], Red));
            Assert.Equal(new Vector4(1, 0, 0, 50.2f), m[0].GetColumn(3));
            // Index 1 merged with half the parent's desaturation (acting first): red -> (0.6543, 0.1543, 0.1543),
            // hue +120 -> (0.1543, 0.6543, 0.1543), +0.1.
            Near(0.2543f, 0.7543f, 0.2543f, Apply(m[1], Red));
            Assert.All(m.Skip(2), x => Assert.Equal(ColorMatrix.CreateIdentityMatrix(), x));

            // The parent's change reaches the child at once.
            parent.GetComponent<ColorMatrixElement>().Saturation = 1;
            parentCm.UpdateMatrixImmediately();
            Near(0.1f, 1.1f, 0.1f, Apply(Matrices(cm)[1], Red));
        }

        [Fact]
        public void InheritModesAndMatrixCount()
        {
            var root = new GameObject("Root");
            var rootCm = root.AddComponent<ColorMatrix>();
            Layer(root, 0, data: new Data { Lightness = 0.5f });
            var middle = new GameObject("Middle");
            middle.transform.SetParent(root.transform);
            var leaf = new GameObject("Leaf");
            leaf.transform.SetParent(middle.transform);
            leaf.AddComponent<SpriteRenderer>();
            var cm = leaf.AddComponent<ColorMatrix>();
            rootCm.EditorEnable();

            cm.EditorEnable();
            Near(1.5f, 0.5f, 0.5f, Apply(Matrices(cm)[0], Red));
            Assert.Equal(1f, Block(cm).GetFloat("_MatrixCount"));
            Assert.Equal(0f, Block(cm).GetFloat("_DebugCM"));

            cm.Inherit = ColorMatrix.EInherit.Parent;
            cm.EditorUpdate();
            Assert.Equal(0f, Block(cm).GetFloat("_MatrixCount"));

            // Seven layers of seven ranges: five matrices reach the shader.
            cm.Inherit = ColorMatrix.EInherit.Never;
            for (int i = 0; i < 7; i++) Layer(leaf, i, data: new Data { Range = new Vector4(i, 0, 0, 50) });
            cm.EditorUpdate();
            Assert.Equal(5f, Block(cm).GetFloat("_MatrixCount"));
            Assert.Equal(new[] { 0f, 1, 2, 3, 4 }, Matrices(cm).Select(x => x.m03));
            Assert.Equal(System.Tuple.Create(false, "Too much Matrices ranges (7 > 5)"), cm.GetStatusString());
        }

        [Fact]
        public void GenMatrixAppliesItsOperationsInOrder()
        {
            var a = Asset(new Data { HueRotation = 120, Lightness = 0.1f });
            Near(0.1f, 1.1f, 0.1f, Apply(a.GenMatrix(), Red));
            a.Data.Ratio = 0.5f;
            Near(0.55f, 0.55f, 0.05f, Apply(a.GenMatrix(), Red));

            var full = Asset(new Data { HueRotation = 90, Saturation = 0.5f, Lightness = 0.1f, Inversion = true, Range = new Vector4(1, 0, 0, 50.2f), Ratio = 0.5f }).GenMatrix().Matrix;
            float[] expected = { 0.2572f, -0.3871f, -0.0985f, 1, 0.0104f, 0.366f, -0.2783f, 0, -0.2676f, 0.0211f, 0.3768f, 0, 0.55f, 0.55f, 0.55f, 50.2f };
            for (int i = 0; i < 16; i++) Assert.True(Mathf.Abs(full[i / 4, i % 4] - expected[i]) < 1e-4f, $"m{i / 4}{i % 4} = {full[i / 4, i % 4]}");

            // Swap GBR at half: red sends half to green; desaturating after the swap (swap acts first).
            Near(0.5f, 0.5f, 0, Apply(Asset(new Data { Swap = Mat4x4.SwapType.GBR, SwapRatio = 0.5f }).GenMatrix(), Red));
            Near(0.082f, 0.082f, 0.082f, Apply(Asset(new Data { Swap = Mat4x4.SwapType.BGR, SwapRatio = 1, Saturation = 0 }).GenMatrix(), Red));

            // Custom matrices weighted by their value; a value of 0 leaves them out; an inherited matrix comes first.
            var invert = new Mat4x4();
            invert.Invert(1);
            var custom = Asset(new Data());
            custom.Data.Matrices.Add(new ScriptableColorMatrix.SubMatrix(invert, 0.25f));
            custom.Data.Matrices.Add(new ScriptableColorMatrix.SubMatrix(invert, 0));
            Near(0.75f, 0.25f, 0.25f, Apply(custom.GenMatrix(), Red));
            var light = new Mat4x4();
            light.Lighten(0.5f);
            Near(1.25f, 0.75f, 0.75f, Apply(custom.GenMatrix(light), Red));

            var copy = custom.Clone();
            Assert.True(copy.Equals(custom));
            copy.Data.Matrices[0].Value = 1;
            Assert.False(copy.Equals(custom));
            Assert.Equal(0.25f, custom.Data.Matrices[0].Value);
        }

        [Fact]
        public void ApiChangesALayerAtTheNextUpdate()
        {
            var go = new GameObject("Sprite");
            go.AddComponent<SpriteRenderer>();
            var glow = go.AddComponent<ColorMatrixElement>();
            glow.NameInInspector = "Glow";
            var shared = go.AddComponent<ColorMatrixElement>();
            shared.NameInInspector = "Shared";
            shared.Index = 1;
            shared.IsLocal = false;
            shared.MatrixData = Asset(new Data());
            var cm = go.AddComponent<ColorMatrix>();
            Play();
            Frames(1);
            Assert.Null(cm.Matrix("Missing", false));
            var api = cm.Matrix("Glow", false);
            Assert.Same(glow, api.Target);

            api.HueRotation = 120;
            api.Lightness = 0.1f;
            api.RangeColor = new Color(0, 1, 0);
            api.RangeRatio = new Vector2(0.2f, 0.5f);
            Near(1, 0, 0, Apply(Matrices(cm)[0], Red));
            Frames(1);
            var m = Matrices(cm)[0];
            Near(0.1f, 1.1f, 0.1f, Apply(m, Red));
            Assert.Equal(new Vector4(0, 1, 0, 50.2f), m.GetColumn(3));
            Assert.True(Mathf.Abs(api.RangeRatio.x - 0.2f) < 1e-4f && api.RangeRatio.y == 0.5f);

            // A shared asset changes only when asked for globally, and then for every user of the asset.
            cm.Matrix("Shared", false).Inversion = true;
            Assert.False(shared.MatrixData.Data.Inversion);
            cm.Matrix("Shared", true).Inversion = true;
            Assert.True(shared.MatrixData.Data.Inversion);
            Frames(1);
            Near(0, 1, 1, Apply(Matrices(cm)[1], Red));
        }

        [Fact]
        public void ThemeCrossFadesAndThemeConditionFollowsIt()
        {
            var root = new GameObject("Root");
            root.AddComponent<SpriteRenderer>();
            var hue = Layer(root, 0, "Hue", new Data { HueRotation = 120 });
            Layer(root, 1, "Grey", new Data { Saturation = 0 });
            var theme = root.AddComponent<ColorMatrixThemePlugin>();
            theme.Theme1 = 0;
            theme.Theme2 = 1;
            theme.Position = 0.25f;
            var cm = root.AddComponent<ColorMatrix>();

            var child = new GameObject("Child");
            child.transform.SetParent(root.transform);
            child.AddComponent<SpriteRenderer>();
            Layer(child, 0, "Lit", new Data { Lightness = 0.5f });
            var condition = child.AddComponent<ColorMatrixThemeConditionPlugin>();
            var so = new SerializedObject(condition);
            so.FindProperty("_selectedMatrix").intValue = 0;
            var active = so.FindProperty("_activeConditions");
            active.arraySize = 1;
            active.GetArrayElementAtIndex(0).intValue = 1;
            so.ApplyModifiedProperties();
            var childCm = child.AddComponent<ColorMatrix>();
            childCm.Inherit = ColorMatrix.EInherit.Never;

            Play();
            Frames(3);
            // 1/4 of the desaturation, then 3/4 of the hue rotation.
            Near(0.2647f, 0.6397f, 0.0772f, Apply(Matrices(cm)[0], Red));
            // The child's layer weighs the ancestor's "Grey" theme (1/4); it also inherits the ancestor's theme matrix.
            Assert.Same(cm, condition.ParentColorMatrix);
            Near(0.3897f, 0.7647f, 0.2022f, Apply(Matrices(childCm)[0], Red));

            theme.SetTheme("Grey");
            Assert.Equal(0f, theme.Position);
            theme.SetTheme(hue);
            Assert.Equal(1f, theme.Position);
            theme.AbsPosition = 0.5f;
            Assert.Equal(System.Tuple.Create(0, 0.5f, 1, 0.5f), theme.getInfos());
        }

        [Fact]
        public void AnimationKeysLoopOverTimeDrivenByUnityAnimationFields()
        {
            var go = new GameObject("Animated");
            go.AddComponent<SpriteRenderer>();
            var anim = go.AddComponent<ColorMatrixAnimationPlugin>();
            anim.AnimationKeyList = new[]
            {
                new ColorMatrixAnimationPlugin.AnimationKey { Time = 0.2f, Data = new Data { Lightness = 1 } },
                new ColorMatrixAnimationPlugin.AnimationKey { Time = 0.6f, Data = new Data { Inversion = true } },
            };
            var fields = go.AddComponent<ColorMatrixUnityAnimationPlugin>();
            var cm = go.AddComponent<ColorMatrix>();
            Play();
            Frames(2);
            Assert.Equal(0f, Block(cm).GetFloat("_MatrixCount"));

            fields.AnimationIsActive0 = true;
            fields.AnimationPosition0 = 0.4f;
            Frames(3);
            Assert.True(anim.IsActive);
            // Halfway between +1 and the inversion: (1 - 2·0.5)·c + 0.5 + 0.5.
            Near(1, 1, 1, Apply(Matrices(cm)[0], Red));
            // Past the last key the time loops to the first: 0.8 is a third of the way from 0.6 to 1.2.
            Near(2 / 3f, 1, 1, Apply(anim.GenerateMatrix(0.8f), Red));
            // Before the first key, 0.1 is 1.1 of that same loop, 5/6 of the way.
            Near(5 / 3f, 1, 1, Apply(anim.GenerateMatrix(0.1f), Red));
        }

        [Fact]
        public void ColorToColorTurnsOriginIntoDestination()
        {
            var go = new GameObject("Recolored");
            go.AddComponent<SpriteRenderer>();
            var plugin = go.AddComponent<ColorMatrixColorToColorPlugin>();
            plugin.Origin = Color.red;
            plugin.Destination = new Color(0, 0.5f, 0);
            plugin.Lightness = true;
            var cm = go.AddComponent<ColorMatrix>();
            cm.EditorEnable();
            cm.EditorUpdate();
            Assert.Equal(120f, plugin.ActualRotation, 3);
            Near(-0.5f, 0.5f, -0.5f, Apply(Matrices(cm)[0], Red));
        }

        [Fact]
        public void OverrideRendererGetsItsOwnMaterial()
        {
            var go = new GameObject("Image");
            var image = go.AddComponent<UiImage>();
            var shared = new Material(Shader.Find("UI/Default")) { name = "UI" };
            image.material = shared;
            var cm = go.AddComponent<ColorMatrix>();
            cm.OverrideRenderer = new TypeRef(typeof(UiImage));
            Layer(go, 0, data: new Data { Inversion = true });
            cm.EditorEnable();
            Assert.Equal("UI(Clone)", image.material.name);
            Assert.Null(shared.GetMatrixArray("_ColorMatrices"));
            Near(0, 1, 1, Apply(image.material.GetMatrixArray("_ColorMatrices")[0], Red));
            Assert.Equal(1f, image.material.GetFloat("_MatrixCount"));
        }

        public class UiImage : MonoBehaviour
        {
            public Material material { get; set; }
        }
    }
}
