/*
 * Defines the shared part of a device status snapshot and its fixed binary layout, and a factory
 * that rebuilds the device-specific subclass from bytes. The base fields are serialized in the
 * same order they are loaded: a 4-byte type id, a 1-byte busy flag, 4-byte warning and error ids,
 * a 1-byte communication status and an 8-byte absolute time, 22 bytes in all. Origin and
 * ActiveSystemTime are not part of the bytes. The factory reads the type id from the first four
 * bytes, requires the byte count to equal that device type's status size and then passes a copy to
 * the matching subclass constructor.
 */
using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;
using Jalmetor.NovaScope.Settings;

namespace Jalmetor.NovaScope.Hardware;

/// <summary>
/// The device status contains error info, the original state of the device registers and state trough software layer
/// </summary>
public abstract class HwStatus : IHwStatus
{
    public abstract IHwStatus DeepCopy();

    protected HwStatus(IHwDeviceFunctionality? origin, double absoluteTime, bool busy, int currentWarningId,
        int lastErrorId, EHwCommunicationStatus state)
    {
        Origin = origin;
        // Without an origin device, the status is typed as System, which the factory below does
        // not rebuild.
        ObjectTypeId = (int?)origin?.DeviceType ?? (int)ESignalSourceIdentifier.System;
        AbsoluteTime = absoluteTime;
        // Records the regional wall-clock time at creation; HwStatusList may later replace it with
        // an earlier status's time.
        ActiveSystemTime = SettingsManager.Instance.GetSettingOnly<RegionalSettings>(nameof(RegionalSettings)).CurrentTimeZoneNow;
        IsBusy = busy;
        CurrentWarningId = currentWarningId;
        LastErrorId = lastErrorId;
        CommunicationStatus = state;
    }

    protected HwStatus()
    {
    }

    public IHwDeviceFunctionality? Origin { get; }

    public int ObjectTypeId { get; private set; }

    public EHwCommunicationStatus CommunicationStatus { get; private set; }

    public bool IsBusy { get; private set; }

    /// <summary>
    /// Only positive ids count, so zero or a negative id means no error or warning.
    /// </summary>
    public bool HasError => LastErrorId > 0;

    public bool HasWarning => CurrentWarningId > 0;

    public double AbsoluteTime { get; private set; }

    public DateTime ActiveSystemTime { get; protected internal set; }

    public int CurrentWarningId { get; protected internal set; }

    public int LastErrorId { get; protected internal set; }

    /// <summary>Gets the size of this hardware status object in bytes.</summary>
    public int ObjectSize => ConvertToDiskValue().Length;

    /// <summary>
    /// Reads the base fields in the exact order ConvertToDiskValue writes them and returns the
    /// offset after them, 22. An override can continue reading its own fields from there.
    /// BitConverter uses the machine's byte order, the same as when the bytes were written.
    /// </summary>
    public virtual int LoadBytes(byte[] data)
    {
        var offset = 0;

        ObjectTypeId = BitConverter.ToInt32(data, offset);
        offset += sizeof(int);

        IsBusy = BitConverter.ToBoolean(data, offset);
        offset += sizeof(bool);

        CurrentWarningId = BitConverter.ToInt32(data, offset);
        offset += sizeof(int);

        LastErrorId = BitConverter.ToInt32(data, offset);
        offset += sizeof(int);

        // Stored as one byte, so status values must fit in 0 to 255.
        CommunicationStatus = (EHwCommunicationStatus)data[offset];
        offset++;

        AbsoluteTime = BitConverter.ToDouble(data, offset);
        offset += sizeof(double);

        return offset;
    }

    /// <summary>
    /// An override that appends fields changes ObjectSize, which is measured by serializing.
    /// </summary>
    public virtual byte[] ConvertToDiskValue()
    {
        var rawData = new List<byte>();
        rawData.AddRange(BitConverter.GetBytes(ObjectTypeId));
        rawData.AddRange(BitConverter.GetBytes(IsBusy));
        rawData.AddRange(BitConverter.GetBytes(CurrentWarningId));
        rawData.AddRange(BitConverter.GetBytes(LastErrorId));
        rawData.Add((byte)CommunicationStatus);
        rawData.AddRange(BitConverter.GetBytes(AbsoluteTime));

        return rawData.ToArray();
    }

