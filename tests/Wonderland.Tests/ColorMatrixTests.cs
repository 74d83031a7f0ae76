/*
 * Tests the colour matrix system from end to end: layer components stacked on a ColorMatrix,
 * inheritance from ancestors, the asset that turns its settings into a 4x4 matrix, the plugins,
 * and the editor inspectors. The helpers build layers and in-memory assets and read the
 * "_ColorMatrices" array back from the renderer's MaterialPropertyBlock. They push a colour
 * through a matrix the same way the shader does, so each expected colour can be checked within
 * 1e-4. Some tests drive the editor hooks (EditorEnable, EditorUpdate) directly, and others enter
 * play mode and advance with Frames. The inspector tests click controls by label through
 * EditorHost and read back the lines it records in Screen. Dispose clears the static
 * ShaderReplaceList so that a list set by one test does not reach the next.
 */
using System.IO;
using System.Linq;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEngine;
using Xunit;
using Data = EVLETEC.Wonderland.ScriptableColorMatrix.ColorMatrixData;
using Object = UnityEngine.Object;

namespace Wonderland.Tests
{
    public class ColorMatrixTests : EngineTest
    {
        // A colour through a colour matrix, as the shader does it: c' = c·A + t (row vector, offsets in row 3).
        static Color Apply(Matrix4x4 m, Color c) => new Color(
            c.r * m[0, 0] + c.g * m[1, 0] + c.b * m[2, 0] + m[3, 0],
            c.r * m[0, 1] + c.g * m[1, 1] + c.b * m[2, 1] + m[3, 1],
            c.r * m[0, 2] + c.g * m[1, 2] + c.b * m[2, 2] + m[3, 2]);

        /// <summary>
        /// Compares only r, g and b, because Apply always leaves alpha at its default. Each channel
        /// must be within 1e-4, and the failure message shows both the expected and the actual
        /// colour.
        /// </summary>
        static void Near(float r, float g, float b, Color c)
        {
            Assert.True(Mathf.Abs(c.r - r) < 1e-4f && Mathf.Abs(c.g - g) < 1e-4f && Mathf.Abs(c.b - b) < 1e-4f, $"expected ({r}, {g}, {b}), got {c}");
        }

        /// <summary>
        /// Adds a layer with the given index and inspector name. Awake is called before the data is
        /// written into MatrixData. A null data argument leaves whatever Awake set up.
        /// </summary>
        static ColorMatrixElement Layer(GameObject go, int index, string name = "", Data data = null)
        {
            var e = go.AddComponent<ColorMatrixElement>();
            e.Index = index;
            e.NameInInspector = name;
            e.Awake();
            if (data != null) e.MatrixData.Data = data;
            return e;
        }

        /// <summary>
        /// The asset exists only in memory and is never saved. Tests pass it to layers as shared
        /// data or call GenMatrix on it directly.
        /// </summary>
        static ScriptableColorMatrix Asset(Data data)
        {
            var a = ScriptableObject.CreateInstance<ScriptableColorMatrix>();
            a.Data = data;
            return a;
        }

        /// <summary>
        /// Reads the property block currently on the component's Renderer. This is what ColorMatrix
        /// writes into, so a test sees exactly what the shader would receive.
        /// </summary>
        static MaterialPropertyBlock Block(Component c)
        {
            var block = new MaterialPropertyBlock();
            c.GetComponent<Renderer>().GetPropertyBlock(block);
            return block;
        }

        /// <summary>
        /// Returns the whole array, including the unused slots past _MatrixCount.
        /// </summary>
        static Matrix4x4[] Matrices(Component c) => Block(c).GetMatrixArray("_ColorMatrices");

        /// <summary>
        /// Red is the probe colour for most checks, because hue, desaturation and inversion each
        /// move it somewhere easy to tell apart.
        /// </summary>
        static readonly Color Red = new Color(1, 0, 0);

        public override void Dispose()
        {
            // ShaderReplaceList is static, so it is reset before the base teardown runs.
            ColorMatrix.ShaderReplaceList = null;
            base.Dispose();
        }

