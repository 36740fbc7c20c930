using System;
using System.Reactive.Linq;
using UnityEngine;

namespace WelneLio
{
    public static class ObservableUnityExtensions
    {
        /// <summary>
        /// Passes only the first value in each Unity frame and drops the rest of that frame. The
        /// last frame seen is shared by every subscriber of the returned sequence.
        /// </summary>
        public static IObservable<T> ThrottleOnSameFrame<T>(this IObservable<T> x)
        {
            int lastInvokeFrame = int.MinValue;

            return Observable.Create<T>(y => x.Subscribe(arg =>
            {
                int frame = Time.frameCount;
                if (frame != lastInvokeFrame)
                {
                    y.OnNext(arg);
                    lastInvokeFrame = frame;
                }
            }));
        }
    }
}
