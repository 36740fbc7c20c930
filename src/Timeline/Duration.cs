namespace WelneLio.Timeline
{
    /// <summary>
    /// A span of whole milliseconds.
    /// </summary>
    public struct Duration
    {
        public Duration(int milliseconds)
        {
            Milliseconds = milliseconds;
        }

        public int Milliseconds { get; }
    }
}
