// The host's part, and no more: Unity's player loop (the engine stand-in's frames, about 60 a
// second) and the keyboard (standard input; the line "space" releases the Space key).
using System.Collections.Concurrent;
using UnityEngine;
using WelneLio;
using WelneLio.Audio;
using WelneLio.Audio.Unity;
using WelneLio.Input.Unity;

// The clips are copied beside the program, into its Resources folder.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

Player.Enter();
var space = new TaskCompletionSource();
var run = RunAsync();
while (!run.IsCompleted)
{
    if (lines.IsCompleted && !space.Task.IsCompleted)
    {
        Console.WriteLine("Standard input ended before any Space.");
        return;
    }
    while (lines.TryTake(out var line))
    {
        if (line == "space") Player.Next(KeyCode.Space);
    }
    Player.Frame();
    Thread.Sleep(16);
}
run.GetAwaiter().GetResult();

async Task RunAsync()
{
    var keys = new KeyHandler(KeyCode.Space, () => true);
    using (keys.KeyUp.Subscribe(_ => space.TrySetResult()))
    {
        _ = TaskHelper.Run(keys);
        await space.Task;
        keys.Dispose();
    }

    var panel = new GameObject("Panel").AddComponent<CanvasGroup>();
    var fade = panel.FadeAsync(0, 0.5f);
    while (!fade.IsCompleted)
    {
        await TaskHelper.DelayFrame(1);
        Console.WriteLine($"alpha {panel.alpha:0.00}");
    }
    await fade;

    var playList = new PlayList("bgm", new[] { new Track("Track1", TimeSpan.Zero), new Track("Track2", TimeSpan.Zero) });
    var start = Time.time;
    await new AudioSequencerUnity(new AudioEngineUnity(new GameObject("Audio")), playList).PlayAsync(CancellationToken.None);
    Console.WriteLine($"The playlist took {Time.time - start:0.00} s of frame time.");
}

record Track(string Name, TimeSpan Wait) : ITrack;

record PlayList(string Category, IEnumerable<ITrack> Tracks) : IPlayList;
