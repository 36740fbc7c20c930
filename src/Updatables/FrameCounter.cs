namespace WelneLio.Updatables
{
    /// <summary>
    /// Disposed once it has been updated the given number of frames, so 0 is disposed at once.
    /// </summary>
    public class FrameCounter : IUpdatable
    {
        private int _remaining;

        public FrameCounter(int frame)
        {
            _remaining = frame;
        }

        public bool IsDisposed => _remaining <= 0;

        public void Update()
        {
            _remaining--;
        }
    }
}
