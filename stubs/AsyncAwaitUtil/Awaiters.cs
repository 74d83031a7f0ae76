// Replacement for the outside async/await helpers for Unity that the project awaits with (global namespace, as its
// callers use them without a using): Unity's yield instructions and async operations (whose await gives their
// result: the operation, the asset, the bundle) become awaitable by running them as a coroutine
// on a hidden runner, and the continuation resumes on the main thread during EngineHost.Frame.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

// A yield instruction that is over at the next frame's update.
public class WaitForUpdate : CustomYieldInstruction
{
    public override bool keepWaiting => false;
}

public static class Awaiters
{
    public static WaitForUpdate NextFrame => new WaitForUpdate();
}

public static class TaskExtensions
{
    // Fire and forget: an exception of the task is reported through Debug.LogException.
    public static async void WrapErrors(this Task task)
    {
        try { await task; }
        catch (Exception e) { Debug.LogException(e); }
    }
}

public static class IEnumeratorAwaitExtensions
{
    public static SimpleCoroutineAwaiter GetAwaiter(this WaitUntil instruction) => SimpleCoroutineAwaiter.Run(instruction);
    public static SimpleCoroutineAwaiter GetAwaiter(this WaitForSecondsRealtime instruction) => SimpleCoroutineAwaiter.Run(instruction);
    public static SimpleCoroutineAwaiter GetAwaiter(this WaitForUpdate instruction) => SimpleCoroutineAwaiter.Run(instruction);
    public static SimpleCoroutineAwaiter<AsyncOperation> GetAwaiter(this AsyncOperation instruction) => new SimpleCoroutineAwaiter<AsyncOperation>(instruction, () => instruction);
    public static SimpleCoroutineAwaiter<UnityEngine.Object> GetAwaiter(this AssetBundleRequest instruction) => new SimpleCoroutineAwaiter<UnityEngine.Object>(instruction, () => instruction.asset);
    public static SimpleCoroutineAwaiter<AssetBundle> GetAwaiter(this AssetBundleCreateRequest instruction) => new SimpleCoroutineAwaiter<AssetBundle>(instruction, () => instruction.assetBundle);
}

// Awaits an instruction, then gives its result.
public class SimpleCoroutineAwaiter<T> : INotifyCompletion
{
    readonly SimpleCoroutineAwaiter m_wait;
    readonly Func<T> m_result;

    internal SimpleCoroutineAwaiter(object instruction, Func<T> result)
    {
        m_wait = SimpleCoroutineAwaiter.Run(instruction);
        m_result = result;
    }

    public bool IsCompleted => m_wait.IsCompleted;
    public T GetResult() => m_result();
    public void OnCompleted(Action continuation) => m_wait.OnCompleted(continuation);
}

public class SimpleCoroutineAwaiter : INotifyCompletion
{
    Action m_continuation;

    public bool IsCompleted { get; private set; }

    public void GetResult() { }

    public void OnCompleted(Action continuation)
    {
        if (IsCompleted) continuation();
        else m_continuation = continuation;
    }

    internal static SimpleCoroutineAwaiter Run(object instruction)
    {
        var awaiter = new SimpleCoroutineAwaiter();
        SendOrPostCallback start = _ => AsyncCoroutineRunner.Instance.StartCoroutine(awaiter.Wait(instruction));
        if (Thread.CurrentThread.ManagedThreadId == Engine.MainThreadId) start(null);
        else Engine.MainContext.Post(start, null);
        return awaiter;
    }

    IEnumerator Wait(object instruction)
    {
        yield return instruction;
        IsCompleted = true;
        m_continuation?.Invoke();
    }
}

// The hidden object whose coroutines run the awaited instructions.
[ExecuteInEditMode]
public class AsyncCoroutineRunner : MonoBehaviour
{
    static AsyncCoroutineRunner s_instance;

    public static AsyncCoroutineRunner Instance
    {
        get
        {
            if (s_instance == null)
            {
                var go = new GameObject("AsyncCoroutineRunner") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<AsyncCoroutineRunner>();
            }
            return s_instance;
        }
    }
}
