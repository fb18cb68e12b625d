/*
 * Status snapshot for the SpO2 function that adds the decoded device status fields to the common
 * HwStatus data. The field constructor also picks one warning code by priority, while the
 * byte-array constructor rebuilds an instance from its disk form. ConvertToDiskValue appends the
 * fields after the base bytes and LoadBytes reads them back in the same order, so the two must
 * change together. ToString shows the fields through the private enums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.SpO2;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware.SpO2;

public sealed class SpO2Status : HwStatus, ISpO2Status
{
    /// <summary>
    /// Computed once from a throwaway instance loaded from a 100-byte buffer; LoadBytes throws if
    /// the base part plus the 23 status bytes do not fit in it.
    /// </summary>
    internal static readonly int Size = new SpO2Status(new byte[100]).ObjectSize;

    /// <summary>
    /// Declared as flags, but the constructor sets at most one value, and it replaces the passed-in
    /// warning only when a condition matches.
    /// </summary>
    [Flags]
    private enum EWarning
    {
        NoWarning = 0x0,
        SensorNotConnected = 0x1,
        SensorOffPatient = 0x2,
        SearchingForPulse = 0x4,
        InterferenceDetected = 0x8,
        PulseTimeout = 0x10,
        Alarm = 0x20,
    }

    /// <summary>
    /// Values match the 2-bit sensor field decoded by the driver; a field value of 3 has no name
    /// and prints as the number.
    /// </summary>
    private enum ESensorState
    {
        Disconnected = 0,
        Connected = 1,
        Off = 2,
    }

    private enum EPulseSearch
    {
        NoPulseSearch = 0,
        PulseSearchActive = 1,
        PulseSearchActiveBlink = 2,
    }

    private enum EInterference
    {
        NoInterference = 0,
        InterferenceDetected = 1,
        InterferenceDetectedBlink = 2,
    }

    /// <summary>
    /// Only 0 and 1 have names; the other 2-bit clock values print as numbers.
    /// </summary>
    private enum ECLock
    {
        NoCLock = 0,
        Synchronized = 1,
    }

    private enum EAlarm
    {
        NoAlarm = 0,
        LowPriorityAlarm = 1,
        MediumPriotityAlarm = 2,
        HighPriorityAlarm = 3,
    }
    
    
    /// <summary>
    /// HwStatus sets the shared fields first; the SpO2 fields are then stored before the warning is
    /// derived from them.
    /// </summary>
    public SpO2Status(IHwDeviceFunctionality origin, double absoluteTime, bool busy, int currentWarningId,
        int lastErrorId, EHwCommunicationStatus state, int sensorState, int pulseSearch, int interference,
        int cLock, bool resetBit, bool pulseTimeout, bool pulseFound, int alarm)
        : base(origin, absoluteTime, busy, currentWarningId, lastErrorId, state)
    {
        this.SensorState = sensorState;
        this.PulseSearch = pulseSearch;
        this.Interference = interference;
        this.CLock = cLock;
        this.ResetBit = resetBit;
        this.PulseTimeout = pulseTimeout;
        this.PulseFound = pulseFound;
        this.Alarm = alarm;

        // The first matching condition wins, in this order: disconnected, off, pulse search,
        // interference, pulse timeout, alarm. For example, sensor 1, search 2 and alarm 3 give
        // SearchingForPulse (4). If nothing matches, the passed-in id stays.
        if (this.SensorState == (int)ESensorState.Disconnected)
        {
            this.CurrentWarningId = (int)EWarning.SensorNotConnected;
        }
        else if (this.SensorState == (int)ESensorState.Off)
        {
            this.CurrentWarningId = (int)EWarning.SensorOffPatient;
        }
        else if (this.PulseSearch != (int)EPulseSearch.NoPulseSearch)
        {
            this.CurrentWarningId = (int)EWarning.SearchingForPulse;
        }
        else if (this.Interference != (int)EInterference.NoInterference)
        {
            this.CurrentWarningId = (int)EWarning.InterferenceDetected;
        }
        else if (this.PulseTimeout)
        {
            this.CurrentWarningId = (int)EWarning.PulseTimeout;
        }
        else if (this.Alarm > 0)
        {
            this.CurrentWarningId = (int)EWarning.Alarm;
        }
    }

    /// <summary>
    /// Unlike the field constructor, this one does not derive the warning from the loaded fields.
    /// </summary>
    public SpO2Status(byte[] inputSubset)
    {
        this.LoadBytes(inputSubset);
    }

    public int SensorState { get; private set; }

    public int PulseSearch { get; private set; }

    public int Interference { get; private set; }

    public int CLock { get; private set; }

    public bool ResetBit { get; private set; }

    public bool PulseTimeout { get; private set; }

    public bool PulseFound { get; private set; }

    public int Alarm { get; private set; }

    public override byte[] ConvertToDiskValue()
    {
        // Layout after the base bytes: four Int32 values, three one-byte booleans, then one Int32,
        // 23 bytes in all, in the machine's byte order.
        List<byte> returnValue = new(base.ConvertToDiskValue());
        returnValue.AddRange(BitConverter.GetBytes(this.SensorState));
        returnValue.AddRange(BitConverter.GetBytes(this.PulseSearch));
        returnValue.AddRange(BitConverter.GetBytes(this.Interference));
        returnValue.AddRange(BitConverter.GetBytes(this.CLock));
        returnValue.AddRange(BitConverter.GetBytes(this.ResetBit));
        returnValue.AddRange(BitConverter.GetBytes(this.PulseTimeout));
        returnValue.AddRange(BitConverter.GetBytes(this.PulseFound));
        returnValue.AddRange(BitConverter.GetBytes(this.Alarm));
        return returnValue.ToArray();
    }

    public override int LoadBytes(byte[] data)
    {
        // The base returns the offset just past its own fields; each read then advances by the
        // size ConvertToDiskValue wrote, and the final offset marks the end of this status.
        var startIndex = base.LoadBytes(data);

        this.SensorState = BitConverter.ToInt32(data, startIndex);
        startIndex += 4;
        this.PulseSearch = BitConverter.ToInt32(data, startIndex);
        startIndex += 4;
        this.Interference = BitConverter.ToInt32(data, startIndex);
        startIndex += 4;
        this.CLock = BitConverter.ToInt32(data, startIndex);
        startIndex += 4;
        this.ResetBit = BitConverter.ToBoolean(data, startIndex);
        startIndex += 1;
        this.PulseTimeout = BitConverter.ToBoolean(data, startIndex);
        startIndex += 1;
        this.PulseFound = BitConverter.ToBoolean(data, startIndex);
        startIndex += 1;
        this.Alarm = BitConverter.ToInt32(data, startIndex);
        startIndex += 4;

        return startIndex;
    }

    public override IHwStatus? DeepCopy()
    {
        // A null Origin is only logged; it is still passed on through the null-forgiving operator.
        if (this.Origin == null)
        {
            Logger.Error("SpO2Status.DeepCopy: Origin was null, continuing, but might go wrong after");
        }

        return new SpO2Status(this.Origin!, this.AbsoluteTime, this.IsBusy, this.CurrentWarningId,
            this.LastErrorId, this.CommunicationStatus, this.SensorState, this.PulseSearch, this.Interference,
            this.CLock, this.ResetBit, this.PulseTimeout, this.PulseFound, this.Alarm);
    }

    ~SpO2Status()
    {
        this.Dispose();
    }

    public override string ToString()
    {
        // Casting to the private enums prints the name for a known value and the plain number
        // otherwise.
        return string.Format(CultureInfo.InvariantCulture,
            "[{0}] {1}, {2}, {3}, {4}, {5}, LastError: {6}, CurrentWarning: {7}", this.GetType().Name,
            (ESensorState)this.SensorState,
            (EPulseSearch)this.PulseSearch, (EInterference)this.Interference, (ECLock)this.CLock, (EAlarm)this.Alarm,
            this.LastErrorId, this.CurrentWarningId);
    }
}