        [Fact]
        public void ColorMatrixMergesLayersAndParentIntoThePropertyBlock()
        {
            // The parent desaturates fully, and the child takes half of that through InheritRatio
            // 0.5. The child also has a local layer at index 1 and a shared-asset layer that keeps
            // its default index 0.
            var parent = new GameObject("Parent");
            var parentCm = parent.AddComponent<ColorMatrix>();
            Layer(parent, 0, data: new Data { Saturation = 0 });
            var child = new GameObject("Child");
            child.transform.SetParent(parent.transform);
            child.AddComponent<SpriteRenderer>();
            var cm = child.AddComponent<ColorMatrix>();
            cm.InheritRatio = 0.5f;
            cm.Debug = ColorMatrix.EDebug.Ranges;
            Layer(child, 1, data: new Data { HueRotation = 120, Lightness = 0.1f });
            var shared = child.AddComponent<ColorMatrixElement>();
            shared.IsLocal = false;
            shared.MatrixData = Asset(new Data { Inversion = true, Range = new Vector4(1, 0, 0, 50.2f) });

            // The parent is enabled first, so its matrix exists when the child merges it in.
            parentCm.EditorEnable();
            cm.EditorEnable();

            var block = Block(cm);
            var m = block.GetMatrixArray("_ColorMatrices");
            // The array always holds 5 matrices, while _MatrixCount gives how many are in use (2
            // here). _DebugCM is 1 with Debug set to Ranges.
            Assert.Equal(5, m.Length);
            Assert.Equal(2f, block.GetFloat("_MatrixCount"));
            Assert.Equal(1f, block.GetFloat("_DebugCM"));
            // Index 0: the shared asset with its range (1,0,0) and gradient 50.2, inverted: red -> (0,1,1).
            Near(0, 1, 1, Apply(m[0], Red));
            Assert.Equal(new Vector4(1, 0, 0, 50.2f), m[0].GetColumn(3));
            // Index 1 merged with half the parent's desaturation (acting first): red -> (0.6543, 0.1543, 0.1543),
            // hue +120 -> (0.1543, 0.6543, 0.1543), +0.1.
            Near(0.2543f, 0.7543f, 0.2543f, Apply(m[1], Red));
            // Slots past the used count are filled with identity matrices.
            Assert.All(m.Skip(2), x => Assert.Equal(ColorMatrix.CreateIdentityMatrix(), x));

            // The parent's change reaches the child at once.
            parent.GetComponent<ColorMatrixElement>().Saturation = 1;
            // Only the parent is updated here, yet the child's block changes. With Saturation 1
            // the parent matrix does nothing, so red takes only the hue and lightness: (0, 1, 0) +
            // 0.1.
            parentCm.UpdateMatrixImmediately();
            Near(0.1f, 1.1f, 0.1f, Apply(Matrices(cm)[1], Red));

            // A child removed while its parent is disabled is no longer updated by the parent.
            parentCm.enabled = false;
            // The child's ColorMatrix is destroyed, so the block is read through the transform. It
            // still holds the saturation-1 result after the parent goes back to 0.
            Object.DestroyImmediate(cm);
            parentCm.enabled = true;
            parent.GetComponent<ColorMatrixElement>().Saturation = 0;
            parentCm.UpdateMatrixImmediately();
            Near(0.1f, 1.1f, 0.1f, Apply(Matrices(child.transform)[1], Red));
        }

        [Fact]
        public void InheritModesAndMatrixCount()
        {
            var root = new GameObject("Root");
            // Middle has no ColorMatrix. With the default Inherit mode the leaf still picks up
            // Root's +0.5 lightness, so red becomes (1.5, 0.5, 0.5) and one matrix is used.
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

            // In Parent mode the leaf looks only at Middle, which has no ColorMatrix, so nothing
            // is inherited and the count drops to 0.
            cm.Inherit = ColorMatrix.EInherit.Parent;
            cm.EditorUpdate();
            Assert.Equal(0f, Block(cm).GetFloat("_MatrixCount"));

            // Seven layers of seven ranges: five matrices reach the shader.
            cm.Inherit = ColorMatrix.EInherit.Never;
            // The seven layers differ only by Range.x (0 to 6). Range is stored in column 3, so
            // m03 of each slot shows which ranges were kept: 0 to 4, in order.
            for (int i = 0; i < 7; i++) Layer(leaf, i, data: new Data { Range = new Vector4(i, 0, 0, 50) });
            cm.EditorUpdate();
            Assert.Equal(5f, Block(cm).GetFloat("_MatrixCount"));
            Assert.Equal(new[] { 0f, 1, 2, 3, 4 }, Matrices(cm).Select(x => x.m03));
            // GetStatusString reports false plus a message that gives the layer range count
            // against the limit of 5.
            Assert.Equal(System.Tuple.Create(false, "Too much Matrices ranges (7 > 5)"), cm.GetStatusString());
            // A layer of a range already there merges into it and keeps that range.
            Layer(leaf, 7, data: new Data { Range = new Vector4(4, 0, 0, 50) });
            cm.EditorUpdate();
            Assert.Equal(new Vector4(4, 0, 0, 50), Matrices(cm)[4].GetColumn(3));
        }

