/*
 * Drives a StateMachine whose states are child GameObjects carrying StateBehaviour components,
 * entering play mode and running a few frames for each step. The tests cover the start in
 * FirstState, a change by type or by instance, the task ChangeState returns, an Exit that throws,
 * two overlapping requests and the play-mode inspector. Gate states hold a transition open until
 * the test completes their TaskCompletionSource, so the test decides the order in which
 * transitions finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EVLETEC.Wonderland;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Wonderland.Tests
{
    public class FsmTests : EngineTest
    {
        public class Idle : StateBehaviour { }

        /// <summary>
        /// Records its Enter and Exit calls, so the test can see that entering Walk ran only Enter.
        /// </summary>
        public class Walk : StateBehaviour
        {
            public string Trace = "";
            public override Task Enter() { Trace += "enter"; return Task.CompletedTask; }
            public override Task Exit() { Trace += "exit"; return Task.CompletedTask; }
        }

        [Fact]
        public void MachineEntersFirstStateThenChangesState()
        {
            var machine = new GameObject("Machine").AddComponent<StateMachine>();
            var idle = new GameObject("Idle").AddComponent<Idle>();
            var walk = new GameObject("Walk").AddComponent<Walk>();
            idle.transform.SetParent(machine.transform);
            walk.transform.SetParent(machine.transform);
            machine.FirstState = idle;
            machine.DebugLog = true;
            IState changed = null;
            machine.OnStateChanged += s => changed = s;

            // Right after Play, and before any frame runs, the machine has switched its states
            // off: the first state's GameObject is inactive and the other state component is
            // disabled.
            Play();
            Assert.False(idle.gameObject.activeSelf);
            Assert.False(walk.enabled);
            // The first state is entered only once frames run.
            Frames(2);
            Assert.Same(idle, machine.CurrentState);
            Assert.True(idle.gameObject.activeSelf && idle.enabled);

            // The returned task completes only after the machine has left Idle and entered Walk,
            // which takes frames.
            var task = machine.ChangeState<Walk>();
            Frames(2);
            Assert.True(task.IsCompleted);
            Assert.Same(idle, machine.LastState);
            Assert.Same(walk, machine.CurrentState);
            Assert.Same(walk, changed);
            Assert.False(idle.gameObject.activeSelf);
            Assert.Equal("enter", walk.Trace);
            Assert.Contains("[FSM] Exit Idle", Logs);
            Assert.Contains("[FSM] Enter Walk", Logs);
            // A state that is not among the machine's children is refused with an
            // ArgumentException thrown by the call itself, not through the returned task, since
            // Record.Exception only catches a synchronous throw.
            Assert.IsType<ArgumentException>(Record.Exception(() => { machine.ChangeState<Unknown>(); }));
        }

        class Unknown : StateBehaviour { }

        /// <summary>
        /// Its Exit always throws, so leaving it takes the failure path of a transition.
        /// </summary>
        class Stuck : StateBehaviour { public override Task Exit() => throw new InvalidOperationException("stuck"); }

        class Gate : StateBehaviour
        {
            public TaskCompletionSource<bool> Open = new TaskCompletionSource<bool>();
            /// <summary>
            /// Enter returns Open's task, so entering this state waits until the test calls
            /// SetResult.
            /// </summary>
            public override Task Enter() => Open.Task;
        }

        /// <summary>
        /// Exposes the protected token source of the transition in progress.
        /// </summary>
        class Machine : StateMachine { public CancellationTokenSource Pending => _pendingTransitionCts; }

        [Fact]
        public void FailedExitIsLoggedAndLeavesTheStateOff()
        {
            var machine = new GameObject("Machine").AddComponent<StateMachine>();
            var stuck = new GameObject("Stuck").AddComponent<Stuck>();
            var idle = new GameObject("Idle").AddComponent<Idle>();
            stuck.transform.SetParent(machine.transform);
            idle.transform.SetParent(machine.transform);
            machine.FirstState = stuck;
            Play();
            Frames(2);
            // Stuck.Exit throws, yet the change still ends in Idle with Stuck turned off, and the
            // exception is logged once with its type and message.
            machine.ChangeState(idle);
            Frames(2);
            Assert.Same(idle, machine.CurrentState);
            Assert.False(stuck.gameObject.activeSelf);
            Assert.Single(Logs, l => l.StartsWith("[Exception]"));
            Assert.Contains("[Exception] InvalidOperationException: stuck", Logs);
        }

        [Fact]
        public void EarlierRequestKeepsTheNewerOnesTokenSource()
        {
            var machine = new GameObject("Machine").AddComponent<Machine>();
            var first = new GameObject("First").AddComponent<Gate>();
            var second = new GameObject("Second").AddComponent<Gate>();
            first.transform.SetParent(machine.transform);
            second.transform.SetParent(machine.transform);
            Play();
            // No FirstState is set, so these two requests are the only transitions, and the second
            // is made while the first still waits in Gate.Enter.
            var earlier = machine.ChangeState(first);
            var newer = machine.ChangeState(second);
            // Finishing the earlier transition must leave the newer one's token source in place
            // and not cancelled; the source is cleared only when the newer transition finishes.
            first.Open.SetResult(true);
            Frames(1);
            Assert.True(earlier.IsCompleted && !newer.IsCompleted);
            Assert.NotNull(machine.Pending);
            Assert.False(machine.Pending.IsCancellationRequested);
            second.Open.SetResult(true);
            Frames(1);
            Assert.True(newer.IsCompleted);
            Assert.Same(second, machine.CurrentState);
            Assert.Null(machine.Pending);
        }

        [Fact]
        public void InspectorShowsStatesInPlayMode()
        {
            var machine = new GameObject("Machine").AddComponent<StateMachine>();
            var idle = new GameObject("Idle").AddComponent<Idle>();
            idle.transform.SetParent(machine.transform);
            machine.FirstState = idle;
            Play();
            Frames(2);

            // In play mode the inspector lists the first, last and current states, showing None
            // where there is no last state.
            Editor.CreateEditor(machine).OnInspectorGUI();
            Assert.Contains("First State: Idle", EditorHost.Screen);
            Assert.Contains("Last State: None", EditorHost.Screen);
            Assert.Contains("Current State: Idle", EditorHost.Screen);
        }
    }
}
