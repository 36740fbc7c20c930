// A plain stand-in for the Unity engine's audio, not Unity's code: nothing is heard, but a
// source plays for its clip's length in frame time.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        private float _endTime;

        public AudioClip clip { get; set; }

        public bool isPlaying => Time.time < _endTime;

        /// <summary>
        /// Without a clip it plays nothing.
        /// </summary>
        public void Play() => _endTime = clip ? Time.time + clip.length : 0;

        public void Stop() => _endTime = 0;
    }
}