        [Fact]
        public void GenMatrixAppliesItsOperationsInOrder()
        {
            var a = Asset(new Data { HueRotation = 120, Lightness = 0.1f });
            // A hue rotation of 120 turns red into green before the +0.1 lightness, giving (0.1,
            // 1.1, 0.1).
            Near(0.1f, 1.1f, 0.1f, Apply(a.GenMatrix(), Red));
            a.Data.Ratio = 0.5f;
            // Ratio 0.5 blends the full result halfway with identity. For red, r = (1 + 0.1)/2 =
            // 0.55, g = (0 + 1.1)/2 = 0.55 and b = (0 + 0.1)/2 = 0.05.
            Near(0.55f, 0.55f, 0.05f, Apply(a.GenMatrix(), Red));

            var full = Asset(new Data { HueRotation = 90, Saturation = 0.5f, Lightness = 0.1f, Inversion = true, Range = new Vector4(1, 0, 0, 50.2f), Ratio = 0.5f }).GenMatrix().Matrix;
            float[] expected = { 0.2572f, -0.3871f, -0.0985f, 1, 0.0104f, 0.366f, -0.2783f, 0, -0.2676f, 0.0211f, 0.3768f, 0, 0.55f, 0.55f, 0.55f, 50.2f };
            // The flat array is in row order, so expected[i] is compared with the matrix entry at
            // row i/4, column i%4.
            for (int i = 0; i < 16; i++) Assert.True(Mathf.Abs(full[i / 4, i % 4] - expected[i]) < 1e-4f, $"m{i / 4}{i % 4} = {full[i / 4, i % 4]}");

            // Desaturation after the swap (the swap acts first): red -> blue -> grey.
            Near(0.082f, 0.082f, 0.082f, Apply(Asset(new Data { Swap = Mat4x4.SwapType.BGR, SwapRatio = 1, Saturation = 0 }).GenMatrix(), Red));

            // Custom matrices weighted by their value; a value of 0 leaves them out; an inherited matrix comes first.
            var invert = new Mat4x4();
            invert.Invert(1);
            var custom = Asset(new Data());
            // A weight of 0.25 gives a quarter inversion, c' = 0.5c + 0.25, which maps red to
            // (0.75, 0.25, 0.25). The second entry has weight 0 and changes nothing.
            custom.Data.Matrices.Add(new ScriptableColorMatrix.SubMatrix(invert, 0.25f));
            custom.Data.Matrices.Add(new ScriptableColorMatrix.SubMatrix(invert, 0));
            Near(0.75f, 0.25f, 0.25f, Apply(custom.GenMatrix(), Red));
            var light = new Mat4x4();
            light.Lighten(0.5f);
            // With the inherited lightening, the quarter-inverted (0.75, 0.25, 0.25) gains +0.5 on
            // every channel.
            Near(1.25f, 0.75f, 0.75f, Apply(custom.GenMatrix(light), Red));

            var copy = custom.Clone();
            copy.Data.Matrices[0].Value = 1;
            // Equals compares by value (the save test finds two separate objects equal). A false
            // result here therefore shows that the clone's sub-matrix list is not shared with the
            // original.
            Assert.False(copy.Equals(custom));

            // An offset goes through the matrix that acts after it: +0.5, then inverted.
            invert.Mult(light);
            Near(-0.5f, 0.5f, 0.5f, Apply(invert, Red));
        }

