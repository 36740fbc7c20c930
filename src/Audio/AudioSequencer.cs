using System;
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.Audio
{
    /// <summary>
    /// The base of the audio engines that a sequencer plays through.
    /// </summary>
    public abstract class AudioEngine
    {
    }

    /// <summary>
    /// Plays a playlist's tracks one after another on its engine's channels.
    /// </summary>
    public abstract class AudioSequencer
    {
        protected AudioSequencer(AudioEngine engine, IPlayList playList)
        {
            AudioEngine = engine;
            PlayList = playList;
        }

        public AudioEngine AudioEngine { get; }
        public IPlayList PlayList { get; }

        /// <summary>
        /// Loads each track, plays it on a channel after its Wait and waits for its end before the
        /// next. Cancelling ct stops the track that plays.
        /// </summary>
        public async Task PlayAsync(CancellationToken ct)
        {
            foreach (var track in PlayList.Tracks)
            {
                var data = await LoadData(track);
                await PlayChannel(data, track.Wait, ct).Task;
            }
        }

        protected abstract Task<AudioData> LoadData(ITrack track);

        protected abstract ChannelAndTask PlayChannel(AudioData data, TimeSpan wait, CancellationToken ct);
    }
}
