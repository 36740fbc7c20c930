using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.Timeline
{
    /// <summary>
    /// Moves Value from From to To over Duration in frame time, run by TaskHelperBehaviour.
    /// </summary>
    public class FloatAnimation : IUpdatable
    {
        private readonly Subject<Null> _progressChanged = new Subject<Null>();
        private float _elapsed;

        public Duration Duration { get; set; }
        public float From { get; set; }
        public float To { get; set; }
        public EasingFunction EasingFunction { get; set; }
        public float Value { get; private set; }

        /// <summary>
        /// Notifies after each change of Value.
        /// </summary>
        public IObservable<Null> ProgressChanged => _progressChanged;
        public bool IsDisposed { get; private set; }

        public Task StartAsync(CancellationToken ct)
        {
            return SingletonBehaviour<TaskHelperBehaviour>.Instance.Run(this, ct);
        }

        /// <summary>
        /// The frame that reaches the duration sets Value to exactly To and ends the animation.
        /// </summary>
        public void Update()
        {
            _elapsed += Time.deltaTime;
            var progress = Duration.Milliseconds > 0 ? Math.Min(1f, _elapsed * 1000 / Duration.Milliseconds) : 1f;
            Value = progress < 1 ? From + (To - From) * (EasingFunction?.Invoke(progress) ?? progress) : To;
            IsDisposed = progress >= 1;
            _progressChanged.OnNext(null);
        }
    }
}
