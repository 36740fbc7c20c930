/*
 * Tests the Unity audio sequencer and the awaiter for AudioSource, using silent WAV clips written
 * to disk for each test. Each sequencer test builds an AudioSequencerUnity over a playlist record
 * and plays frames. It then checks which clip the AudioSource found in the scene is playing, how
 * long playback took, and how cancellation ends it. The constructor creates the engine object and
 * a resource folder for the test, and Dispose destroys the object and deletes the folder
 * recursively, so no clip survives into another test.
 */
using UnityEngine;
using WelneLio;
using WelneLio.Audio;
using WelneLio.Audio.Unity;
using Xunit;
using Object = UnityEngine.Object;

public class AudioSequencerUnityTests : IDisposable
{
    /// <summary>
    /// Pairs a clip's resource key with the wait that comes before that clip plays; the sequencer
    /// reads it only through ITrack.
    /// </summary>
    record Track(string Name, TimeSpan Wait) : ITrack;

    record PlayList(string Category, IEnumerable<ITrack> Tracks) : IPlayList;

    // The clips are written under Resources/<folder>, removed with the engine's object after each test.
    readonly string _folder = Guid.NewGuid().ToString("N");
    readonly GameObject _engineObject = new("audio");
    readonly AudioEngineUnity _engine;

    public AudioSequencerUnityTests()
    {
        _engine = new AudioEngineUnity(_engineObject);
        Directory.CreateDirectory(Path.Combine("Resources", _folder));
    }

    public void Dispose()
    {
        Object.Destroy(_engineObject);
        Directory.Delete(Path.Combine("Resources", _folder), true);
    }

    /// <summary>
    /// Writes a silent 16-bit mono WAV file and returns its resource key.
    /// </summary>
    string Clip(string name, float seconds)
    {
        const int rate = 8000;
        // At 8000 samples a second and 2 bytes per 16-bit sample, 0.3 seconds gives 2400 samples,
        // or 4800 data bytes.
        var size = (int)(rate * seconds) * 2;
        var key = $"{_folder}/{name}";
        using var writer = new BinaryWriter(File.Create(Path.Combine("Resources", key + ".wav")));
        writer.Write("RIFF"u8);
        // The RIFF size counts everything after its own 8-byte header: 4 bytes for "WAVE", 24 for
        // the fmt chunk and 8 for the data header make 36. A 0.3 second clip therefore writes
        // 4836.
        writer.Write(36 + size);
        writer.Write("WAVEfmt "u8);
        // The fmt chunk is 16 bytes long, followed by format 1 (PCM) and 1 channel.
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(rate);
        // The byte rate is the sample rate times the 2-byte block align.
        writer.Write(rate * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8);
        writer.Write(size);
        // Zero bytes are silence in signed 16-bit PCM, so the clips only have to last the right
        // time.
        writer.Write(new byte[size]);
        return key;
    }

    /// <summary>
    /// Each call builds a new sequencer, so two calls with one category give two sequencers that
    /// run at once.
    /// </summary>
    Task Play(string category, CancellationToken ct, params Track[] tracks) =>
        new AudioSequencerUnity(_engine, new PlayList(category, tracks)).PlayAsync(ct);

    [Fact]
    public void APlayListPlaysItsTracksInOrderAfterTheirWaits()
    {
        var tracks = new[] { new Track(Clip("a", 0.3f), TimeSpan.Zero), new Track(Clip("b", 0.2f), TimeSpan.FromSeconds(0.1)) };
        var start = Time.time;
        var heard = "";
        Player.Enter();
        var play = Play("bgm", CancellationToken.None, tracks);
        // The cap of 100 samples stops the loop if the task never ends, so a hang shows up as a
        // failed pattern match.
        while (!play.IsCompleted && heard.Length < 100)
        {
            Player.Frame();
            var source = Object.FindObjectOfType<AudioSource>();
            // Records one character per frame: the playing clip's name, or a dash when there is no
            // source yet or it is silent.
            heard += source && source.isPlaying ? source.clip.name : "-";
        }
        Assert.True(play.IsCompletedSuccessfully);
        // The ranges assume about 60 frames a second. At that rate 0.3 s of a is 18 or 19 frames,
        // the 0.1 s wait is 6 to 9 dashes, and 0.2 s of b is 12 or 13 frames.
        Assert.Matches("^-*a{18,19}-{6,9}b{12,13}-*$", heard);
        // The clips and the wait add up to 0.6 s, with up to 0.15 s allowed for frame rounding.
        Assert.InRange(Time.time - start, 0.6f, 0.75f);
    }

    [Fact]
    public void ASecondSequencerOfTheCategoryGetsAnotherChannel()
    {
        Player.Enter();
        var first = Play("se", CancellationToken.None, new Track(Clip("a", 0.3f), TimeSpan.Zero));
        Frames.Play(6);
        var second = Play("se", CancellationToken.None, new Track(Clip("b", 0.3f), TimeSpan.Zero));
        // Both clips last 0.3 s, but b starts six frames after a, so b must still be running when
        // a's task ends.
        Frames.Run(() => first);
        Assert.False(second.IsCompleted);
        Assert.True(Frames.Run(() => second).IsCompletedSuccessfully);
    }

    [Fact]
    public void CancellingStopsTheSourceAndThePlayList()
    {
        var cts = new CancellationTokenSource();
        Player.Enter();
        var play = Play("bgm", cts.Token, new Track(Clip("a", 1f), TimeSpan.Zero));
        Frames.Play(10);
        var source = Object.FindObjectOfType<AudioSource>();
        Assert.True(source.isPlaying);
        cts.Cancel();
        // No frame passes between Cancel and this check, so the source has to stop during the
        // cancellation itself.
        Assert.False(source.isPlaying);
        Assert.True(Frames.Run(() => play).IsCanceled);
    }

    [Fact]
    public void AwaitingAnAudioSourceEndsWhenItStops()
    {
        // The source is added to the engine object directly, so awaiting an AudioSource is tested
        // without any sequencer.
        var source = _engineObject.AddComponent<AudioSource>();
        source.clip = (AudioClip)Resources.Load(Clip("a", 0.2f));
        var start = Time.time;
        Frames.Run(async () =>
        {
            source.Play();
            await source;
        });
        // The await ends once the 0.2 s clip stops, which allows up to 0.05 s of frame delay.
        Assert.InRange(Time.time - start, 0.2f, 0.25f);
    }
}
