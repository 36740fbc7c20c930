namespace WelneLio.Timeline
{
    /// <summary>
    /// Maps the animation's progress (0 to 1) to the eased progress. Null is linear.
    /// </summary>
    public delegate float EasingFunction(float progress);
}