        [Fact]
        public void ApiChangesALayerAtTheNextUpdate()
        {
            var go = new GameObject("Sprite");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<ColorMatrixElement>().NameInInspector = "Glow";
            var shared = go.AddComponent<ColorMatrixElement>();
            shared.NameInInspector = "Shared";
            shared.Index = 1;
            shared.IsLocal = false;
            shared.MatrixData = Asset(new Data());
            var cm = go.AddComponent<ColorMatrix>();
            // Play mode plus one frame lets the components start, so Matrix can find the layers by
            // their inspector names.
            Play();
            Frames(1);
            // An unknown layer name returns null instead of throwing.
            Assert.Null(cm.Matrix("Missing", false));
            var api = cm.Matrix("Glow", false);

            api.HueRotation = 120;
            api.Lightness = 0.1f;
            api.RangeColor = new Color(0, 1, 0);
            api.RangeRatio = new Vector2(0.2f, 0.5f);
            // Setting values through the API changes nothing in the block until the next frame;
            // red still passes through unchanged.
            Near(1, 0, 0, Apply(Matrices(cm)[0], Red));
            Frames(1);
            var m = Matrices(cm)[0];
            Near(0.1f, 1.1f, 0.1f, Apply(m, Red));
            // RangeColor green becomes the range's x, y and z in column 3, and RangeRatio supplies
            // its w.
            Assert.Equal(new Vector4(0, 1, 0, 50.2f), m.GetColumn(3));

            // A shared asset changes only when asked for globally, and then for every user of the asset.
            cm.Matrix("Shared", false).Inversion = true;
            // Without the global flag the API works on its own copy, so the shared asset keeps
            // Inversion false.
            Assert.False(shared.MatrixData.Data.Inversion);
            cm.Matrix("Shared", true).Inversion = true;
            // With the global flag the asset itself changes, and that reaches every layer that
            // uses it.
            Assert.True(shared.MatrixData.Data.Inversion);
            Frames(1);
            Near(0, 1, 1, Apply(Matrices(cm)[1], Red));
        }

        [Fact]
        public void ThemeCrossFadesAndThemeConditionFollowsIt()
        {
            var root = new GameObject("Root");
            root.AddComponent<SpriteRenderer>();
            // Layer "Hue" (index 0) is Theme1 and "Grey" (index 1) is Theme2. Position 0.25 sets
            // the cross-fade between them.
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
            var childCm = child.AddComponent<ColorMatrix>();
            // Its inspector: the child's layer "Lit", on for the ancestor's theme "Grey".
            var editor = Editor.CreateEditor(condition);
            // The first click selects the child's layer "Lit" in the matrix list, and the second
            // ticks the ancestor's "Grey" theme. The theme checkboxes list the layers of the
            // ancestor that carries the theme plugin.
            Pass(editor, "Lit");
            Pass(editor, "Grey");
            Assert.Equal(new[] { "Matrix", "Lit", "Enable for themes :", "[ ] Hue", "[x] Grey" }, EditorHost.Screen);

            Play();
            Frames(3);
            // 1/4 of the desaturation, then 3/4 of the hue rotation.
            Near(0.2647f, 0.6397f, 0.0772f, Apply(Matrices(cm)[0], Red));
            // The child's layer weighs the ancestor's "Grey" theme (1/4); it also inherits the ancestor's theme matrix.
            Near(0.3897f, 0.7647f, 0.2022f, Apply(Matrices(childCm)[0], Red));

            theme.SetTheme("Grey");
            // Selecting a theme by name or by its element moves Position to that theme's end: 0
            // for Grey (Theme2) and 1 for Hue (Theme1).
            Assert.Equal(0f, theme.Position);
            theme.SetTheme(hue);
            Assert.Equal(1f, theme.Position);
            theme.AbsPosition = 0.5f;
            // getInfos returns Theme1 and Theme2 (0 and 1) alongside two values of 0.5 for this
            // AbsPosition.
            Assert.Equal(System.Tuple.Create(0, 0.5f, 1, 0.5f), theme.getInfos());
        }

