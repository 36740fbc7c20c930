/*
 * Extension methods that drive a CanvasGroup's alpha. FadeAsync tweens it from its current value
 * to a target over a time in seconds, using a FloatAnimation whose progress events write each
 * value into the group. SetVisible sets alpha and raycast blocking at once.
 */
using GeneratedCommon.Tasks;
using WelneLio.Timeline;
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio
{
    public static class CanvasGroupExtension
    {
        public static Task FadeAsync(this CanvasGroup canvasGroup, float alpha, float duration, EasingFunction easingFunction = default)
        {
            return FadeAsync(canvasGroup, alpha, duration, CancellationToken.None, easingFunction);
        }

        public static Task FadeAsync(this CanvasGroup canvasGroup, float alpha, float duration, CancellationToken ct, EasingFunction easingFunction = default)
        {
            // A missing group gives a task that fails with TaskCanceledException.
            if (canvasGroup == null) return Task.FromException(new TaskCanceledException());
            if (duration == 0)
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = alpha;
                }
                return Task.CompletedTask;
            }

            // Seconds become whole milliseconds by truncation, so 0.25 gives 250.
            var anim = new FloatAnimation
            {
                Duration = new Duration((int)(duration * 1000)),
                From = canvasGroup.alpha,
                To = alpha,
                EasingFunction = easingFunction
            };

            var cts = ct.ToCancellationTokenSourceOneWay();

            // Each progress step copies the animated value into alpha. Once the group is
            // destroyed, it cancels the source instead, which stops the animation.
            anim.ProgressChanged.Subscribe(_ =>
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = anim.Value;
                }
                else
                {
                    cts.Cancel();
                }
            });

            var task = anim.StartAsync(cts.Token);
            // The source is cancelled and disposed once the animation ends, whatever the outcome.
            TaskApplicationExtensions.FireAndForget(task.ContinueWith(_ => { cts.Cancel(); cts.Dispose(); }, TaskContinuationOptions.ExecuteSynchronously));

            return task;
        }

        public static void SetVisible(this CanvasGroup canvasGroup, bool isVisible)
        {
            int alphaTo = isVisible ? 1 : 0;
            // Alpha becomes exactly 1 or 0, and each property is written only when it differs.
            if (canvasGroup.alpha != alphaTo) canvasGroup.alpha = alphaTo;
            if (canvasGroup.blocksRaycasts != isVisible) canvasGroup.blocksRaycasts = isVisible;
        }
    }
}
