using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.Audio
{
    public interface IAudioChannel
    {
        Task Play(AudioData data, TimeSpan wait, CancellationToken ct);
    }

    /// <summary>
    /// The loaded data of a track.
    /// </summary>
    public class AudioData
    {
        public AudioData(ITrack track)
        {
            Track = track;
        }

        public ITrack Track { get; }
    }

    /// <summary>
    /// A channel and the task of what it plays.
    /// </summary>
    public class ChannelAndTask
    {
        public ChannelAndTask(IAudioChannel channel, Task task)
        {
            Channel = channel;
            Task = task;
        }

        public IAudioChannel Channel { get; }
        public Task Task { get; }
    }
}