        [Fact]
        public void AnimationKeysLoopOverTimeDrivenByUnityAnimationFields()
        {
            var go = new GameObject("Animated");
            go.AddComponent<SpriteRenderer>();
            var anim = go.AddComponent<ColorMatrixAnimationPlugin>();
            // The two keys sit at 0.2 (+1 lightness) and 0.6 (full inversion). The loop length
            // used below is therefore twice the 0.4 gap between them, 0.2 to 1.2.
            anim.AnimationKeyList = new[]
            {
                new ColorMatrixAnimationPlugin.AnimationKey { Time = 0.2f, Data = new Data { Lightness = 1 } },
                new ColorMatrixAnimationPlugin.AnimationKey { Time = 0.6f, Data = new Data { Inversion = true } },
            };
            var fields = go.AddComponent<ColorMatrixUnityAnimationPlugin>();
            var cm = go.AddComponent<ColorMatrix>();
            Play();
            Frames(2);
            // The animation plugin contributes nothing until the UnityAnimation fields switch
            // animation 0 on.
            Assert.Equal(0f, Block(cm).GetFloat("_MatrixCount"));

            fields.AnimationIsActive0 = true;
            // Position 0.4 lies halfway between the keys at 0.2 and 0.6.
            fields.AnimationPosition0 = 0.4f;
            Frames(3);
            Assert.True(anim.IsActive);
            // Halfway between +1 and the inversion: (1 - 2·0.5)·c + 0.5 + 0.5.
            Near(1, 1, 1, Apply(Matrices(cm)[0], Red));
            // Past the last key the time loops to the first: 0.8 is a third of the way from 0.6 to 1.2,
            // so +1/3, then 2/3 of the inversion: (c + 1/3)·(1 - 4/3) + 2/3.
            Near(2 / 9f, 5 / 9f, 5 / 9f, Apply(anim.GenerateMatrix(0.8f), Red));
            // Before the first key, 0.1 is 1.1 of that same loop, 5/6 of the way: (c + 5/6)·(1 - 1/3) + 1/6.
            Near(25 / 18f, 13 / 18f, 13 / 18f, Apply(anim.GenerateMatrix(0.1f), Red));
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
            // The probe is red, the origin colour itself, with the Lightness option on.
            Near(-0.5f, 0.5f, -0.5f, Apply(Matrices(cm)[0], Red));
        }

        [Fact]
        public void OverrideRendererGetsItsOwnMaterial()
        {
            var go = new GameObject("Image");
            // The ColorMatrix writes to UiImage's material instead of to a Renderer's property
            // block, because OverrideRenderer names that type.
            var image = go.AddComponent<UiImage>();
            var shared = new Material(Shader.Find("UI/Default")) { name = "UI" };
            image.material = shared;
            var cm = go.AddComponent<ColorMatrix>();
            cm.OverrideRenderer = new TypeRef(typeof(UiImage));
            Layer(go, 0, data: new Data { Inversion = true });
            cm.EditorEnable();
            // The shared material is not changed. The image gets a copy, named with Unity's
            // "(Clone)" suffix, and only the copy carries the matrices.
            Assert.Equal("UI(Clone)", image.material.name);
            Assert.Null(shared.GetMatrixArray("_ColorMatrices"));
            Near(0, 1, 1, Apply(image.material.GetMatrixArray("_ColorMatrices")[0], Red));
        }

        /// <summary>
        /// A minimal component with a settable material, which OverrideRenderer targets in the test
        /// above.
        /// </summary>
        public class UiImage : MonoBehaviour
        {
            public Material material { get; set; }
        }

        // One GUI pass of an editor, after a click on that control.
        static void Pass(Editor editor, string click = null)
        {
            // The click is queued before the GUI pass so that this pass handles it. Clearing
            // Screen first leaves only this pass's lines to assert on.
            if (click != null) EditorHost.Click(click);
            EditorHost.Screen.Clear();
            editor.OnInspectorGUI();
        }

        [Fact]
        public void ColorMatrixInspectorAddsLayersAndPluginsInTabs()
        {
            var parent = new GameObject("Parent").AddComponent<ColorMatrix>();
            var go = new GameObject("Sprite");
            go.transform.SetParent(parent.transform);
            go.AddComponent<SpriteRenderer>();
            var cm = go.AddComponent<ColorMatrix>();
            var editor = Editor.CreateEditor(cm);
            Pass(editor);
            // The parent has a ColorMatrix, so the inspector shows where inherited matrices come
            // from.
            Assert.Contains("[Inherited from Parent]", EditorHost.Screen);
            Pass(editor, " ColorMatrixElement");
            Pass(editor, " ColorMatrixElement");
            var layers = go.GetComponents<ColorMatrixElement>();
            // Each click on the add button appends a layer with the next index. Layers are hidden
            // from the hierarchy and from the default inspector, so this editor is their only
            // view.
            Assert.Equal(new[] { 0, 1 }, layers.Select(l => l.Index));
            Assert.All(layers, l => Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector, l.hideFlags));

