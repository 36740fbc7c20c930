// A stand-in for UniRx's triggers, not UniRx's code: only OnDestroyAsObservable.
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        /// <summary>
        /// Emits once and completes when the object is destroyed.
        /// </summary>
        public static IObservable<Unit> OnDestroyAsObservable(this GameObject gameObject)
        {
            var trigger = gameObject.Components.OfType<ObservableDestroyTrigger>().FirstOrDefault()
                ?? gameObject.AddComponent<ObservableDestroyTrigger>();
            return trigger.Destroyed;
        }

        private class ObservableDestroyTrigger : MonoBehaviour
        {
            public readonly AsyncSubject<Unit> Destroyed = new AsyncSubject<Unit>();

            private void OnDestroy()
            {
                Destroyed.OnNext(Unit.Default);
                Destroyed.OnCompleted();
            }
        }
    }
}
