/*
 * Tests the shared runtime helpers by using them the way game code would and checking the results.
 * These cover the play-mode-only singleton, file storage under persistentDataPath, transform and
 * component lookups, texture scaling, camera frustum sizes, small geometry functions, byte packing
 * of Unity types, TypeRef JSON, timers and animator queries. Tests that need Unity's lifecycle
 * switch to play mode and advance with Frames or Until. Others check the warnings a helper writes
 * through Logs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVLETEC.Wonderland;
using UnityEngine;
using Xunit;
using WMath = EVLETEC.Wonderland.Math;

namespace Wonderland.Tests
{
    public class CommonTests : EngineTest
    {
        /// <summary>
        /// Has an empty body, so the tests see only what MonoSingleton provides.
        /// </summary>
        public class Hub : MonoSingleton<Hub> { }

        [Fact]
        public void SingletonIsCreatedInPlayModeOnly()
        {
            Assert.Null(Hub.Instance);
            // Outside play mode Instance returns null and logs a message instead of creating an
            // object.
            Assert.Contains(Logs, l => l.Contains("instance but Application not playing"));
            Play();
            var waiting = Hub.WaitInstance();
            Frames(2);
            // WaitInstance stays incomplete after two frames, because nothing has asked for
            // Instance yet.
            Assert.False(waiting.IsCompleted);

            var hub = Hub.Instance;
            // Reading Instance in play mode creates a GameObject named "[Singleton] " plus the
            // type's full name, nested types included. Later reads return the same object, and the
            // pending wait completes with it.
            Assert.Equal("[Singleton] Wonderland.Tests.CommonTests+Hub", hub.gameObject.name);
            Assert.Same(hub, Hub.Instance);
            Until(() => waiting.IsCompleted);
            Assert.Same(hub, waiting.Result);
        }

        [Serializable] public class Save { public int Level; public List<string> Items; }

        [Fact]
        public void StorageSavesAndLoadsUnderPersistentData()
        {
            Storage.Write("a/b.txt", "hello");
            Storage.Write("lines.txt", new[] { "x", "y" });
            Storage.Write("raw.bin", new byte[] { 1, 2, 3 });
            Storage.SaveJsonFile("save.json", new Save { Level = 3, Items = new List<string> { "key" } });

            // Relative paths map under persistentDataPath/Data, and Write creates subfolders such
            // as "a" on the way.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Data", "a", "b.txt")));
            Assert.Equal("hello", Storage.ReadText("a/b.txt"));
            Assert.Equal(new[] { "x", "y" }, Storage.ReadLines("lines.txt"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Storage.ReadBytes("raw.bin"));
            var save = Storage.ReadJsonFile<Save>("save.json");
            Assert.Equal(3, save.Level);
            Assert.Equal("key", save.Items.Single());
            // Reading a JSON file that does not exist returns null instead of throwing.
            Assert.Null(Storage.ReadJsonFile<Save>("none.json"));
            Storage.DeleteFile("raw.bin");
            Assert.False(Storage.FileExists("raw.bin"));
        }

        public class Mark : MonoBehaviour { public int Id; }

        [Fact]
        public void GameObjectHelpers()
        {
            var root = new GameObject("Root");
            // Builds the missing children a, b and c under Root. Calling it again returns the same
            // c, and "a/w" reuses the existing "a".
            var c = root.GetOrCreateChild("a/b/c");
            Assert.Equal("Root/a/b/c", string.Join("/", new[] { c, c.parent, c.parent.parent, root.transform }.Reverse().Select(t => t.name)));
            Assert.Same(c, root.GetOrCreateChild("a/b/c"));
            Assert.Same(c.parent.parent, root.GetOrCreateChild("a/w").parent);
            // Find with true searches all descendants, so c is found from the root.
            Assert.Same(c, root.transform.Find("c", true));

            root.AddComponent<Mark>().Id = 1;
            c.parent.gameObject.AddComponent<Mark>().Id = 2;
            // The nearest Mark up the chain wins (Id 2 on b), unless the predicate selects one.
            // LastComponentInParents returns the farthest, Root's Id 1.
            Assert.Equal(2, c.GetComponentInParents<Mark>().Id);
            Assert.Equal(1, c.GetComponentInParents<Mark>(m => m.Id == 1).Id);
            Assert.Equal(1, c.LastComponentInParents<Mark>().Id);
            Assert.Equal(2, c.GetComponentsInParents<Mark>().Length);

            var mark = c.gameObject.GetOrAddComponent<Mark>();
            Assert.Same(mark, c.gameObject.GetOrAddComponent<Mark>());
            Assert.True(c.gameObject.RemoveComponent<Mark>());
            // The single Mark was already removed, so RemoveComponents finds none and returns
            // false.
            Assert.False(c.gameObject.RemoveComponents<Mark>());

            root.SetAllChildrenActive(false);
            Assert.False(c.gameObject.activeInHierarchy);
            root.SetLayer("Water", true);
            // SetLayer with true applies to descendants as well. "Water" is Unity's built-in layer
            // 4.
            Assert.Equal(4, c.gameObject.layer);
            Physics.IgnoreLayerCollision(4, 5);
            // GetLayerMask gives the layers that collide with the object's layer. With 4 and 5 set
            // to ignore each other, every bit except 5 is set. The finally block restores the
            // collision setting for other tests.
            try { Assert.Equal(~(1 << 5), root.GetLayerMask()); }
            finally { Physics.IgnoreLayerCollision(4, 5, false); }
            // 2D physics settings were left alone, so all bits are set.
            Assert.Equal(-1, root.GetLayerMask2D());

            // In play mode a removed component lives to the frame's end, as Destroy leaves it.
            Play();
            var marks = root.GetComponentsInChildren<Mark>(true);
            Assert.True(root.RemoveComponent<Mark>() && c.parent.RemoveComponents<Mark>());
            Assert.True(marks.Length == 2 && marks.All(m => m != null));
            Frames(1);
            Assert.True(marks.All(m => m == null));
        }

        [Fact]
        public void TextureScaleFiltersRealPixels()
        {
            var tex = new Texture2D(2, 1, TextureFormat.RGBAFloat, false);
            tex.SetPixels(new[] { Color.black, Color.white });
            var point = Done(tex.Scale(4, -1, ETexture2DScale.Point));
            // A height of -1 gives 2 rows here, which keeps the source's 2:1 ratio at width 4.
            Assert.Equal(2, point.height);
            Assert.Equal(new[] { 0f, 0f, 1f, 1f }, point.GetPixels().Take(4).Select(p => p.r));
            var linear = Done(tex.Scale(4, 1, ETexture2DScale.Linear));
            // Linear scaling of black and white to width 4 gives 0, 0, 0 and 0.5, rounded to two
            // places.
            Assert.Equal(new[] { 0, 0, 0, 0.5 }, linear.GetPixels().Select(p => System.Math.Round(p.r, 2)));
            // Scale with no arguments returns the same pixels.
            Assert.Equal(tex.GetPixels(), Done(tex.Scale()).GetPixels());
            // Each row starts on its own first pixel ([B W / R G] to 4x4: rows 2 and 3 start B B B).
            tex = new Texture2D(2, 2, TextureFormat.RGBAFloat, false);
            tex.SetPixels(new[] { Color.red, Color.green, Color.black, Color.white });
            var px = Done(tex.Scale(4, 4, ETexture2DScale.Linear)).GetPixels();
            Assert.Equal(new[] { Color.red, Color.black, Color.black, Color.black }, new[] { px[0], px[8], px[9], px[12] });
        }

        [Fact]
        public void CameraFrustumRaycastAndScreenshot()
        {
            var cam = new GameObject("Cam").AddComponent<Camera>();
            cam.targetTexture = new RenderTexture(200, 100, 24);
            cam.orthographic = true;
            cam.orthographicSize = 5;
            // An orthographic size of 5 gives a height of 10 at any distance. The 200x100 target
            // texture makes the width 20.
            Assert.Equal(new Vector2(20, 10), cam.GetSizeAtDistance(3));
            cam.orthographic = false;
            cam.fieldOfView = 90;
            // At 90° field of view the height at distance 2 is 2·2·tan 45° = 4; a negative
            // distance gives the same height.
            Assert.Equal(4f, cam.GetSizeAtDistance(-2).y, 4);
            // A frustum height of 2 corresponds to a distance of 1, and the result comes back as
            // -1.
            Assert.Equal(-1f, cam.GetDistanceFromFrustumHeight(2), 4);

            // The centre of the 200x100 target, cast onto the plane z = 10, hits straight ahead at
            // x = 0.
            var hit = cam.RaycastPosition(new Vector3(100, 50, 0), new Plane(Vector3.back, new Vector3(0, 0, 10))).Value;
            Assert.Equal(10f, hit.z, 3);
            Assert.Equal(0f, hit.x, 3);

            Play();
            // The screenshot takes its size from the camera's target texture, 200 wide.
            Assert.Equal(200, Done(cam.TakeScreenshot()).width);
        }

        [Fact]
        public void MathHelpers()
        {
            // Remap: 5 is halfway through [0, 10], and halfway through [50, 100] is 75.
            Assert.Equal(75f, WMath.Remap(5, 0, 10, 50, 100));
            Assert.Equal(90f, WMath.DirectionToAngle(WMath.AngleToDirection(90)), 3);
            Assert.True(Vector2.left == WMath.AngleToDirection(90));
            // The segments (0,0)–(2,2) and (0,2)–(2,0) cross at (1, 1). The second call has a
            // segment that stops short of the other one, so it returns null.
            Assert.Equal(new[] { 1f, 1f }, WMath.Intersects(Vector2.zero, new Vector2(2, 2), new Vector2(0, 2), new Vector3(2, 0)));
            Assert.Null(WMath.Intersects(Vector2.zero, new Vector2(1, 1), new Vector2(0, 2), new Vector3(0.5f, 1.5f)));
            Assert.True(WMath.Intersects(new Rect(0, 0, 2, 2), new Vector2(3, 1), 1.1f));
            // (3, 1) is 1 from the rect's edge, within radius 1.1. (3, 3) is √2 ≈ 1.414 from the
            // corner, which is outside.
            Assert.False(WMath.Intersects(new Rect(0, 0, 2, 2), new Vector2(3, 3), 1.1f));
            Assert.Equal(1f, WMath.DistancePointLine(new Vector3(1, 1, 0), Vector3.zero, new Vector3(2, 0, 0)), 4);
            // Rotate(90) turns up into left, the same direction AngleToDirection(90) gives.
            Assert.True(Vector2.left == Vector2.up.Rotate(90));
            Assert.Equal(new Vector3(1, 2, 3), new Vector2(1, 2).ToVector3(3));
            Assert.Equal(new Vector2(1, 2), new Vector3(1, 2, 3).ToVector2());
        }

        [Fact]
        public void BitConverterRoundTrips()
        {
            var bytes = UnityBitConverter.ToArray(UnityBitConverter.Concat(
                UnityBitConverter.GetBytes(-7), UnityBitConverter.GetBytes("héllo"),
                UnityBitConverter.GetBytes(new Vector3(1, 2, 3)), UnityBitConverter.GetBytes(Quaternion.Euler(10, 20, 30)),
                UnityBitConverter.GetBytes(new Color(0.1f, 0.2f, 0.3f, 0.4f))));
            // The int takes 4 bytes and "héllo" takes 10. The read offsets 14, 26 and 38 show 12
            // bytes each for the Vector3 and the Quaternion.
            Assert.Equal(4 + 10 + UnityBitConverter.Size.Vector3 + UnityBitConverter.Size.Quaternion + UnityBitConverter.Size.Color, bytes.Length);
            Assert.Equal(-7, UnityBitConverter.ToInt32(bytes));
            // The 5 matches the string's characters, while its bytes take 10.
            Assert.Equal("héllo", UnityBitConverter.ToString(bytes, 4, 5));
            Assert.Equal(new Vector3(1, 2, 3), UnityBitConverter.ToVector3(bytes, 14));
            // The quaternion is compared through its Euler angles.
            Assert.Equal(new Vector3(10, 20, 30), UnityBitConverter.ToQuaternion(bytes, 26).eulerAngles);
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.4f), UnityBitConverter.ToColor(bytes, 38));

            var body = new GameObject("Body").AddComponent<Rigidbody2D>();
            body.position = new Vector2(1, 2);
            body.rotation = 45;
            body.velocity = new Vector2(3, 4);
            var copy = new GameObject("Copy").AddComponent<Rigidbody2D>();
            // ToRigidbody2D writes position, rotation and velocity into an existing body passed by
            // reference.
            UnityBitConverter.ToRigidbody2D(ref copy, UnityBitConverter.GetBytes(body));
            Assert.Equal((body.position, body.rotation, body.velocity), (copy.position, copy.rotation, copy.velocity));

            Assert.Equal(UnityBitConverter.Size.Rigidbody, UnityBitConverter.GetSizeOfType(typeof(Rigidbody)));
            // A 16-byte size maps back to Color.
            Assert.Equal(typeof(Color), UnityBitConverter.GetTypeFromSize(16));
            Assert.Equal("ulong", UnityBitConverter.GetStringOfType(typeof(ulong)));
            Assert.Equal("UnityEngine.Vector2", UnityBitConverter.GetStringOfType(typeof(Vector2)));
        }

        [Serializable] public class Holder { public TypeRef Type = new TypeRef(); }

        [Fact]
        public void TypeRefSerializesAsItsName()
        {
            // Holder's field is set from a Type by conversion, and JsonUtility stores it as an
            // assembly-qualified name under "_ref".
            var json = JsonUtility.ToJson(new Holder { Type = typeof(Camera) });
            Assert.Equal("{\"Type\":{\"_ref\":\"UnityEngine.Camera, UnityEngine\"}}", json);
            Assert.Equal(typeof(Camera), (Type)JsonUtility.FromJson<Holder>(json).Type);
            // An unknown type name deserializes to null and logs a warning that names it.
            Assert.Null((Type)JsonUtility.FromJson<Holder>(json.Replace("Camera", "Nothing")).Type);
            Assert.Contains("[Warning] 'UnityEngine.Nothing, UnityEngine' was referenced but class type was not found.", Logs);
            Assert.Equal("(None)", new TypeRef().ToString());
        }

        [Fact]
        public void TimeUtilsTimestampsAndRoutineList()
        {
            // Both timestamps are compared to whole seconds. Their difference is the span from
            // 1970 to 2000.
            Assert.Equal((DateTime.UtcNow - new DateTime(2000, 1, 1)).TotalSeconds, TimeUtils.GetMilleniumTimestamp().TotalSeconds, 0);
            Assert.Equal((new DateTime(2000, 1, 1) - new DateTime(1970, 1, 1)).TotalSeconds, (TimeUtils.GetTimestamp() - TimeUtils.GetMilleniumTimestamp()).TotalSeconds, 0);

            var items = new List<int> { 1, 2 };
            var seen = new List<int>();
            var runner = new GameObject("Runner").AddComponent<Mark>();
            Play();
            // RoutineList receives the list through a WeakReference and hands each item to the
            // callback in turn, every 0.1 seconds. After the last item it starts over.
            runner.StartCoroutine(TimeUtils.RoutineList<int>(new WeakReference(items), 0.1f, seen.Add));
            Frames(20);
            Assert.Equal(new[] { 1, 2, 1, 2 }, seen.Take(4));
        }

        [Fact]
        public void ConcurrentValueAndSessionVariables()
        {
            ConcurrentValue<string> value = "a";
            value.In = "b";
            // A value written to In is read back from Out.
            Assert.Equal("b", value.Out);

            int resets = 0;
            var session = new StaticSessionVariable<string>("x") { OnReset = () => resets++ };
            // A new StaticSessionVariable registers itself in the container. Clear nulls its
            // value, calls OnReset once and empties the registry.
            Assert.Contains(session, StaticSessionVariableContainer.Statics);
            StaticSessionVariableContainer.Clear();
            Assert.Null(session.Value);
            Assert.Equal(1, resets);
            Assert.Empty(StaticSessionVariableContainer.Statics);
        }

        [Fact]
        public void AnimationQueriesThroughRuntimeInfos()
        {
            var animator = new GameObject("Anim").AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "run", length = 1.5f }, new AnimationClip { name = "jump", length = 0.5f } } };
            // Naming "run" twice still gives 2, the lengths of run (1.5) and jump (0.5) added once
            // each.
            Assert.Equal(2f, animator.GetClipsDuration("run", "jump", "run"));
            // Without an AnimatorRuntimeInfos component, HasState returns false and logs a
            // warning.
            Assert.False(animator.HasState("Run"));
            Assert.Contains("[Warning] [Animator.HasState] This method requires an AnimatorRuntimeInfos component", Logs);

            var infos = animator.gameObject.AddComponent<AnimatorRuntimeInfos>();
            infos.States = new[] { new AnimatorRuntimeInfos.State { Name = "Run", AnimationName = "run" }, new AnimatorRuntimeInfos.State { Name = "Jump", AnimationName = "jump" } };
            infos.Parameters = new[] { new AnimatorRuntimeInfos.Parameter { Name = "Speed", Type = AnimatorControllerParameterType.Float } };
            Assert.True(animator.HasStates("Run", "Jump"));
            // With the component, a state's duration comes from the clip named by its
            // AnimationName.
            Assert.Equal(1.5f, animator.GetStateDuration("Run"));
            Assert.Equal(2f, animator.GetStatesDuration("Run", "Jump"));
            Assert.Equal("jump", animator.GetStateInfos("Jump").AnimationName);
            Assert.True(animator.HasParameter("Speed"));
            // HasParameters is false if any one name is missing, here "Size".
            Assert.False(animator.HasParameters("Speed", "Size"));
        }
    }
}
