/*
 * Tests TaskHelper's frame-based tasks, its bridge from coroutines, its delays, the awaiter for
 * Unity async operations, the SingletonBehaviour base and the same-frame throttle. Most tests
 * start their work through Frames.Run, so it begins on the test thread, and then play frames until
 * the task ends. They then check the task's final state and how many frames or seconds it took.
 * Owner only supplies a component to attach work to, while Probe counts its awakes and throws from
 * its awake hook.
 */
using System.Collections;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using UnityEngine;
using WelneLio;
using Xunit;
using Object = UnityEngine.Object;

public class TaskHelperTests
{
    public class Owner : MonoBehaviour
    {
    }

    public class Probe : SingletonBehaviour<Probe>
    {
        /// <summary>
        /// Static, so the count covers every Probe created in the process, including the second one
        /// the singleton test adds.
        /// </summary>
        public static int Awakened;

        protected override void AwakeInternal()
        {
            Awakened++;
            throw new InvalidOperationException("from AwakeInternal");
        }
    }

    /// <summary>
    /// Yields once per step and reports step i only after resuming, so count steps need count
    /// resumes, and stepped sees 1 through count.
    /// </summary>
    static IEnumerator Steps(int count, Action<int> stepped = null)
    {
        for (var i = 1; i <= count; i++)
        {
            yield return null;
            stepped?.Invoke(i);
        }
    }

    static IEnumerator Throws()
    {
        yield return null;
        // Throws on the second resume, one frame after starting.
        throw new InvalidOperationException("step");
    }

    [Fact]
    public void DelayFrameEndsAfterItsFrames()
    {
        Player.Enter();
        // A delay of zero frames is already complete before any frame is played.
        Assert.True(TaskHelper.DelayFrame(0).IsCompleted);
        var delay = TaskHelper.DelayFrame(3);
        Frames.Play(2);
        Assert.False(delay.IsCompleted);
        // The delay of 3 frames is still pending after two frames and completes on the third.
        Frames.Play(1);
        Assert.True(delay.IsCompletedSuccessfully);
    }

    [Fact]
    public void OnNextFrameRunsTheActionOnTheNextFrame()
    {
        var start = Time.frameCount;
        var ranOn = 0;
        Frames.Run(() => TaskHelper.OnNextFrame(() => ranOn = Time.frameCount));
        // The action must run on exactly the frame after the one the job started on.
        Assert.Equal(start + 1, ranOn);
    }

    [Fact]
    public void StartCoroutineRunsToTheEndAndReturnsTheResult()
    {
        var steps = 0;
        Assert.True(Frames.Run(() => TaskHelper.StartCoroutine(Steps(3, i => steps = i))).IsCompletedSuccessfully);
        Assert.Equal(3, steps);
        // The generic overload hands the coroutine factory a setter. Steps calls it with 1, 2 and
        // 3, so the last value, 3, becomes the Result.
        Assert.Equal(3, Frames.Run(() => TaskHelper.StartCoroutine<int>(set => Steps(3, set))).Result);
    }

    [Fact]
    public void StartCoroutineFaultsWithTheExceptionOfAStep()
    {
        var task = Frames.Run(() => TaskHelper.StartCoroutine(Throws()));
        Assert.Equal("step", Assert.IsType<InvalidOperationException>(task.Exception.InnerException).Message);
    }

    [Fact]
    public void StartCoroutineIsCancelledByItsTokenOrByDestroyingItsCheckObject()
    {
        var cts = new CancellationTokenSource();
        // Cancelling at step 2 of 100 ends the task as Canceled rather than faulted. Destroying
        // the check object at step 2 does the same in the second call.
        var cancelled = Frames.Run(() => TaskHelper.StartCoroutine(Steps(100, i => { if (i == 2) cts.Cancel(); }), cts.Token));
        var check = new GameObject("check");
        var destroyed = Frames.Run(() => TaskHelper.StartCoroutine<int>(set => Steps(100, i => { if (i == 2) Object.Destroy(check); }), check));
        Assert.True(cancelled.IsCanceled);
        Assert.True(destroyed.IsCanceled);
    }

    [Fact]
    public void StartTaskEndsWhenItsBehaviourIsDestroyed()
    {
        var owner = new GameObject("owner").AddComponent<Owner>();
        var steps = 0;
        var task = Frames.Run(() => owner.StartTask(Steps(100, i => { steps = i; if (i == 2) Object.Destroy(owner.gameObject); })));
        // Destroying the owner's GameObject ends StartTask successfully rather than cancelled, and
        // no step runs after the second.
        Assert.True(task.IsCompletedSuccessfully);
        Assert.Equal(2, steps);
    }

