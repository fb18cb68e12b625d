/*
 * Immutable snapshot of cuff usage, the current and requested cuff, and the milliseconds until the
 * next switch and the next retry. NIBPMStatus builds its cuff properties from this value and
 * creates a new one when it is copied.
 */
using System;
using System.Globalization;

using Jalmetor.NovaScope.General.Enums;

namespace Jalmetor.NovaScope.Hardware.NIBPM;

public readonly struct CuffStatus : IEquatable<CuffStatus>
{
    public CuffStatus(
        ECuffUsage cuffUsage,
        ECuff currentCuff,
        ECuff requestedCuff,
        long nextSwitchMilliseconds,
        long nextRetryMilliseconds)
    {
        CuffUsage = cuffUsage;
        CurrentCuff = currentCuff;
        RequestedCuff = requestedCuff;
        NextSwitchMilliseconds = nextSwitchMilliseconds;
        NextRetryMilliseconds = nextRetryMilliseconds;
    }

    public ECuffUsage CuffUsage { get; }

    public ECuff CurrentCuff { get; }

    public ECuff RequestedCuff { get; }

    public long NextSwitchMilliseconds { get; }

    public long NextRetryMilliseconds { get; }

    /// <summary>
    /// The invariant culture keeps the text identical on every locale, so log lines compare
    /// directly.
    /// </summary>
    public override string ToString()  =>
        string.Format(
            CultureInfo.InvariantCulture,
            "Cuff usage: {0}, current: {1}, requested: {2}, next switch: {3}, next retry: {4}",
            CuffUsage,
            CurrentCuff,
            RequestedCuff,
            NextSwitchMilliseconds,
            NextRetryMilliseconds);

    /// <summary>
    /// Two values are equal only when all five fields match, including both millisecond counts, so
    /// two snapshots taken a moment apart are usually unequal.
    /// </summary>
    public bool Equals(CuffStatus other) =>
        this.CuffUsage == other.CuffUsage &&
        this.CurrentCuff == other.CurrentCuff &&
        this.RequestedCuff == other.RequestedCuff &&
        this.NextSwitchMilliseconds == other.NextSwitchMilliseconds &&
        this.NextRetryMilliseconds == other.NextRetryMilliseconds;
}