    public virtual void Dispose()
    {
        // Nothing to do...
    }
}

/// <summary>Static factory class to create <see cref="HwStatus"/>derived objects from <see cref="byte"/>[] input.</summary>
public static class HwStatusDataFactory
{
    /// <summary>Creates an object inheriting from <see cref="HwStatus"/> from the input byte array.</summary>
    /// <param name="inputData">The input bytes.</param>
    /// <param name="startIndex">The start index in the input.</param>
    /// <param name="count">The amount of bytes in the input.</param>
    /// <returns>An object inheriting from <see cref="HwStatus"/>; <b>null</b> if data is invalid or no data is given.</returns>
    public static IHwObject? Create(byte[] inputData, int startIndex, int count)
    {
        // Also rejects a start index and count running past the input; a count shorter than the
        // four-byte type id yields null.
        if (count < sizeof(int) || inputData.Length < startIndex + count)
        {
            return null;
        }

        // The subclass gets its own array that starts at index 0, whatever startIndex was.
        var data = new byte[count];
        Array.Copy(inputData, startIndex, data, 0, count);

        var deviceType = (ESignalSourceIdentifier)BitConverter.ToInt32(data, 0);
        // The count must equal the size of this device type's status exactly. ArmCuff has two
        // possible sizes, so it accepts a count matching either one. System and unknown types give
        // 0, which can never equal a count of at least four, so they are rejected here.
        var expectedBytes = GetHwStatusDataSize(deviceType, count);
        if (expectedBytes != count)
        {
            return null;
        }

        // Convert byte[] to appropriate object.
        switch (deviceType)
        {
            case ESignalSourceIdentifier.AnalogIO:
                return new AnalogIO.AnalogIoStatus(data);
            case ESignalSourceIdentifier.ArmCuff:
                // For ArmCuff, the byte count alone decides which status variant is built.
                if (count == ArmCuff.NibScanStatus.Size)
                {
                    return new ArmCuff.NibScanStatus(data);
                }
                else if (count == ArmCuff.AdvantageAPlusStatus.Size)
                {
                    return new ArmCuff.AdvantageAPlusStatus(data);
                }
                else
                {
                    return null;
                }
            case ESignalSourceIdentifier.Ecg:
                return new Ecg.EcgStatus(data);
            case ESignalSourceIdentifier.ExpansionBoard:
                return new ExpansionBoard.ExpansionBoardStatus(data);
            case ESignalSourceIdentifier.NIBPM:
                return new NIBPM.NIBPMStatus(data);
            case ESignalSourceIdentifier.SpO2:
                return new SpO2.SpO2Status(data);
            case ESignalSourceIdentifier.System:
            default:
                Logger.Error(System.Globalization.CultureInfo.InvariantCulture, $"HwStatusData: Unable to construct IHwObject for DeviceType {deviceType.ToString()}, returning null");
                return null;
        }
    }

    private static int GetHwStatusDataSize(ESignalSourceIdentifier deviceType, int count)
    {
        switch (deviceType)
        {
            case ESignalSourceIdentifier.AnalogIO:
                return AnalogIO.AnalogIoStatus.Size;
            case ESignalSourceIdentifier.ArmCuff:
                return count == ArmCuff.NibScanStatus.Size || count == ArmCuff.AdvantageAPlusStatus.Size
                    ? count
                    : 0;
            case ESignalSourceIdentifier.Ecg:
                return Ecg.EcgStatus.Size;
            case ESignalSourceIdentifier.ExpansionBoard:
                return ExpansionBoard.ExpansionBoardStatus.Size;
            case ESignalSourceIdentifier.NIBPM:
                return NIBPM.NIBPMStatus.Size;
            case ESignalSourceIdentifier.SpO2:
                return SpO2.SpO2Status.Size;
            case ESignalSourceIdentifier.System:
            default:
                return 0;
        }
    }
}
