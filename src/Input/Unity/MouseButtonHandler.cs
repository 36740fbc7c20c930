/*
 * Turns the release of a mouse button, given by Unity's button index, into an observable: each
 * Update call checks for a release this frame and emits on MouseUp if there are subscribers and
 * accepts returns true.
 */
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace WelneLio.Input.Unity
{
    /// <summary>
    /// マウスボタンのクリックを可能とするクラス
    /// </summary>
    public class MouseButtonHandler : IUpdatable, IDisposable
    {
        private readonly int _button;
        private readonly Subject<Null> _mouseUp = new Subject<Null>();
        private readonly Func<bool> _accepts;

        public IObservable<Null> MouseUp => _mouseUp;
        public bool IsDisposed { get; set; }

        public MouseButtonHandler(int button, Func<bool> accepts)
        {
            _button = button;
            _accepts = accepts;
        }

        /// <summary>
        /// Press時、外部に通知を行う
        /// </summary>
        public void Update()
        {
            if (UnityEngine.Input.GetMouseButtonUp(_button))
            {
                if (!_mouseUp.HasObservers) return;
                // A false result from accepts drops the click entirely; it is not queued for a
                // later frame.
                if (!_accepts()) return;
                _mouseUp.OnNext(null);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
