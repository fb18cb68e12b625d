using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.Ecg;
using Jalmetor.NovaScope.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Jalmetor.NovaScope.Hardware.Ecg;

/// <summary>
/// Defines the ECG status information
/// </summary>
public sealed class EcgStatus : HwStatus, IEcgStatus
{
    /// <summary>
    /// Size is measured once by loading a 100-byte zero buffer, so the serialized layout must never
    /// need more than 100 bytes or this initializer throws.
    /// </summary>
    internal static readonly int Size = new EcgStatus(new byte[100]).ObjectSize;

    // expected electrode masks per cable type
    private const byte ThreeLeads = 0b00001101;
    /// <summary>
    /// Bits 0, 2 and 3 are the electrodes a three-lead cable should report, and bits 0 to 4 those
    /// of a five-lead cable.
    /// </summary>
    private const byte FiveLeads = 0b00011111;

    /// <summary>
    /// Initializes a new instance of the HW object status
    /// </summary>
    /// <param name="origin">The hardware object creating the status</param>
    /// <param name="absoluteTime">The absolute time stamp to use</param>
    /// <param name="busy">Indicates that the HW object is busy</param>
    /// <param name="currentWarningId">The id of a critical warning as defined by this HW object</param>
    /// <param name="lastErrorId">The id of an error as defined by this HW object</param>
    /// <param name="state">The communication status</param>
    /// <param name="connectedCable">The connected ECG cable</param>
    /// <param name="electrodeMask">The connected electrodes</param>
    /// <param name="channelMask">The ECG channel mask</param>
    /// <param name="ekgStatus">The detailed ECG status</param>
    /// <param name="deviceStatus">The device specific status</param>
    public EcgStatus(IHwDeviceFunctionality origin, double absoluteTime, bool busy, int currentWarningId, int lastErrorId,
                     EHwCommunicationStatus state, EEcgCable connectedCable, EEcgElectrodes electrodeMask,
                     int channelMask, int ekgStatus, int deviceStatus) : base(origin, absoluteTime, busy, currentWarningId, lastErrorId, state)
    {
        ConnectedCable          = connectedCable;
        ConnectedElectrodes     = electrodeMask;
        ChannelMask             = channelMask;
        EkgStatus               = ekgStatus;
        DeviceStatus            = deviceStatus;

        // When no warning is reported check for missing electrodes
        if (CurrentWarningId == 0 && MissingElectrodes != 0)
        {
            // Report one or more missing electrodes
            CurrentWarningId = (int)EWarning.MissingElectrodes;
        }
    }

    /// <summary>
    /// Initializes a new instance of the HW object status
    /// </summary>
    /// <param name="inputSubset">The byte array containing the data</param>
    public EcgStatus(byte[] inputSubset)
    {
        // Field values come only from the buffer here, so the missing-electrode warning set by the
        // other constructor is not re-derived and relies on the stored warning id.
        LoadBytes(inputSubset);
    }

    /// <summary>
    /// Gets the connected ECG cable
    /// </summary>
    private EEcgCable ConnectedCable { get; set; }

    /// <summary>
    /// Gets the channel mask
    /// </summary>
    private int ChannelMask { get; set; }

    /// <summary>
    /// Gets the E.C.G specific status
    /// </summary>
    private int EkgStatus { get; set; }

    /// <summary>
    /// Gets the device specific status
    /// </summary>
    private int DeviceStatus { get; set; }

    /// <summary>
    /// Gets the line frequency filter
    /// </summary>
    internal EEcgLineFrequencyFilter LineFrequencyFilter
    {
        get
        {
            // bit 6..5
            switch((EkgStatus >> 5) & 0x03)
            {
                case 0x00:
                    return EEcgLineFrequencyFilter.FilterOff;
                case 0x01:
                    return EEcgLineFrequencyFilter.Filter50Hz;
                case 0x02:
                    return EEcgLineFrequencyFilter.Filter60Hz;
            }

            // The value 3 in bits 6..5 has no filter assigned and maps to Unknown.
            return EEcgLineFrequencyFilter.Unknown;
        }
    }

    /// <summary>
    /// Gets the EMG filter
    /// </summary>
    internal bool EmgFilter => ((EkgStatus >> 4) & 0x01) == 0x01;

    /// <summary>
    /// Gets the amplification stage of the ECG signal
    /// </summary>
    internal EEcgAmplificationStage AmplificationStage
    {
        get
        {
            // bit 3..2
            switch ((EkgStatus >> 2) & 0x03)
            {
                case 0x00:
                    return EEcgAmplificationStage.Stage1;
                case 0x01:
                    return EEcgAmplificationStage.Stage2;
                case 0x02:
                    return EEcgAmplificationStage.Stage3;
                case 0x03:
                    return EEcgAmplificationStage.Stage4;
            }

            // Unreachable, since two masked bits cover all four cases; it only satisfies the
            // compiler.
            return EEcgAmplificationStage.Stage1;
        }
    }