            Pass(editor, "Plugins");
            Assert.Equal(new[] { "[ Add Animation]", "[ Add ColorToColor]", "[ Add Theme]", "[ Add ThemeCondition]", "[ Add UnityAnimation]" },
                EditorHost.Screen.Where(l => l.StartsWith("[ Add")).OrderBy(l => l));
            Pass(editor, "Add Theme");
            Pass(editor, "Theme");
            var theme = go.GetComponent<ColorMatrixThemePlugin>();
            Assert.Equal(1, theme.Index);
            // Once the Theme plugin is on the object, its add button is no longer drawn. The new
            // plugin takes Index 1.
            Assert.DoesNotContain("[ Add Theme]", EditorHost.Screen);
            Assert.Contains("This plugin transform actual matrix into a theme set", EditorHost.Screen);
            Pass(editor, "Matrix2");
            // Clicking "Matrix2" in the theme tab sets Theme1 to 1.
            Assert.Equal(1, theme.Theme1);

            Pass(editor, "Matrix/Rename");
            Assert.Contains("Rename: ", EditorHost.Screen);
            // Typing into the rename field and pressing Apply renames the layer. The next pass
            // shows the new name, and the rename prompt is gone.
            EditorHost.Type("Rename", "Sky");
            Pass(editor, "Apply");
            Pass(editor);
            Assert.DoesNotContain("Rename: Sky", EditorHost.Screen);
            Assert.Contains(" Sky", EditorHost.Screen);
            Pass(editor, "Sky/Remove");
            Pass(editor, "Inherited from Parent");
            // Removing the renamed layer leaves layers[1], whose Index drops to 0. Clicking the
            // inherited label selects the parent's GameObject.
            Assert.Same(layers[1], go.GetComponent<ColorMatrixElement>());
            Assert.Same(parent.gameObject, Selection.activeGameObject);
            Assert.Equal(0, layers[1].Index);
        }
    

        [Fact]
        public void ScriptableColorMatrixInspectorEditsCopiesAndSavesTheAsset()
        {
            var asset = Asset(new Data { HueRotation = 120, Lightness = 0.1f });
            var go = new GameObject("User");
            go.AddComponent<SpriteRenderer>();
            var cm = go.AddComponent<ColorMatrix>();
            var layer = go.AddComponent<ColorMatrixElement>();
            layer.IsLocal = false;
            layer.MatrixData = asset;
            var editor = Editor.CreateEditor(asset);
            EditorHost.Frame();
            Pass(editor);
            // The first six screen lines are label/value pairs for hue, saturation and lightness.
            // Saturation shows the default of 1.
            Assert.Equal(new[] { "Hue", "120", "Saturation", "1", "Lightness", "0.1" }, EditorHost.Screen.Take(6));

            Pass(editor, "Output");
            Pass(editor, "Copy matrix");
            var copied = EditorGUIUtility.systemCopyBuffer.Split(',').Select(float.Parse).ToArray();
            // The clipboard holds the 16 entries in row order. Row 0 is (0, 1, 0, 0), so red maps
            // to green, and row 3 adds the 0.1 lightness to every channel.
            float[] expected = { 0, 1, 0, 0, 0, 0, 1, 0, 1, 0, 0, 0, 0.1f, 0.1f, 0.1f, 0 };
            Assert.All(Enumerable.Range(0, 16), i => Assert.True(Mathf.Abs(copied[i] - expected[i]) < 1e-4f));

            // A change in the asset's inspector reaches the ColorMatrix components that use it at their next update:
            // blue turned red by the hue, then grey by the added matrix.
            Pass(editor, "Custom matrices");
            Pass(editor, "Grayscale");
            // Choosing Grayscale adds a single custom sub-matrix keyed by the shared
            // CustomColorMatrix.Grayscale instance.
            Assert.Same(CustomColorMatrix.Grayscale, asset.Data.Matrices.Single().Key);
            // A frame passes so the ColorMatrix that uses the asset picks up the edit; its layer
            // is not otherwise touched.
            EditorHost.Frame();
            Near(0.4086f, 0.4086f, 0.4086f, Apply(Matrices(cm)[0], new Color(0, 0, 1)));
            Pass(editor, "OL Minus");
            Assert.Empty(asset.Data.Matrices);

            Pass(editor, "Range");
            // The Range control toggles: the first click turns a range on with w = 50, and the
            // second resets the whole Range to zero.
            Assert.Equal(50f, asset.Data.Range.w);
            Pass(editor, "Range");
            Assert.Equal(Vector4.zero, asset.Data.Range);

            Pass(editor, "Save as file");
            // Saving writes Assets/ColorMatrix.asset and selects a new object. It is equal by
            // value to the in-memory asset but not the same instance, and the file stores
            // HueRotation as text.
            var saved = (ScriptableColorMatrix)Selection.activeObject;
            Assert.NotSame(asset, saved);
            Assert.True(saved.Equals(asset));
            Assert.Same(saved, AssetDatabase.LoadAssetAtPath("Assets/ColorMatrix.asset", typeof(ScriptableColorMatrix)));
            Assert.Contains("\"HueRotation\": 120.0", File.ReadAllText("Assets/ColorMatrix.asset"));
        }
    

