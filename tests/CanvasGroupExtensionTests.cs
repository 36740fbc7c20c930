/*
 * Tests the CanvasGroup fade and visibility extensions on a new group for each test. Alphas plays
 * frames until a fade ends and records the alpha after each one. The tests check the frame count
 * and a strictly falling sequence, the eased midpoint, and how zero duration, a null group,
 * cancellation and destruction end the task.
 */
using UnityEngine;
using WelneLio;
using Xunit;
using Object = UnityEngine.Object;

public class CanvasGroupExtensionTests
{
    readonly CanvasGroup _group = new GameObject("panel").AddComponent<CanvasGroup>();

    /// <summary>
    /// The alpha after each frame until the fade ends.
    /// </summary>
    List<float> Alphas(Task fade)
    {
        var alphas = new List<float>();
        // The cap of 100 frames ends the loop even if the fade never completes.
        while (!fade.IsCompleted && alphas.Count < 100)
        {
            Player.Frame();
            alphas.Add(_group.alpha);
        }
        return alphas;
    }

    [Fact]
    public void FadeAsyncLowersTheAlphaEachFrameToTheTarget()
    {
        var fade = _group.FadeAsync(0, 0.5f);
        var alphas = Alphas(fade);
        Assert.True(fade.IsCompletedSuccessfully);
        // At about 60 frames a second, 0.5 s takes 30 or 31 frames.
        Assert.InRange(alphas.Count, 30, 31);
        // Zip pairs each alpha with the one before it, and the starting alpha of 1 comes first.
        // Every frame, including the first, must therefore lower the alpha.
        Assert.All(alphas.Zip(alphas.Prepend(1)), pair => Assert.True(pair.First < pair.Second));
        Assert.Equal(0, alphas[^1]);
    }

    [Fact]
    public void AnEasingFunctionShapesTheFade()
    {
        var alphas = Alphas(_group.FadeAsync(0, 0.5f, progress => progress * progress));
        // Index 14 is the fifteenth frame, at progress 15/30 = 0.5. Squaring it gives 0.25, and a
        // quarter of the way from 1 to 0 is 0.75.
        Assert.Equal(0.75f, alphas[14], 0.01f);
    }

    [Fact]
    public void ZeroDurationSetsTheAlphaAndANullGroupIsCancelled()
    {
        Assert.True(_group.FadeAsync(0.5f, 0).IsCompletedSuccessfully);
        Assert.Equal(0.5f, _group.alpha);
        // No frame is played, yet the null group's task already holds a TaskCanceledException as
        // its inner exception.
        Assert.IsType<TaskCanceledException>(((CanvasGroup)null).FadeAsync(0, 1).Exception.InnerException);
    }

    [Fact]
    public void CancellingOrDestroyingTheGroupCancelsTheFade()
    {
        var cts = new CancellationTokenSource();
        var cancelled = _group.FadeAsync(0, 1, cts.Token);
        Frames.Play(10);
        var alpha = _group.alpha;
        cts.Cancel();
        Frames.Play(2);
        Assert.True(cancelled.IsCanceled);
        // Two frames after Cancel, the alpha has kept the value it had when the fade was
        // cancelled.
        Assert.Equal(alpha, _group.alpha);

        var destroyed = _group.FadeAsync(1, 1);
        Frames.Play(2);
        // Destroying the component partway through a fade must cancel the task, not leave it
        // pending.
        Object.Destroy(_group);
        Frames.Play(2);
        Assert.True(destroyed.IsCanceled);
    }

    [Fact]
    public void SetVisibleSetsTheAlphaAndRaycastBlocking()
    {
        _group.SetVisible(false);
        Assert.Equal((0f, false), (_group.alpha, _group.blocksRaycasts));
        _group.SetVisible(true);
        Assert.Equal((1f, true), (_group.alpha, _group.blocksRaycasts));
    }
}
