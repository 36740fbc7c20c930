/*
 * Wraps a named input-manager button as an observable: each Update call checks whether the button
 * went down this frame and, if there are subscribers and the accepts predicate allows it, pushes
 * one signal to ButtonDown subscribers.
 */
using System;
using System.Reactive.Subjects;
using UnityEngine;

namespace WelneLio.Input.Unity
{
    /// <summary>
    /// パッドボタンをクリック(ゲームパッドのDecide等)を可能とするクラス
    /// </summary>
    public class GamePadButtonHandler : IUpdatable, IDisposable
    {
        private readonly string _buttonName;
        private readonly Subject<Null> _buttonDown = new Subject<Null>();
        private readonly Func<bool> _accepts;

        public IObservable<Null> ButtonDown => _buttonDown;
        public bool IsDisposed { get; set; }

        public GamePadButtonHandler(string buttonName, Func<bool> accepts)
        {
            _buttonName = buttonName;
            _accepts = accepts;
        }

        /// <summary>
        /// Press時、外部に通知を行う
        /// </summary>
        public void Update()
        {
            if (UnityEngine.Input.GetButtonDown(_buttonName))
            {
                // The predicate runs only after a press that has subscribers, so it is not
                // evaluated on idle frames.
                if (!_buttonDown.HasObservers) return;
                if (!_accepts()) return;
                _buttonDown.OnNext(null);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
