namespace Jalmetor.Algorithms.AT
{
    /// <summary>
    /// The range a periodogram is taken over: a moving window of a spectrogram, or a whole time range
    /// </summary>
    public enum SpecatrogramRangeType
    {
        MovingWindow = 0,

        TimeRange = 1
    }
}
