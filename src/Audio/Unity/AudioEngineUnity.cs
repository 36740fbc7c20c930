/*
 * Gives the Unity audio engine a channel pool on one GameObject and a resource loader, and pairs
 * each track with its loaded clip.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace WelneLio.Audio.Unity
{
    public class AudioEngineUnity : AudioEngine
    {
        public AudioEngineUnity(GameObject gameObject)
        {
            // Each new channel adds its AudioSource to this same GameObject.
            AudioChannels = new AudioChannelsUnity(gameObject);
            ResourceProvider = new ResourceProviderUnity();
        }

        public AudioChannelsUnity AudioChannels { get; }
        public ResourceProviderUnity ResourceProvider { get; }
    }

    public class ResourceProviderUnity
    {
        public async Task<T> LoadAsync<T>(string key) where T : Object
        {
            var request = await Resources.LoadAsync<T>(key);
            // The as cast gives null when no asset was found or the asset is not a T.
            return request.asset as T;
        }
    }

    public class AudioDataUnity : AudioData
    {
        public AudioDataUnity(ITrack track, AudioClip clip) : base(track)
        {
            Clip = clip;
        }

        public AudioClip Clip { get; }
    }
}