        [Fact]
        public void MultipleAssetsAreSetOrShiftedTogether()
        {
            var a = Asset(new Data { HueRotation = 10, Saturation = 0.5f });
            var b = Asset(new Data { HueRotation = 20, Lightness = 0.2f });
            var before = Resources.FindObjectsOfTypeAll<Editor>();
            var editor = Editor.CreateEditor(new Object[] { a, b });
            Pass(editor);
            // Multi-object editing shows the first target's hue.
            Assert.Contains("Hue            10°", EditorHost.Screen);
            // The bulk values, as the user would drag the bulk sliders.
            var bulk = (ScriptableColorMatrix)Resources.FindObjectsOfTypeAll<Editor>().Except(before).Single(e => e != editor).target;
            bulk.Data.HueRotation = 30;
            Pass(editor, "Add");
            Pass(editor, "Apply");
            // Add puts the bulk hue of 30 on top of each asset's own hue: 10 + 30 = 40 and 20 + 30
            // = 50. Saturation keeps each asset's value (0.5, and b's default of 1).
            Assert.Equal(new[] { 40f, 50f }, new[] { a.Data.HueRotation, b.Data.HueRotation });
            Assert.Equal(new[] { 0.5f, 1f }, new[] { a.Data.Saturation, b.Data.Saturation });
            Pass(editor, "Set");
            Pass(editor, "Apply");
            Assert.Equal(new[] { 30f, 30f }, new[] { a.Data.HueRotation, b.Data.HueRotation });
            // Set copies the bulk values over both assets. Hue becomes 30 on each, and b's
            // lightness of 0.2 becomes the bulk's 0.
            Assert.Equal(new[] { 0f, 0f }, new[] { a.Data.Lightness, b.Data.Lightness });
        }

        [Fact]
        public void LayerInspectorSwitchesBetweenLocalAndSharedData()
        {
            var go = new GameObject("Layered");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<ColorMatrix>();
            var layer = go.AddComponent<ColorMatrixElement>();
            var editor = Editor.CreateEditor(layer);
            // The typed value is queued before the pass that reads it. One frame later the block
            // holds the same matrix that an asset with HueRotation 90 generates.
            EditorHost.Type("0", "90");
            Pass(editor);
            Frames(1);
            Assert.Equal(Asset(new Data { HueRotation = 90 }).GenMatrix().Matrix, Matrices(go.transform)[0]);
            Assert.NotNull(layer.MatrixData);
            Pass(editor, "Local Instance");
            // Turning Local Instance off drops the local data, so MatrixData is null and the
            // inspector shows None.
            Assert.Null(layer.MatrixData);
            Pass(editor);
            Assert.Contains("Matrix Data: None", EditorHost.Screen);
            layer.MatrixData = Asset(new Data { Lightness = 0.3f });
            Pass(editor, "Local Instance");
            Assert.True(layer.IsLocal);
            // Turning Local Instance back on while an asset is assigned copies that asset's data
            // (Lightness 0.3) into the local instance.
            Assert.Equal(0.3f, layer.MatrixData.Data.Lightness);
            // Edits of the local copy are kept in the layer's own serialized data.
            Pass(editor, "Range");
            // _localData is read through SerializedObject, which shows the edit is kept in the
            // component's serialized state.
            var saved = (Data)new SerializedObject(layer).FindProperty("_localData").boxedValue;
            Assert.Equal(50f, saved.Range.w);
        }
    

