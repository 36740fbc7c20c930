using System;
using System.Reactive.Linq;
using UnityEngine;

namespace WelneLio
{
    public static class ObservableUnityExtensions
    {
        /// <summary>
        /// Passes only the first value in each Unity frame and drops the rest of that frame. Each
        /// subscriber keeps its own last frame.
        /// </summary>
        public static IObservable<T> ThrottleOnSameFrame<T>(this IObservable<T> source)
        {
            return Observable.Create<T>(observer =>
            {
                int lastInvokeFrame = int.MinValue;

                return source.Subscribe(arg =>
                {
                    int frame = Time.frameCount;
                    if (frame != lastInvokeFrame)
                    {
                        observer.OnNext(arg);
                        lastInvokeFrame = frame;
                    }
                });
            });
        }
    }
}
