using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.Audio.Unity
{
    /// <summary>
    /// The engine's channels, each with its own AudioSource on the engine's GameObject.
    /// </summary>
    public class AudioChannelsUnity
    {
        private readonly GameObject _gameObject;
        private readonly List<AudioChannelUnity> _channels = new List<AudioChannelUnity>();

        public AudioChannelsUnity(GameObject gameObject)
        {
            _gameObject = gameObject;
        }

        /// <summary>
        /// A channel of the category that is neither waiting nor playing, else a new one.
        /// </summary>
        public AudioChannelUnity GetBlankChannel(string category)
        {
            var channel = _channels.FirstOrDefault(c => c.Category == category && !c.IsBusy);
            if (channel == null)
            {
                channel = new AudioChannelUnity(category, _gameObject.AddComponent<AudioSource>());
                _channels.Add(channel);
            }
            return channel;
        }
    }

    public class AudioChannelUnity : IAudioChannel
    {
        private readonly AudioSource _source;

        public AudioChannelUnity(string category, AudioSource source)
        {
            Category = category;
            _source = source;
        }

        public string Category { get; }

        /// <summary>
        /// True from the start of the wait until the clip ends.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Cancelling ct stops the source and cancels the task.
        /// </summary>
        public async Task Play(AudioData data, TimeSpan wait, CancellationToken ct)
        {
            IsBusy = true;
            try
            {
                await TaskHelper.Delay(wait, ct);
                _source.clip = ((AudioDataUnity)data).Clip;
                _source.Play();
                using (ct.Register(_source.Stop))
                {
                    await _source;
                }
                ct.ThrowIfCancellationRequested();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
