/*
 * Turns Unity's frame-based waiting into tasks: frame counts, coroutines, AsyncOperation,
 * AudioSource, WWW and timed delays. Almost every wait runs on the single TaskHelperBehaviour
 * instance from SingletonBehaviour, which is created on first use. The coroutine overloads can
 * also take a GameObject. Its destruction cancels a token source that is passed on with the
 * coroutine, so the task ends when the object goes.
 */
using GeneratedCommon.Tasks;
using WelneLio.Updatables;
using System;
using System.Collections;
using System.Reactive;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UniRx.Triggers;

namespace WelneLio
{
    public static class TaskHelper
    {
        public static Task DelayFrame(int frame)
        {
            return DelayFrame(frame, CancellationToken.None);
        }

        public static async Task DelayFrame(int frame, CancellationToken ct)
        {
            // The frame count is handed to FrameCounter, and the helper instance runs it until the
            // returned task finishes.
            var updatable = new FrameCounter(frame);
            await SingletonBehaviour<TaskHelperBehaviour>.Instance.Run(updatable, ct);
        }

        public static Task StartTask(
            this MonoBehaviour obj,
            IEnumerator iterator)
        {
            // The routine runs on the helper instance, not on obj, and stops at the first step
            // after obj is destroyed.
            return StartCoroutine(iterator.TakeUntilDestroyed(obj));
        }

        /// <summary>
        /// The routine's steps while the behaviour lives; it ends at the first step after the
        /// behaviour is destroyed.
        /// </summary>
        public static IEnumerator TakeUntilDestroyed(this IEnumerator routine, MonoBehaviour behaviour)
        {
            // The check comes before MoveNext, so no step of the routine runs once the behaviour
            // is gone.
            while (behaviour != null && routine.MoveNext())
            {
                yield return routine.Current;
            }
        }

        public static Task Run(IUpdatable updatable)
        {
            return SingletonBehaviour<TaskHelperBehaviour>.Instance.Run(updatable);
        }

        public static async Task<T> ToTask<T>(this T op)
            where T : AsyncOperation
        {
            // A finished operation returns at once, without starting a coroutine.
            if (op.isDone) return op;

            var tcs = new TaskCompletionSource<T>();

            // The iterator sets the result only after the operation reports done. The second await
            // then hands back that same operation.
            await SingletonBehaviour<TaskHelperBehaviour>.Instance
                .PostCoroutineAsync(ToTaskIterator(op, () => tcs.TrySetResult(op)));

            return await tcs.Task;
        }

        private static IEnumerator ToTaskIterator(AsyncOperation op,
                                                  Action callback)
        {
            // timeoutCount counts frames in a row where progress has not changed. Because progress
            // starts at 0, an operation that sits at 0 counts from its first frame.
            float progress = 0;
            int timeoutCount = 0;
            while (!op.isDone)
            {
                if (progress == op.progress)
                {
                    timeoutCount++;

                    // On the 31st unchanged frame, for example progress stuck at 0.9, the stall is
                    // logged, a resource named "Dummy" is loaded, and counting starts again from
                    // 0.
                    if (timeoutCount > 30)
                    {
                        timeoutCount = 0;
                        Debug.Log("AsyncOperation Try Force Restart");
                        DummyLoad();
                    }
                }
                else
                {
                    progress = op.progress;
                    timeoutCount = 0;
                }
                yield return null;
            }
            callback();
        }

        private static void DummyLoad()
        {
            Resources.Load("Dummy");
        }

        /// <summary>
        /// Lets code await an AsyncOperation directly, through ToTask.
        /// </summary>
        public static TaskAwaiter<T> GetAwaiter<T>(this T op)
            where T : AsyncOperation =>
            op.ToTask().GetAwaiter();

        public static Task ToTask(this AudioSource source)
        {
            // Completes once the source has been destroyed or is no longer playing.
            return SingletonBehaviour<TaskHelperBehaviour>.Instance
                .WaitUntil(() => source == null || !source.isPlaying);
        }

        public static TaskAwaiter GetAwaiter(this AudioSource source) =>
            source.ToTask().GetAwaiter();

        public static Task ToTask(this WWW www)
        {
            return SingletonBehaviour<TaskHelperBehaviour>.Instance
                .WaitUntil(() => www.isDone);
        }

        public static TaskAwaiter GetAwaiter(this WWW www) =>
            www.ToTask().GetAwaiter();

        public static Task StartCoroutine(this IEnumerator coroutine, GameObject checkObject = null)
        {
            return StartCoroutine(coroutine, CancellationToken.None, checkObject);
        }

        public static async Task StartCoroutine(
            IEnumerator coroutine,
            CancellationToken ct,
            GameObject checkObject = null)
        {
            // Without a check object, the caller's token goes straight to the coroutine.
            if (checkObject == null)
            {
                await SingletonBehaviour<TaskHelperBehaviour>.Instance.StartCoroutineAsTask(coroutine, ct);
            }
            else
            {
                var cts = ct.ToCancellationTokenSourceOneWay();

                // Destroying the check object cancels cts, which is the token the coroutine runs
                // with.
                var disposable = checkObject.OnDestroyAsObservable()
                    .Subscribe(_ => cts.Cancel());
                try
                {
                    await SingletonBehaviour<TaskHelperBehaviour>.Instance.StartCoroutineAsTask(coroutine, cts.Token);
                }
                finally
                {
                    // On every exit path, including failure and cancellation, the destroy
                    // subscription is dropped and the source is cancelled.
                    disposable.Dispose();
                    cts.Cancel();
                }
            }
        }

