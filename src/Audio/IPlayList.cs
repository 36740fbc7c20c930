using System;
using System.Collections.Generic;

namespace WelneLio.Audio
{
    public interface ITrack
    {
        /// <summary>
        /// The resource key of the track's clip.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The silence before the track plays.
        /// </summary>
        TimeSpan Wait { get; }
    }

    public interface IPlayList
    {
        /// <summary>
        /// Names the group of channels that the playlist plays on.
        /// </summary>
        string Category { get; }

        IEnumerable<ITrack> Tracks { get; }
    }
}
