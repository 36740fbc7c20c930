/*
 * Supplies the Unity-specific load and play steps for the base sequencer. A track's clip is loaded
 * by name through the engine's resource provider and wrapped as AudioDataUnity. Playback takes a
 * blank channel for the playlist's category.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.Audio.Unity
{
    public class AudioSequencerUnity : AudioSequencer
    {
        /// <summary>
        /// The cast holds because the constructor only accepts an AudioEngineUnity.
        /// </summary>
        AudioEngineUnity _audioEngine => (AudioEngineUnity)AudioEngine;

        public AudioSequencerUnity(AudioEngineUnity engine, IPlayList playList) : base(engine, playList) { }

        protected override async Task<AudioData> LoadData(ITrack track)
        {
            var clip = await LoadAudioClip(track);
            return new AudioDataUnity(track, clip);
        }

        protected override ChannelAndTask PlayChannel(AudioData data, TimeSpan wait, CancellationToken ct)
        {
            var channel = _audioEngine.AudioChannels.GetBlankChannel(PlayList.Category);
            // The channel is returned with its play task so the caller can track both.
            return new ChannelAndTask(channel, channel.Play(data, wait, ct));
        }

        Task<AudioClip> LoadAudioClip(ITrack track) => _audioEngine.ResourceProvider.LoadAsync<AudioClip>(track.Name);

    }
}