        public static Task<T> StartCoroutine<T>(
            Func<Action<T>, IEnumerator> coroutine,
            GameObject checkObject = null)
        {
            return StartCoroutine(coroutine, CancellationToken.None, checkObject);
        }

        /// <summary>
        /// The factory is given an Action&lt;T&gt;, and the task's value comes from the helper's
        /// StartCoroutineAsTask&lt;T&gt;.
        /// </summary>
        public static async Task<T> StartCoroutine<T>(
            Func<Action<T>, IEnumerator> coroutine,
            CancellationToken ct,
            GameObject checkObject = null)
        {
            if (checkObject == null)
            {
                return await SingletonBehaviour<TaskHelperBehaviour>.Instance.StartCoroutineAsTask<T>(coroutine, ct);
            }
            else
            {
                var cts = ct.ToCancellationTokenSourceOneWay();

                var disposable = checkObject.OnDestroyAsObservable()
                    .Subscribe(_ => cts.Cancel());
                try
                {
                    return await SingletonBehaviour<TaskHelperBehaviour>.Instance.StartCoroutineAsTask<T>(coroutine, cts.Token);
                }
                finally
                {
                    disposable.Dispose();
                    cts.Cancel();
                }
            }
        }

        public static Task Delay(float second, Behaviour behaviour)
        {
            return Delay(second, behaviour, CancellationToken.None);
        }

        public static Task Delay(float second, Behaviour behaviour, CancellationToken ct)
        {
            // The end is fixed against game time at the call. For example, Time.time 10 with
            // second 2 gives an end time of 12.
            float endTime = Time.time + second;
            var tcs = new TaskCompletionSource<object>();

            // A token already cancelled, or a destroyed behaviour, cancels the task before any
            // coroutine starts.
            if (ct.IsCancellationRequested || behaviour == null)
            {
                tcs.SetCanceled();
            }
            else if (!behaviour.gameObject.activeInHierarchy)
            {
                // An inactive object completes at once without waiting.
                tcs.SetResult(null);
            }
            else
            {
                // The iterator runs on the helper instance without the token, so it checks the
                // token and the behaviour itself every frame.
                StartCoroutine(DelayIterator(endTime, behaviour, ct))
                    .ContinueWith(t =>
                    {
                        // A fault is passed on first. Otherwise cancellation or a destroyed
                        // behaviour cancels the task, and any other case succeeds.
                        if (t.Exception != null) tcs.SetException(t.Exception);
                        else if (ct.IsCancellationRequested || behaviour == null) tcs.SetCanceled();
                        else if (behaviour != null) tcs.SetResult(null);
                    }, TaskContinuationOptions.ExecuteSynchronously);
            }

            return tcs.Task;
        }

        public static ValueTask Delay(TimeSpan delay)
        {
            return SingletonBehaviour<TaskHelperBehaviour>.Instance.Delay(delay);
        }

        public static ValueTask Delay(TimeSpan delay, CancellationToken ct)
        {
            return SingletonBehaviour<TaskHelperBehaviour>.Instance.Delay(delay, ct);
        }

        public static ValueTask Delay(int delayMilliseconds)
        {
            // Milliseconds become a TimeSpan, so 1500 gives 1.5 seconds.
            return Delay(TimeSpan.FromMilliseconds(delayMilliseconds));
        }

        public static ValueTask Delay(int delayMilliseconds, CancellationToken ct)
        {
            return Delay(TimeSpan.FromMilliseconds(delayMilliseconds), ct);
        }

        static IEnumerator DelayIterator(float endTime, Behaviour behaviour, CancellationToken ct)
        {
            // The loop yields one frame at a time until the end time passes, the token is
            // cancelled or the behaviour is destroyed.
            while (Time.time < endTime && !ct.IsCancellationRequested && behaviour != null)
            {
                yield return null;
            }
        }

        public static async Task DisposeOn(this IDisposable disposable, Task task)
        {
            // The object is disposed once the task ends, even when it faults or is cancelled.
            using (disposable)
            {
                await task;
            }
        }

        public static async Task<TResult> DisposeOn<TResult>(this IDisposable disposable, Task<TResult> task)
        {
            using (disposable)
            {
                return await task;
            }
        }

        public static async Task OnNextFrame(Action action)
        {
            // Waits one frame first, and any exception from the action ends up in the returned
            // task.
            await DelayFrame(1);
            action();
        }

        public static async Task OnNextFrame(Func<Task> action)
        {
            await DelayFrame(1);
            await action();
        }

        public static async Task<TResult> OnNextFrame<TResult>(Func<Task<TResult>> action)
        {
            await DelayFrame(1);
            return await action();
        }
    }
}
