/*
 * Holds one signal's scaling and limits and buffers its timestamped samples between producer and
 * consumer threads. The constructor finds the signal's XML entry in the factory signal settings by
 * matching its hexadecimal Id to the enum value, trying Signal elements before Algorithm elements,
 * and then reads the metadata and the Scale gain and offset. Producers push raw ADC values or
 * already scaled points. A consumer drains everything with PopAllSignalData. Every buffer access
 * waits at most FactorySettings.LockTimeout for the lock; on timeout a push is dropped and a pop
 * returns an empty collection, each with an error logged.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings.Helpers;

namespace Jalmetor.NovaScope.Hardware;

public class HwSignal : MetaSignal, IHwSignal
{
    /// <summary>
    /// Guards every read, add and swap of signalData; the field is reassigned under the lock, so it
    /// cannot be readonly.
    /// </summary>
    private readonly object signalDataLock = new();
    private List<Point> signalData = [];

    /// <summary>
    /// Default construction required for serialization.
    /// </summary>
    public HwSignal() => SignalScaling = new Scaling();

    /// <summary>
    /// Builds the signal from factory settings. If no entry is found, it returns early with a
    /// default Scaling, without calling ParseMetadata and without setting SignalIdentifier, which
    /// then stays at the enum's default value.
    /// </summary>
    public HwSignal(ESignalIdentifier signalId)
    {
        signalDataLock = new object();
        signalData = [];

        var metaSignal = FactorySettings.Instance.SignalFactorySettings?.Descendants("Signal")
            .FirstOrDefault(signal => signal.Attribute("Id")?.ParseHexNumber(0) == (int)signalId);
        if (metaSignal == null)
        {
            var algoSignal = FactorySettings.Instance.SignalFactorySettings?.Descendants("Algorithm")
                .FirstOrDefault(signal => signal.Attribute("Id")?.ParseHexNumber(0) == (int)signalId);
            metaSignal = algoSignal;

            // Neither element kind matched, so the constructor stops here after logging.
            if (metaSignal == null)
            {
                Logger.Error(CultureInfo.InvariantCulture, $"HwSignal: No signal settings found for '{signalId.ToString()}' in FactorySignalSettings.");
                SignalScaling = new Scaling();
                return;
            }
        }

        SignalIdentifier = signalId;
        ParseMetadata(metaSignal);

        // Created before the Scale element is read, so a missing Scale element still leaves a
        // usable default Scaling.
        SignalScaling = new Scaling();

        var scalingElement = metaSignal.Element("Scale");
        if (scalingElement == null)
        {
            Logger.Error("HwSignal.ctor: scaling element was null");
            return;
        }

        // A missing Gain attribute gives 1 and a missing Offset gives 0.
        SignalScaling.Gain = scalingElement.Attribute("Gain")?.ParseDouble(1) ?? 1;
        SignalScaling.Offset = scalingElement.Attribute("Offset")?.ParseDouble() ?? 0;
    }

    public bool NeedPreviewSample { get; init; }

    public ESignalIdentifier SignalIdentifier { get; }

    public Scaling SignalScaling { get; }

    /// <summary>
    /// Get the available signal data and delete the contents of the stored data.
    /// </summary>
    /// <returns> The available signal data. </returns>
    public Collection<Point> PopAllSignalData()
    {
        Collection<Point> returnValue;

        if (Monitor.TryEnter(signalDataLock, FactorySettings.LockTimeout))
        {
            try
            {
                // Collection<T> wraps the list it is given rather than copying it, so the buffer
                // is swapped for a new list instead of cleared; later pushes then never reach the
                // collection already returned.
                returnValue = new Collection<Point>(signalData);
                signalData = [];
            }
            finally
            {
                Monitor.Exit(signalDataLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "HwSignal: PopAllSignalData() failed to obtain lock!");
            returnValue = new Collection<Point>();
        }

        return returnValue;
    }

    public void ClearSignalData()
    {
        if (Monitor.TryEnter(signalDataLock, FactorySettings.LockTimeout))
        {
            try
            {
                // Replaces the list rather than clearing it, for the same reason as in
                // PopAllSignalData.
                signalData = new List<Point>();
            }
            finally
            {
                Monitor.Exit(signalDataLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "HwSignal: ClearSignalData() failed to obtain lock!");
        }
    }

    /// <summary>
    /// Push new scaled sample onto the signal.
    /// </summary>
    /// <param name="absoluteTime">Timestamp of the sample.</param>
    /// <param name="yValue">Unscaled ADC data.</param>
    public virtual void PushUnscaledSignalData(double absoluteTime, int yValue)
    {
        // A value outside MinValue..MaxValue is still pushed, as NaN, so its timestamp stays in
        // the series as a gap. For example, with limits 0 and 300, a scaled 305 is stored as NaN.
        var scaledValue = SignalScaling.BitsToValue(yValue);
        if (scaledValue > MaxValue || scaledValue < MinValue)
        {
            scaledValue = double.NaN;
        }

        PushScaledSignalData(absoluteTime, scaledValue);
    }

    /// <summary>
    /// Push new scaled sample onto the signal.
    /// </summary>
    /// <param name="absoluteTime">Timestamp of the sample.</param>
    /// <param name="yValue">Scaled signal data.</param>
    public void PushScaledSignalData(double absoluteTime, double yValue)
    {
        PushScaledSignalData(new Point(absoluteTime, yValue));
    }

    /// <summary>
    /// Push new scaled sample onto the signal.
    /// </summary>
    /// <param name="newData">Timestamp and scaled signal data.</param>
    public void PushScaledSignalData(Point newData)
    {
        // If the lock is not obtained in time, the sample is lost and only an error is logged.
        if (Monitor.TryEnter(signalDataLock, FactorySettings.LockTimeout))
        {
            try
            {
                signalData.Add(newData);
            }
            finally
            {
                Monitor.Exit(signalDataLock);
            }
        }
        else
        {
            Logger.Error(CultureInfo.InvariantCulture, "HwSignal: PushScaledSignalData() failed to obtain lock!");
        }
    }

    #region Explicit IHwSignal members

    /// <summary>
    /// These explicit members forward to the MetaSignal properties filled by ParseMetadata.
    /// </summary>
    ESignalType IHwSignal.SignalType => SignalType;

    EBloodPressureLevel IHwSignal.BloodPressureType => BloodPressureType;

    string IHwSignal.Name => Name;

    string IHwSignal.Units => Units!;

    double IHwSignal.MinValue => MinValue;

    double IHwSignal.MaxValue => MaxValue;

    int IHwSignal.Resolution => Resolution;

    string IHwSignal.ShortName => ShortName!;

    int IHwSignal.SampleRate => SampleRate;

    #endregion
}
