/*
 * Status record for the arm cuff that adds three integer fields to HwStatus, written after the
 * base bytes and read back in the same order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;

namespace Jalmetor.NovaScope.Hardware.ArmCuff;

public sealed class NibScanStatus : HwStatus
{
    /// <summary>
    /// Computed once from a 100-byte buffer, which must hold at least the base bytes plus the three
    /// four-byte fields.
    /// </summary>
    internal static readonly int Size = new NibScanStatus(new byte[100]).ObjectSize;

    public NibScanStatus(IHwDeviceFunctionality origin, double absoluteTime,
        EHwCommunicationStatus state, int statusA0, int operationalMode, int cycleMode,
        int warningId, int errorId)
        : base(origin, absoluteTime, false, warningId, errorId, state)
    {
        StatusA0 = statusA0;
        OperationalMode = operationalMode;
        CycleMode = cycleMode;
    }

    public NibScanStatus(byte[] inputSubset)
    {
        LoadBytes(inputSubset);
    }

    private int StatusA0 { get; set; }
    private int OperationalMode { get; set; }
    private int CycleMode { get; set; }

    /// <summary>
    /// The finalizer also runs Dispose.
    /// </summary>
    ~NibScanStatus()
    {
        Dispose();
    }

    public override byte[] ConvertToDiskValue()
    {
        var bytes = new List<byte>();
        bytes.AddRange(base.ConvertToDiskValue());
        bytes.AddRange(BitConverter.GetBytes(StatusA0));
        bytes.AddRange(BitConverter.GetBytes(OperationalMode));
        bytes.AddRange(BitConverter.GetBytes(CycleMode));

        return bytes.ToArray();
    }

    /// <summary>
    /// Passes the three fields in the constructor's parameter order, so the copy holds the same
    /// values.
    /// </summary>
    public override IHwStatus DeepCopy()
    {
        return new NibScanStatus(Origin, AbsoluteTime,
            CommunicationStatus, StatusA0, OperationalMode, CycleMode,
            CurrentWarningId, LastErrorId);
    }

    /// <summary>
    /// Returns the offset after the last field, which is the base count plus 12; the read order
    /// must match ConvertToDiskValue.
    /// </summary>
    public override int LoadBytes(byte[] data)
    {
        var bytesRead = base.LoadBytes(data);
        StatusA0 = BitConverter.ToInt32(data, bytesRead);
        bytesRead += sizeof(int);
        OperationalMode = BitConverter.ToInt32(data, bytesRead);
        bytesRead += sizeof(int);
        CycleMode = BitConverter.ToInt32(data, bytesRead);
        bytesRead += sizeof(int);

        return bytesRead;
    }

    public override string ToString()
    {
        // The labels S, A and C show StatusA0, OperationalMode and CycleMode as two-digit numbers.
        return string.Format(CultureInfo.InvariantCulture, "[{0}] S{1:00}, A{2:00}, C{3:00}, LastError: {4}, CurrentWarning: {5}",
            GetType().Name, StatusA0, OperationalMode, CycleMode, LastErrorId, CurrentWarningId);
    }
}