    /// <summary>
    /// Gets the transmission frequency
    /// </summary>
    internal EEcgTransmissionFrequency TransmissionFrequency
    {
        get
        {
            // bit 1..0
            switch (EkgStatus & 0x03)
            {
                case 0x00:
                    return EEcgTransmissionFrequency.Freq50Hz;
                case 0x01:
                    return EEcgTransmissionFrequency.Freq100Hz;
                case 0x02:
                    return EEcgTransmissionFrequency.Freq150Hz;
                case 0x03:
                    return EEcgTransmissionFrequency.Freq300Hz;
            }

            return EEcgTransmissionFrequency.Freq50Hz;
        }
    }

    /// <summary>
    /// Gets which ECG channels are transmitted
    /// </summary>
    internal EEcgChannels TransmittedChannels
    {
        get
        {
            // The channel mask is cast bit for bit, so its bits must match the EEcgChannels
            // layout.
            var result = (EEcgChannels)ChannelMask;

            // Also set the Respiratory bit when the right-leg electrode is connected
            if ((ConnectedElectrodes & EEcgElectrodes.RightLeg) != 0)
            {
                result |= EEcgChannels.Respiratory;
            }

            return result;
        }
    }

    /// <summary>
    /// Gets which electrodes are connected, only valid when the status IsElectrodeMaskValid
    /// </summary>
    public EEcgElectrodes ConnectedElectrodes { get; private set; }

    /// <summary>
    /// Gets a value indicating whether a pacemaker was detected.
    /// </summary>
    public bool PacemakerDetected => DeviceStatus == 0x001;

    /// <summary>
    /// Gets which electrodes are missing. When the connected electrodes exceed the expected/registered 
    /// cable type, this information is lost.
    /// </summary>
    public EEcgElectrodes MissingElectrodes
    {
        get
        {
            byte electrodes = (byte)ConnectedElectrodes;
            if (ConnectedCable == EEcgCable.ThreeLeads)
            {
                // XOR with the mask and AND again keeps only expected electrodes that are absent;
                // for 0b00000101 on a three-lead cable the result is 0b00001000. Extra electrodes
                // outside the mask are dropped.
                return (EEcgElectrodes)((electrodes ^ ThreeLeads) & ThreeLeads);
            }

            if (ConnectedCable == EEcgCable.FiveLeads)
            {
                return (EEcgElectrodes)((electrodes ^ FiveLeads) & FiveLeads);
            }

            // Any other cable type has no expected mask, so nothing is ever reported missing for
            // it.
            return 0;
        }
    }

    /// <inheritdoc />
    public override byte[] ConvertToDiskValue()
    {
        List<byte> result = new List<byte>();

        result.AddRange(base.ConvertToDiskValue());
        // The write order and the 4-byte width of each field must match LoadBytes exactly, or
        // stored records are read back shifted.
        result.AddRange(BitConverter.GetBytes((int)ConnectedCable));
        result.AddRange(BitConverter.GetBytes((int)ConnectedElectrodes));
        result.AddRange(BitConverter.GetBytes(ChannelMask));
        result.AddRange(BitConverter.GetBytes(EkgStatus));
        result.AddRange(BitConverter.GetBytes(DeviceStatus));

        return result.ToArray();
    }

    /// <inheritdoc />
    public override int LoadBytes(byte[] data)
    {
        // The base part is read first and returns the offset where these five 4-byte fields begin.
        int  pos        = base.LoadBytes(data);
        
        ConnectedCable = (EEcgCable)BitConverter.ToInt32(data, pos);
        pos           += 4;

        ConnectedElectrodes = (EEcgElectrodes)BitConverter.ToInt32(data, pos);
        pos                += 4;

        ChannelMask  = BitConverter.ToInt32(data, pos);
        pos         += 4;

        EkgStatus    = BitConverter.ToInt32(data, pos);
        pos         += 4;

        DeviceStatus = BitConverter.ToInt32(data, pos);
        pos         += 4;

        return pos;
    }

    /// <inheritdoc />
    public override IHwStatus DeepCopy()
    {
        // Going through the full constructor can add the missing-electrode warning to the copy
        // when the source had no warning.
        return new EcgStatus(Origin, AbsoluteTime, IsBusy, CurrentWarningId, LastErrorId, CommunicationStatus, ConnectedCable, ConnectedElectrodes, ChannelMask, EkgStatus, DeviceStatus);
    }

    /// <summary>
    /// Destructor for debugging purposes only
    /// </summary>
    ~EcgStatus()
    {
        Dispose();
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Lff and Amp are printed as offsets from the first enum member; Amp is one-based, so
        // Gain1 prints as 1.
        return string.Format(CultureInfo.InvariantCulture, "[{0}] Cable: {1}, El: 0x{2:x2}, Ch: 0x{3:x2}, Ekg: 0x{4:x2}, Lff: 0x{5}, Amp: 0x{6}, Dev: 0x{7:x2}, LastError: {8}, CurrentWarning: {9}",
                                                GetType().Name, (int)ConnectedCable, (int)ConnectedElectrodes, ChannelMask, EkgStatus, (int)LineFrequencyFilter - (int)EEcgLineFrequencyFilter.FilterOff, 
                                                (int)AmplificationStage - (int)EEcgAmplificationStage.Stage1 + 1, DeviceStatus, LastErrorId, CurrentWarningId);
    }
}
