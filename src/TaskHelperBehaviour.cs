using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio
{
    /// <summary>
    /// The one behaviour whose Update drives all of TaskHelper: the running updatables and the
    /// coroutines.
    /// </summary>
    public class TaskHelperBehaviour : SingletonBehaviour<TaskHelperBehaviour>
    {
        private readonly List<(IUpdatable Updatable, CancellationToken Ct, TaskCompletionSource<object> Completion)> _running =
            new List<(IUpdatable, CancellationToken, TaskCompletionSource<object>)>();

        /// <summary>
        /// Updates once a frame until disposed. Cancelling ct cancels the task and drops the
        /// updatable on the next frame.
        /// </summary>
        public Task Run(IUpdatable updatable, CancellationToken ct = default)
        {
            if (updatable.IsDisposed) return Task.CompletedTask;

            var completion = new TaskCompletionSource<object>();
            _running.Add((updatable, ct, completion));
            return completion.Task;
        }

        public Task WaitUntil(Func<bool> condition)
        {
            return Run(new Condition(condition));
        }

        /// <summary>
        /// Waits on frame time, Time.deltaTime summed.
        /// </summary>
        public ValueTask Delay(TimeSpan delay, CancellationToken ct = default)
        {
            float elapsed = 0;
            return new ValueTask(Run(new Condition(() => (elapsed += Time.deltaTime) >= delay.TotalSeconds), ct));
        }

        public Task StartCoroutineAsTask(IEnumerator routine, CancellationToken ct)
        {
            return StartCoroutineAsTask<object>(_ => routine, ct);
        }

        /// <summary>
        /// The task ends with the value that the routine last passed to its callback, faults with
        /// the exception a step throws, and is cancelled, the routine stopped, when ct is.
        /// </summary>
        public Task<T> StartCoroutineAsTask<T>(Func<Action<T>, IEnumerator> routine, CancellationToken ct)
        {
            var completion = new TaskCompletionSource<T>();
            T result = default;
            StartCoroutine(Drive(routine(value => result = value), ct, completion, () => result));
            return completion.Task;
        }

        /// <summary>
        /// The routine starts from the next Update; the task completes once it has started.
        /// </summary>
        public Task PostCoroutineAsync(IEnumerator routine)
        {
            return WaitUntil(() =>
            {
                StartCoroutine(routine);
                return true;
            });
        }

        private void Update()
        {
            // A copy, so that updatables may be added, disposed or cancelled from inside another's Update.
            foreach (var running in _running.ToArray())
            {
                if (!running.Ct.IsCancellationRequested && !running.Updatable.IsDisposed) running.Updatable.Update();

                if (running.Ct.IsCancellationRequested) running.Completion.TrySetCanceled(running.Ct);
                else if (running.Updatable.IsDisposed) running.Completion.TrySetResult(null);
                else continue;
                _running.Remove(running);
            }
        }

        private static IEnumerator Drive<T>(IEnumerator routine, CancellationToken ct, TaskCompletionSource<T> completion, Func<T> result)
        {
            while (true)
            {
                if (ct.IsCancellationRequested)
                {
                    completion.TrySetCanceled(ct);
                    yield break;
                }
                try
                {
                    if (!routine.MoveNext()) break;
                }
                catch (Exception e)
                {
                    completion.TrySetException(e);
                    yield break;
                }
                yield return routine.Current;
            }
            completion.TrySetResult(result());
        }

        private class Condition : IUpdatable
        {
            private readonly Func<bool> _condition;

            public Condition(Func<bool> condition)
            {
                _condition = condition;
            }

            public bool IsDisposed { get; private set; }

            public void Update()
            {
                IsDisposed = _condition();
            }
        }
    }
}