    [Fact]
    public void DisposeOnDisposesAfterTheTaskAlsoWhenItFaults()
    {
        var disposed = 0;
        Player.Enter();
        var done = Disposable.Create(() => disposed++).DisposeOn(TaskHelper.DelayFrame(1));
        // Nothing is disposed before the one-frame delay has ended.
        Assert.Equal(0, disposed);
        var faulted = Frames.Run(() => Disposable.Create(() => disposed++).DisposeOn(TaskHelper.StartCoroutine(Throws())));
        Assert.True(done.IsCompletedSuccessfully);
        Assert.True(faulted.IsFaulted);
        // Both disposables ran: one after a successful task and one after a faulted task, whose
        // fault the returned task keeps.
        Assert.Equal(2, disposed);
    }

    [Fact]
    public void DelayOfABehaviourEndsOnceTimePassesTheEnd()
    {
        var owner = new GameObject("delay").AddComponent<Owner>();
        var end = Time.time + 0.25f;
        Assert.True(Frames.Run(() => TaskHelper.Delay(0.25f, owner)).IsCompletedSuccessfully);
        // The delay ends on the first frame whose time reaches the end, within 0.02 s.
        Assert.InRange(Time.time, end, end + 0.02f);
        // A null owner or a token that is already cancelled gives a cancelled task at once.
        Assert.True(TaskHelper.Delay(1f, null).IsCanceled);
        Assert.True(TaskHelper.Delay(1f, owner, new CancellationToken(true)).IsCanceled);
        owner.gameObject.SetActive(false);
        // An inactive owner gives a task that completes at once, without waiting a second.
        Assert.True(TaskHelper.Delay(1f, owner).IsCompletedSuccessfully);
    }

    [Fact]
    public void DelayWaitsFrameTimeUntilCancelled()
    {
        var start = Time.time;
        Assert.True(Frames.Run(() => TaskHelper.Delay(250).AsTask()).IsCompletedSuccessfully);
        // 250 ms of frame time must pass, with up to 20 ms of overshoot.
        Assert.InRange(Time.time - start, 0.249f, 0.27f);
        var cts = new CancellationTokenSource();
        // Only 5 frames are played, so the 10 s delay is still pending when Cancel is called; one
        // more frame then ends it as Canceled.
        var cancelled = Frames.Run(() => TaskHelper.Delay(TimeSpan.FromSeconds(10), cts.Token).AsTask(), 5);
        cts.Cancel();
        Frames.Play(1);
        Assert.True(cancelled.IsCanceled);
    }

    [Fact]
    public void AwaitingAnAsyncOperationEndsWhenItIsDone()
    {
        var request = Frames.Run(async () => await Resources.LoadAsync<AudioClip>("Missing")).Result;
        Assert.True(request.isDone);
        // A resource that does not exist still gives a finished request, with a null asset.
        Assert.Null(request.asset);
    }

    [Fact]
    public void SingletonKeepsOneInstanceAndReportsItsAwakeErrors()
    {
        var error = new StringWriter();
        var standardError = Console.Error;
        // Standard error is redirected to capture the report of the awake exception, and finally
        // restores it even if an assert fails.
        Console.SetError(error);
        try
        {
            var instance = Probe.Instance;
            Assert.Same(instance, Probe.Instance);
            // Instance creates its own GameObject, named after the type plus " Singleton".
            Assert.Equal("Probe Singleton", instance.gameObject.name);
            // A second Probe added by hand is disabled, so only one instance stays active.
            Assert.False(new GameObject("second").AddComponent<Probe>().enabled);
        }
        finally
        {
            Console.SetError(standardError);
        }
        Assert.Equal(1, Probe.Awakened);
        // The exception thrown from AwakeInternal did not escape Instance; it was written to
        // standard error.
        Assert.Contains("from AwakeInternal", error.ToString());
    }

    [Fact]
    public void ThrottleOnSameFramePassesTheFirstValueOfEachFrame()
    {
        var values = new Subject<int>();
        var passed = new List<int>();
        values.ThrottleOnSameFrame().Subscribe(passed.Add);
        values.OnNext(1);
        values.OnNext(2);
        Player.Frame();
        values.OnNext(3);
        // 2 arrives in the same frame as 1 and is dropped, while 3 passes because a frame has been
        // played since.
        Assert.Equal(new[] { 1, 3 }, passed);
    }
}
