/*
 * Covers a game entity's stats, modifiers and aspects. A stat's Value is its base value run
 * through a list of modifiers, and a health stat is kept in range by a max stat. Sensors track
 * which entities touch them, and the Damager/Damageable and Slower/Slowable pairs act on the
 * entities a sensor holds. Collisions and triggers are simulated by sending the physics messages
 * straight to the sensor objects with SendMessage, while time advances through EngineHost frames
 * of a tenth of a second. The last test draws the GameEntity inspector and clicks its foldouts,
 * add buttons and context menu.
 */
using System.Collections.Generic;
using System.Linq;
using EVLETEC.Wonderland;
using EVLETEC.Wonderland.Modifier;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Wonderland.Tests
{
    public class GameEntityTests : EngineTest
    {
        /// <summary>
        /// Adds T to a new GameObject of that name. The tests then read other components from the
        /// same object, such as GameEntity, HealthStat or VelocityStat, that came with T.
        /// </summary>
        static T Entity<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// Advances time in 0.1 s frames until the float sum reaches seconds; for example, Run(.2f)
        /// runs the frames at t = 0 and t = 0.1, which makes two.
        /// </summary>
        static void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += .1f) EngineHost.Frame(.1f);
        }

        [Fact]
        public void StatValueAppliesModifiersAndLateUpdateRaisesValueChanged()
        {
            var health = Entity<HealthStat>("Hero");
            Play();
            int changes = 0;
            health.ValueChanged += () => changes++;
            // Value is updated at once, but ValueChanged is held back until the next frame, which
            // then raises it once for all three changes.
            health.Value = 10;
            health.Add(new Mult(2));
            health.Add(new Add(5));
            Assert.Equal(0, changes);
            Frames(1);
            Assert.Equal(1, changes);
            // 10 + 5 = 15, then x 2 = 30: the Add applies before the Mult even though it was added
            // after it.
            Assert.Equal(30, health.Value);
            Assert.Equal("Health (int) : 10 -> 30", health.EditorTitle);
            // Add returns true for an accepted modifier, and a x1 modifier leaves 30 unchanged.
            Assert.True(health.Add(new Mult(1)));
            Assert.Equal(30, health.Value);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void GroupedModifiersCombineOnceInPriorityOrder()
        {
            var velocity = Entity<VelocityStat>("Hero");
            Play();
            velocity.Value = 10;
            // Of the two AddHigh modifiers only 5 counts: 10 + 5 - 2 = 13, with the AddHigh 3
            // dropped.
            foreach (var m in new StatModifier[] { new AddHigh(3), new AddLow(-2), new AddHigh(5) }) velocity.Add(m);
            Assert.Equal(13f, velocity.Value);
            // In the trace below, the two MultList values add up to a single factor of 1.3, only
            // the larger MultHigh (2) and the smaller MultLow (0.5) count, and the plain Mult
            // applies first.
            foreach (var m in new StatModifier[] { new MultLow(.5f), new MultHigh(2), new MultList(.1f), new Mult(3), new MultList(.2f), new MultHigh(1.5f), new MultLow(.9f) })
                velocity.Add(m);
            // ((10 x 3 + 5) x 1.3 - 2) x 2 x 0.5
            Assert.Equal(43.5f, velocity.Value, 3);
            // Modifiers come back sorted in the order they apply, with each group kept together in
            // insertion order.
            Assert.Equal(new[] { "Mult", "AddHigh", "AddHigh", "MultList", "MultList", "AddLow", "MultHigh", "MultHigh", "MultLow", "MultLow" },
                velocity.Modifiers.Select(m => m.GetType().Name));
        }

        [Fact]
        public void ModifierConfigBuildsTheModifierOfItsType()
        {
            // Each Etype value from 0 to 6 maps to one modifier class, whose ToString shows that
            // class's sign followed by Value. Get returns one cached instance, while Create builds
            // a new one of the same class on each call.
            var texts = new[] { "+ 0", "> + 1", "< + 2", "x 3", "+ x 4", "> x 5", "< x 6" };
            for (int i = 0; i < texts.Length; i++)
            {
                var config = new ModifierConfig { Type = (ModifierConfig.Etype)i, Value = i };
                var mod = config.Get();
                Assert.Equal(texts[i], mod.ToString());
                Assert.Same(mod, config.Get());
                Assert.NotSame(mod, config.Create());
                Assert.Equal(mod.GetType(), config.Create().GetType());
            }
        }

        [Fact]
        public void HealthMaxClampsHealthFollowsMaxAndLetsGoWhenDestroyed()
        {
            // Once play starts, the max stat has added a [0 ; max] clamp as health's last
            // modifier, so 15 + 15 = 30 reads 10.
            var go = new GameObject("Hero");
            var health = go.AddComponent<HealthStat>();
            var max = go.AddComponent<HealthMaxStat>();
            health.Value = 15;
            max.Value = 10;
            health.Add(new Add(15));
            Play();
            Assert.Equal(10, health.Value);
            Assert.Equal("[0 ; 10]", health.Modifiers.Last().ToString());
            // Raising the max re-clamps after one frame, so 30 now reads 20.
            max.Value = 20;
            Frames(1);
            Assert.Equal(20, health.Value);
            // -18 + 15 = -3 is clamped to 0 straight away.
            health.Value = -18;
            Assert.Equal(0, health.Value);
            // Once the max stat is destroyed its clamp goes too, and the raw -3 shows.
            Object.Destroy(max);
            Frames(1);
            Assert.Equal(-3, health.Value);
        }

        [Fact]
        public void DamagerHurtsDamageablesInsideItsSensorUntilDeath()
        {
            var trap = Entity<GameEntitySensor2D>("Trap");
            var damager = trap.gameObject.AddComponent<Damager>();
            var body = Entity<Collider2D>("Hero");
            // Adding Damageable gives the body a HealthStat, which is read back on the next line.
            var damageable = body.gameObject.AddComponent<Damageable>();
            var health = body.GetComponent<HealthStat>();
            health.Value = 3;
            // With 3 health, 1 damage per hit and 1 s of invincibility after each hit, the hero
            // dies on the third hit.
            damageable.InvincibilityDuration = 1;
            int hits = 0, deaths = 0;
            damageable.OnTakeDamage += d => hits++;
            damageable.OnDie += d => { Assert.Same(damager, d); deaths++; };
            Play();
            Frames(1);
            // Puts the body inside the trap's sensor as a 2D trigger would; from then on the
            // damager hits on its own for as long as the body stays inside.
            trap.SendMessage("OnTriggerEnter2D", body);
            Run(.2f);
            Assert.Equal(1, hits);
            Assert.Equal(2, health.Value);
            // The second hit waits until the second of invincibility has passed.
            Run(.8f);
            Assert.Equal(1, hits);
            // Runs frames until OnDie fires, for at most 3 s. The dead body is destroyed, and the
            // frames that follow must log nothing at all.
            for (int i = 0; i < 30 && deaths == 0; i++) EngineHost.Frame(.1f);
            Assert.Equal(3, hits);
            Assert.Equal(1, deaths);
            Assert.True(body.gameObject == null);
            Run(.5f);
            Assert.Empty(Logs);
        }

        [Fact]
        public void DamageableSkipsWhenDisabledOrInvincibleAndKeepsItsBodyUnlessDestroyOnDeath()
        {
            var trap = Entity<GameEntitySensor3D>("Trap");
            trap.gameObject.AddComponent<Damager>().Damage = 2;
            var body = Entity<Collider>("Hero");
            var damageable = body.gameObject.AddComponent<Damageable>();
            var health = body.GetComponent<HealthStat>();
            health.Value = 5;
            damageable.InvincibilityDuration = 0;
            damageable.DestroyOnDeath = false;
            // While disabled, the Damageable takes no damage even though it is inside the trap.
            damageable.enabled = false;
            int deaths = 0;
            damageable.OnDie += d => deaths++;
            // A Damager with no sensor on its object only logs a warning, which is the sole log
            // this test expects.
            Entity<Damager>("Lonely");
            Play();
            trap.SendMessage("OnTriggerEnter", body);
            Frames(3);
            Assert.Equal(5, health.Value);
            damageable.enabled = true;
            // TakeDamage applies at once (5 - 4 = 1); the trap's hit of 2 then takes health to -1
            // and causes the death.
            damageable.TakeDamage(4);
            Assert.Equal(1, health.Value);
            Run(.2f);
            Assert.Equal(-1, health.Value);
            Assert.Equal(1, deaths);
            // After death it reports invincible, so health stays at -1, and because DestroyOnDeath
            // is off the body remains.
            Assert.True(damageable.IsInvincible);
            Run(.5f);
            Assert.Equal(-1, health.Value);
            Assert.False(body.gameObject == null);
            Assert.Equal(new[] { "[Warning] Damager Aspect requires a GameEntitySensor" }, Logs);
        }

        [Fact]
        public void SlowerSlowsSlowablesInsideItsSensorUntilExitDisableOrDestroy()
        {
            var mud = Entity<GameEntitySensor3D>("Mud");
            var slower = mud.gameObject.AddComponent<Slower>();
            // Halves the speed: velocity 6 reads 3 while the hero is inside, whether through a
            // trigger or a collision.
            slower.SlowModifier = new ModifierConfig { Type = ModifierConfig.Etype.mult, Value = .5f };
            var body = Entity<Collider>("Hero");
            var velocity = body.gameObject.AddComponent<Slowable>().GetComponent<VelocityStat>();
            velocity.Value = 6;
            Play();
            Frames(1);
            mud.SendMessage("OnTriggerEnter", body);
            Assert.Equal(3f, velocity.Value);
            mud.SendMessage("OnTriggerExit", body);
            Assert.Equal(6f, velocity.Value);
            mud.SendMessage("OnCollisionEnter", new Collision(body));
            Assert.Equal(3f, velocity.Value);
            // Disabling the slower lifts its modifier at once, and enabling puts it back.
            // Destroying it lifts the modifier after a frame, and a destroyed slower reacts to no
            // later message.
            slower.enabled = false;
            Assert.Equal(6f, velocity.Value);
            slower.enabled = true;
            Assert.Equal(3f, velocity.Value);
            Object.Destroy(slower);
            Frames(1);
            Assert.Equal(6f, velocity.Value);
            mud.SendMessage("OnCollisionExit", new Collision(body));
            mud.SendMessage("OnTriggerEnter", body);
            Assert.Equal(6f, velocity.Value);
        }

        [Fact]
        public void SensorsAddAndRemoveGameEntitiesOnceEach()
        {
            var zone2D = Entity<GameEntitySensor2D>("Zone2D");
            var zone3D = Entity<GameEntitySensor3D>("Zone3D");
            var hero = Entity<GameEntity>("Hero");
            var body2D = hero.gameObject.AddComponent<Collider2D>();
            var body3D = hero.gameObject.AddComponent<Collider>();
            // Rock is ignored by the sensor, since no event names it.
            var rock = Entity<Collider2D>("Rock");
            var events = new List<string>();
            foreach (var zone in new GameEntitySensor[] { zone2D, zone3D })
            {
                zone.OnEnter += ge => events.Add(zone.name + " + " + ge.name);
                zone.OnExit += ge => events.Add(zone.name + " - " + ge.name);
            }
            Play();
            // Entering by both trigger and collision raises OnEnter only once per zone, and the
            // two exit messages likewise raise OnExit only once.
            zone2D.SendMessage("OnTriggerEnter2D", body2D);
            zone2D.SendMessage("OnCollisionEnter2D", new Collision2D(body2D));
            zone2D.SendMessage("OnTriggerEnter2D", rock);
            zone3D.SendMessage("OnCollisionEnter", new Collision(body3D));
            zone3D.SendMessage("OnTriggerEnter", body3D);
            Assert.Equal(new[] { hero }, zone2D.GameEntitiesInside);
            Assert.True(zone3D.Contains(hero));
            zone2D.SendMessage("OnCollisionExit2D", new Collision2D(body2D));
            zone2D.SendMessage("OnTriggerExit2D", body2D);
            zone3D.SendMessage("OnTriggerExit", body3D);
            Assert.Equal(new[] { "Zone2D + Hero", "Zone3D + Hero", "Zone2D - Hero", "Zone3D - Hero" }, events);
            Assert.Empty(zone2D.GameEntitiesInside);
            // Disabling a sensor empties it without raising OnExit, which is why the event count
            // stays at 5.
            zone3D.SendMessage("OnTriggerEnter", body3D);
            zone3D.enabled = false;
            Assert.False(zone3D.Contains(hero));
            Assert.Equal(5, events.Count);
        }

        /// <summary>
        /// Presses the control labelled click, if one is given, which takes effect during the draw.
        /// It then redraws into a cleared Screen, so the returned lines come from this pass only.
        /// </summary>
        static List<string> Inspect(Editor editor, string click = null)
        {
            if (click != null) EditorHost.Click(click);
            EditorHost.Screen.Clear();
            editor.OnInspectorGUI();
            return EditorHost.Screen;
        }

        [Fact]
        public void InspectorShowsStatAndAspectTabsAndAddsAndRemovesThem()
        {
            var health = Entity<HealthStat>("Hero");
            var hero = health.GetComponent<GameEntity>();
            health.Value = 10;
            health.Add(new Mult(2));
            health.Add(new Add(5));
            var editor = Editor.CreateEditor(hero);
            // Stats are hidden from the hierarchy and the inspector and are drawn instead inside
            // the GameEntity inspector, as foldouts titled with their base and final values.
            Assert.Equal(new[] { "Owner: None", "[ ] Stat list", "[ ] Aspect list", "Stats", " Health (int) : 10 -> 30" }, Inspect(editor));
            Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector, health.hideFlags);
            // Once opened, a foldout shows the base value and the modifiers, grouped under their
            // type name.
            Assert.Equal(new[] { "Value: 10", "Add", "+ 5", "Mult", "x 2" }, Inspect(editor, "Health (int) : 10 -> 30").Skip(5));
            // One drawing pass takes in the typed value and the next one shows it: (7 + 5) x 2 =
            // 24.
            EditorHost.Type("Value", "7");
            Inspect(editor);
            Assert.Contains(" Health (int) : 7 -> 24", Inspect(editor));

            // Opening Stat list offers an add button for each stat type the entity does not yet
            // have.
            Assert.Equal(new[] { "[x] Stat list", "[ Add HealthMaxStat (Default)]", "[ Add VelocityStat (Default)]" }, Inspect(editor, "Stat list").Skip(1).Take(3));
            Inspect(editor, "Add VelocityStat (Default)");
            var velocity = hero.GetComponent<VelocityStat>();
            Assert.Equal(HideFlags.HideInHierarchy | HideFlags.HideInInspector, velocity.hideFlags);
            // Once a stat has been added, its add button is gone.
            Assert.Equal(new[] { " Velocity (float) : 0 -> 0", "Value: 0", "No modifiers" }, Inspect(editor, "Velocity (float) : 0 -> 0").Skip(11));
            Assert.DoesNotContain("[ Add VelocityStat (Default)]", EditorHost.Screen);

            Inspect(editor, "Aspect list");
            Inspect(editor, "Add Slower (Default)");
            var screen = Inspect(editor);
            Assert.Equal(new[] { "Aspects", " Slower - Enabled" }, screen.Skip(screen.Count - 2));
            // With rows 20 pixels high, a right-button MouseDown at y = (lines - 1) x 20 + 10
            // lands on the last drawn line, the Slower row; the context menu it opens then offers
            // Remove.
            Event.current = new Event { type = EventType.MouseDown, button = 1, mousePosition = new Vector2(10, (screen.Count - 1) * 20 + 10) };
            Inspect(editor, "Remove");
            Event.current = null;
            // Removing the aspect destroys its component, drops the Aspects section and brings its
            // add button back.
            Assert.True(hero.GetComponent<Slower>() == null);
            screen = Inspect(editor);
            Assert.DoesNotContain("Aspects", screen);
            Assert.Contains("[ Add Slower (Default)]", screen);
            Object.DestroyImmediate(editor);
        }
    }
}
