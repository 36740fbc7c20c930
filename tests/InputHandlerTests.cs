/*
 * Runs the key, mouse button and game pad button handlers through one shared check. Check counts
 * how often the accept function is asked and how often the handler's observable notifies, and
 * Press queues an input and plays a frame.
 */
using UnityEngine;
using WelneLio;
using WelneLio.Input.Unity;
using Xunit;

public class InputHandlerTests
{
    /// <summary>
    /// Runs the handler with TaskHelper.Run: it notifies once per accepted input, asks nothing while
    /// nobody subscribes, and Run's task ends after Dispose.
    /// </summary>
    static void Check<THandler>(Func<Func<bool>, THandler> create, Func<THandler, IObservable<Null>> notifications, object input)
        where THandler : IUpdatable, IDisposable
    {
        var accepts = true;
        var asked = 0;
        var notified = 0;
        var handler = create(() => { asked++; return accepts; });
        Player.Enter();
        var run = TaskHelper.Run(handler);
        // This press comes before anything subscribes, so an asked count of 0 shows the handler
        // queries nothing while unobserved.
        Press(input);
        Assert.Equal(0, asked);
        using (notifications(handler).Subscribe(_ => notified++))
        {
            Press(input);
            Player.Frame();
            accepts = false;
            Press(input);
        }
        // Both presses made while subscribed ask the function, but the second is refused, so there
        // is only one notification.
        Assert.Equal((2, 1), (asked, notified));
        handler.Dispose();
        Player.Frame();
        // After Dispose, a single frame is enough for the task returned by TaskHelper.Run to
        // complete successfully.
        Assert.True(run.IsCompletedSuccessfully);
    }

    static void Press(object input)
    {
        Player.Next(input);
        Player.Frame();
    }

    [Fact]
    public void KeyHandlerNotifiesOnKeyUp() => Check(a => new KeyHandler(KeyCode.Space, a), h => h.KeyUp, KeyCode.Space);

    [Fact]
    public void MouseButtonHandlerNotifiesOnMouseUp() => Check(a => new MouseButtonHandler(1, a), h => h.MouseUp, 1);

    [Fact]
    public void GamePadButtonHandlerNotifiesOnButtonDown() => Check(a => new GamePadButtonHandler("Submit", a), h => h.ButtonDown, "Submit");
}
