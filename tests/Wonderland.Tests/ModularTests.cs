/*
 * Checks how a ModularBehaviour starts and stops its modules. Each test uses Game to build an
 * owner object with a child that holds the module components, starts play, and waits for
 * InitializeCallback to report success or failure. The Traced modules write to the static Trace
 * list when they start and shut down, so the order checks read that list. Trace is shared by every
 * test in the class, which is why Game clears it first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EVLETEC.Wonderland;
using UnityEngine;
using Xunit;

namespace Wonderland.Tests
{
    public class ModularTests : EngineTest
    {
        static readonly List<string> Trace = new List<string>();

        public class Traced : ModuleBehaviour
        {
            public override async Task InitModule()
            {
                await Task.Yield();
                // The entry is added only after the yield, so Trace records the order in which
                // InitModule calls finish, not the order in which they start.
                Trace.Add("init " + GetType().Name);
            }

            /// <summary>
            /// A trailing "!" marks a shutdown with isError set, which is what a failed
            /// initialization produces.
            /// </summary>
            public override void ShutdownModule(bool isError = false) => Trace.Add("down " + GetType().Name + (isError ? "!" : ""));
        }

        public class Audio : Traced { }
        [RequireModule(typeof(Audio))] public class Music : Traced { }
        /// <summary>
        /// Menu lists Music and Network only as optional, so Menu still starts in the first test,
        /// where Network is absent.
        /// </summary>
        [RequireOptionnalModule(typeof(Music), typeof(Network))] public class Menu : Traced { }
        public class Network : Traced { }
        [RequireModule(typeof(Network))] public class Lobby : Traced { }

        ModularBehaviour Game(params System.Type[] modules)
        {
            Trace.Clear();
            var game = new GameObject("Game").AddComponent<ModularBehaviour>();
            // The modules are not on the owner itself. They sit on a child object, created from
            // the component types passed to the GameObject constructor.
            new GameObject("Modules", modules).transform.SetParent(game.transform);
            return game;
        }

        [Fact]
        public void ModulesInitializeInDependencyOrderAndShutdownInReverse()
        {
            var game = Game(typeof(Menu), typeof(Music), typeof(Audio));
            var results = new List<bool>();
            game.InitializeCallback.AddListener(results.Add);
            Play();
            Until(() => results.Count > 0);

            Assert.Equal(new[] { true }, results);
            Assert.True(game.Initialized);
            // The modules were given in reverse order, but dependencies still start first: Audio,
            // then Music, which requires Audio, then Menu.
            Assert.Equal(new[] { "init Audio", "init Music", "init Menu" }, Trace);
            Assert.Contains("[Game] Music initialized", Logs);
            Assert.Same(game, game.GetModule<Menu>().Owner);

            Trace.Clear();
            Object.DestroyImmediate(game.gameObject);
            // Destroying the owner shuts the modules down in the reverse of their start order.
            Assert.Equal(new[] { "down Menu", "down Music", "down Audio" }, Trace);
            Assert.Contains("[Game] Shutdown Audio", Logs);
        }

        [Fact]
        public void MissingRequiredModuleFailsTheInitialization()
        {
            var game = Game(typeof(Audio), typeof(Lobby));
            var results = new List<bool>();
            game.InitializeCallback.AddListener(results.Add);
            Play();
            Until(() => results.Count > 0);

            Assert.Equal(new[] { false }, results);
            Assert.False(game.Initialized);
            // Lobby's required Network is absent, so only Audio started, and it is shut down with
            // the error flag set.
            Assert.Equal(new[] { "init Audio", "down Audio!" }, Trace);
            Assert.Contains(Logs, l => l.StartsWith("[Exception]") && l.Contains("Lobby requires <color=red>Network</color>"));
        }

        [Fact]
        public void TwoModulesOfOneTypeAreRefused()
        {
            var game = Game(typeof(Audio));
            // A second Audio on the owner object itself gives two modules of one type. Initialize
            // is awaited through Record.ExceptionAsync so the refusal can be inspected.
            game.gameObject.AddComponent<Audio>();
            var failed = Record.ExceptionAsync(game.Initialize).Result;
            Assert.Contains("multiple modules of type Audio", failed.Message);
        }
    }
}
