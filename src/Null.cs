namespace WelneLio
{
    /// <summary>
    /// The value-less notification type: only null is ever sent.
    /// </summary>
    public sealed class Null
    {
        private Null()
        {
        }
    }
}
