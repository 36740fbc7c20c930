using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the engine stand-in's frames on the test's thread, which is the main thread.
/// </summary>
static class Frames
{
    /// <summary>
    /// Starts the job on the main thread, then plays frames, about a millisecond apart, until it has
    /// ended or maxFrames have passed.
    /// </summary>
    public static T Run<T>(Func<T> start, int maxFrames = 3000) where T : Task
    {
        Player.Enter();
        var task = start();
        for (var i = 0; !task.IsCompleted && i < maxFrames; i++)
        {
            Player.Frame();
            Thread.Sleep(1);
        }
        return task;
    }

    public static void Play(int frames)
    {
        for (var i = 0; i < frames; i++) Player.Frame();
    }
}
