/*
 * Immutable group of the Physiocal state, quality, interval and beat counters that NIBPMStatus
 * copies into its own properties. State and quality are plain ints here, and NIBPMStatus.ToString
 * casts them to enums for display.
 */
using System.Globalization;

namespace Jalmetor.NovaScope.Hardware.NIBPM;

public readonly struct PhysiocalStatus
{
    public PhysiocalStatus(
        int state,
        int quality,
        int interval,
        int beatsToNext,
        int beatsSincePrevious)
    {
        State = state;
        Quality = quality;
        Interval = interval;
        BeatsToNextPhysiocal = beatsToNext;
        BeatsSincePreviousPhysiocal = beatsSincePrevious;
    }

    public int State { get; }

    public int Quality { get; }

    public int Interval { get; }

    public int BeatsToNextPhysiocal { get; }

    public int BeatsSincePreviousPhysiocal { get; }

    /// <summary>
    /// The invariant culture keeps the numbers formatted the same on every locale.
    /// </summary>
    public override string ToString() =>
        string.Format(
            CultureInfo.InvariantCulture,
            "Physiocal status: {0}, quality: {1}, interval: {2}, next: {3}, previous: {4}",
            State,
            Quality,
            Interval,
            BeatsToNextPhysiocal,
            BeatsSincePreviousPhysiocal);
}