        [Fact]
        public void AnimationInspectorsAddAndDriveAnimations()
        {
            var fields = new GameObject("Fields").AddComponent<ColorMatrixUnityAnimationPlugin>();
            var editor = Editor.CreateEditor(fields);
            Pass(editor, "Add animation");
            var anim = fields.GetComponent<ColorMatrixAnimationPlugin>();
            // "Add animation" puts a hidden ColorMatrixAnimationPlugin on the same GameObject, for
            // this inspector to drive.
            Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector, anim.hideFlags);
            Pass(editor, "Active animation 0");
            Assert.True(fields.AnimationIsActive0);
            // The UnityAnimation plugin has Index -1.
            Assert.Equal(-1, fields.Index);

            editor = Editor.CreateEditor(anim);
            Pass(editor, "Add Matrix");
            Pass(editor, "Add Matrix");
            Pass(editor, "Is Active");
            Assert.True(anim.IsActive);
            // Each "Add Matrix" appends a key. Here the first lands at time 0 and the second at
            // 0.5.
            Assert.Equal(new[] { 0f, 0.5f }, anim.AnimationKeyList.Select(k => k.Time));
            Pass(editor, "OL Minus");
            // The remove button deletes the first key, leaving the one at 0.5.
            Assert.Equal(0.5f, anim.AnimationKeyList.Single().Time);
        }
    

        [Fact]
        public void CreateMenusAndEditorStartSetUpTheShaderReplacement()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/Wonderland/ColorMatrix"));
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/Wonderland/ColorMatrix"));
            // A second create picks a free name by adding " 1", so both asset files exist side by
            // side.
            Assert.Equal("ColorMatrix 1", Assert.IsType<ScriptableColorMatrix>(Selection.activeObject).name);
            Assert.True(File.Exists("Assets/ColorMatrix.asset") && File.Exists("Assets/ColorMatrix 1.asset"));
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/Wonderland/ShaderReplaceList"));
            var list = Assert.IsType<ShaderReplaceList>(Selection.activeObject);
            var by = new Material(Shader.Find("ColorMatrix/Sprites/Default"));
            list.Shaders = new[] { new ShaderReplaceList.KpShader { Replace = Shader.Find("Sprites/Default"), By = by } };

            // The editor's start writes the setting's default; the user points it at the new list.
            ConfigurationWindow.RemoveValue("ColorMatrix", "ShaderReplacement");
            // With the setting removed, rerunning ColorMatrixGlobalEvents' static constructor
            // writes the default path back. The test then points the setting at the new list by
            // its name.
            typeof(ColorMatrixGlobalEvents).TypeInitializer.Invoke(null, null);
            Assert.Equal("Wonderland/ColorMatrix/ShaderReplaceList", ConfigurationWindow.GetString("ColorMatrix", "ShaderReplacement"));
            ConfigurationWindow.SetValue("ColorMatrix", "ShaderReplacement", "ShaderReplaceList");

            var go = new GameObject("Sprite");
            var cm = go.AddComponent<ColorMatrix>();
            var renderer = go.AddComponent<SpriteRenderer>();
            var other = new Material(Shader.Find("Standard"));
            renderer.sharedMaterials = new[] { new Material(Shader.Find("Sprites/Default")), other };
            Layer(go, 0, data: new Data { Lightness = 0.5f });
            Editor.CreateEditor(cm);
            // Creating a ColorMatrix editor loads the configured list into the static
            // ShaderReplaceList.
            Assert.Same(list, ColorMatrix.ShaderReplaceList);
            // At the first editor update every ColorMatrix of the loaded scenes is enabled: its materials are replaced.
            EditorHost.Frame();
            // Only the material whose shader appears in the list is replaced, by the list's "By"
            // material. The Standard material stays in its slot.
            Assert.Equal(new[] { by, other }, renderer.sharedMaterials);
            Near(1.5f, 0.5f, 0.5f, Apply(Matrices(cm)[0], Red));
        }
    }
}
