/*
 * Turns the release of one key into an observable signal: each Update call checks whether the key
 * was released this frame and notifies KeyUp subscribers when any exist and the accepts predicate
 * returns true.
 */
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace WelneLio.Input.Unity
{
    /// <summary>
    /// キー入力(スペースキー等)を可能とするクラス
    /// </summary>
    public class KeyHandler : IUpdatable, IDisposable
    {
        private readonly KeyCode _code;
        private readonly Subject<Null> _keyUp = new Subject<Null>();
        private readonly Func<bool> _accepts;

        public IObservable<Null> KeyUp => _keyUp;
        public bool IsDisposed { get; set; }

        public KeyHandler(KeyCode code, Func<bool> accepts)
        {
            _code = code;
            _accepts = accepts;
        }

        /// <summary>
        /// Press時、外部に通知を行う
        /// </summary>
        public void Update()
        {
            // GetKeyUp fires on release, not press, so a held key signals once, when it is let go.
            if (UnityEngine.Input.GetKeyUp(_code))
            {
                if (!_keyUp.HasObservers) return;
                if (!_accepts()) return;
                _keyUp.OnNext(null);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
