// A plain stand-in for the Unity engine's resources, not Unity's code: assets are files in the
// Resources folder of the current directory, and an AudioClip is a WAV file there.
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Done on the frame after it starts, never at once.
    /// </summary>
    public class AsyncOperation
    {
        private readonly int _doneFrame = Time.frameCount + 1;

        public bool isDone => Time.frameCount >= _doneFrame;

        public float progress => isDone ? 1 : 0;
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
        }

        public Object asset { get; }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads "Resources/&lt;path&gt;.wav" as an AudioClip, its length read from the WAV header;
        /// a missing file gives null.
        /// </summary>
        public static Object Load(string path)
        {
            var file = Path.Combine("Resources", path + ".wav");
            if (!File.Exists(file)) return null;

            using (var reader = new BinaryReader(File.OpenRead(file)))
            {
                // The chunks follow "RIFF", the file size and "WAVE".
                reader.BaseStream.Position = 12;
                var byteRate = 0;
                while (true)
                {
                    var id = new string(reader.ReadChars(4));
                    var size = reader.ReadInt32();
                    var next = reader.BaseStream.Position + size;
                    if (id == "data") return new AudioClip(Path.GetFileName(path), (float)size / byteRate);
                    if (id == "fmt ")
                    {
                        // Format, channels and sample rate come before the byte rate.
                        reader.BaseStream.Position += 8;
                        byteRate = reader.ReadInt32();
                    }
                    reader.BaseStream.Position = next;
                }
            }
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load(path) as T);
    }
}
