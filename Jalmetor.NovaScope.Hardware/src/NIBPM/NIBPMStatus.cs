/*
 * Holds one NIBPM status snapshot: the base hardware status plus device mode, Physiocal values,
 * cuff values and HCU status. It can be built from values, copied, or read from a byte array. The
 * value constructor fills in a warning from the HCU status when none is given. ConvertToDiskValue
 * and LoadBytes write and read the same field order after the base part. The retry time is not
 * part of that byte form, so a loaded status keeps its default retry time of 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.Nibpm;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;

namespace Jalmetor.NovaScope.Hardware.NIBPM;

public sealed class NIBPMStatus : HwStatus, INibpmStatus
{
    /// <summary>
    /// Loading 100 bytes works only if the base part plus this class's 48 bytes fit, which limits
    /// the base part to 52 bytes.
    /// </summary>
    internal static readonly int Size = new NIBPMStatus(new byte[100]).ObjectSize;

    public NIBPMStatus(IHwDeviceFunctionality origin, double absoluteTime, bool busy, int currentWarningId, int lastErrorId, EHwCommunicationStatus state, NibpmDeviceMode mode, PhysiocalStatus physiocal, CuffStatus cuff, NibpmHcuStatus hcuStatus)
        : base(origin, absoluteTime, busy, currentWarningId, lastErrorId, state)
    {
        Mode = mode;
        PhysiocalState = physiocal.State;
        PhysiocalQuality = physiocal.Quality;
        PhysiocalInterval = physiocal.Interval;
        BeatsToNextPhysiocal = physiocal.BeatsToNextPhysiocal;
        BeatsSincePreviousPhysiocal = physiocal.BeatsSincePreviousPhysiocal;
        CuffUsage = cuff.CuffUsage;
        CurrentCuff = cuff.CurrentCuff;
        RequestedCuff = cuff.RequestedCuff;
        TimeTillCuffSwitchMilliseconds = cuff.NextSwitchMilliseconds;
        TimeTillCuffRetryMilliseconds = cuff.NextRetryMilliseconds;
        HcuStatus = hcuStatus;

        // A warning is filled in only when the caller passed none. NotConnected maps to 100, and
        // any status other than Zeroed maps to 101.
        if (CurrentWarningId == 0)
        {
            if (hcuStatus == NibpmHcuStatus.NotConnected)
            {
                CurrentWarningId = (int)NibpmWarning.HcuNotConnected;
            }
            else if (hcuStatus != NibpmHcuStatus.Zeroed)
            {
                CurrentWarningId = (int)NibpmWarning.HcuNotZeroed;
            }
        }
    }

    /// <summary>
    /// The copy goes through the main constructor, so a zero warning is derived again from the HCU
    /// status.
    /// </summary>
    public NIBPMStatus(NIBPMStatus other)
        : this(other.Origin, other.AbsoluteTime, other.IsBusy, other.CurrentWarningId,
            other.LastErrorId, other.CommunicationStatus, other.Mode,
            new PhysiocalStatus(
                other.PhysiocalState, other.PhysiocalQuality, other.PhysiocalInterval, other.BeatsToNextPhysiocal, other.BeatsSincePreviousPhysiocal
            ),
            new CuffStatus(
                other.CuffUsage, other.CurrentCuff, other.RequestedCuff, other.TimeTillCuffSwitchMilliseconds, other.TimeTillCuffRetryMilliseconds
            ),
            other.HcuStatus)
    {
    }

    /// <summary>
    /// This path skips the warning derivation; the warning is whatever the bytes contain.
    /// </summary>
    public NIBPMStatus(byte[] inputSubset)
    {
        this.LoadBytes(inputSubset);
    }

    #region INibpmStatus Members

    public int PhysiocalState { get; set; }
    public int PhysiocalQuality { get; set; }
    public int PhysiocalInterval { get; set; }
    public int BeatsToNextPhysiocal { get; set; }
    public int BeatsSincePreviousPhysiocal { get; set; }
    public NibpmDeviceMode Mode { get; set; }
    public NibpmHcuStatus HcuStatus { get; set; }

    public ECuffUsage CuffUsage { get; set; }
    public ECuff CurrentCuff { get; set; }
    public ECuff RequestedCuff { get; set; }
    public long TimeTillCuffSwitchMilliseconds { get; set; }
    public long TimeTillCuffRetryMilliseconds { get; set; }
    #endregion

    #region IHwStatus Members

    /// <summary>
    /// Layout after the base bytes: mode, five Physiocal ints, usage, current cuff, requested cuff
    /// (4 bytes each), the switch time (8 bytes), then the HCU status (4 bytes), for 48 bytes in
    /// host byte order. LoadBytes must read this exact order.
    /// </summary>
    public override byte[] ConvertToDiskValue()
    {
        List<byte> bytesArray = [];

        bytesArray.AddRange(base.ConvertToDiskValue());
        bytesArray.AddRange(BitConverter.GetBytes((int)Mode));
        bytesArray.AddRange(BitConverter.GetBytes(PhysiocalState));
        bytesArray.AddRange(BitConverter.GetBytes(PhysiocalQuality));
        bytesArray.AddRange(BitConverter.GetBytes(PhysiocalInterval));
        bytesArray.AddRange(BitConverter.GetBytes(BeatsToNextPhysiocal));
        bytesArray.AddRange(BitConverter.GetBytes(BeatsSincePreviousPhysiocal));
        bytesArray.AddRange(BitConverter.GetBytes((int)CuffUsage));
        bytesArray.AddRange(BitConverter.GetBytes((int)CurrentCuff));
        bytesArray.AddRange(BitConverter.GetBytes((int)RequestedCuff));
        bytesArray.AddRange(BitConverter.GetBytes(TimeTillCuffSwitchMilliseconds));
        bytesArray.AddRange(BitConverter.GetBytes((int)HcuStatus));

        return bytesArray.ToArray();
    }

    public override int LoadBytes(byte[] data)
    {
        // The base returns the offset where its own fields end, and this class's fields start
        // there.
        int offset = base.LoadBytes(data);

        Mode = (NibpmDeviceMode)BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        PhysiocalState = BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        PhysiocalQuality = BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        PhysiocalInterval = BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        BeatsToNextPhysiocal = BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        BeatsSincePreviousPhysiocal = BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        CuffUsage = (ECuffUsage)BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        CurrentCuff = (ECuff)BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        RequestedCuff = (ECuff)BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
        TimeTillCuffSwitchMilliseconds = BitConverter.ToInt64(data, offset);
        offset += sizeof(Int64);
        HcuStatus = (NibpmHcuStatus)BitConverter.ToInt32(data, offset);
        offset += sizeof(Int32);
            
        // The returned offset lies just past the last field, so a caller can continue reading
        // after this record.
        return offset;
    }

    public override void Dispose()
    {
            
    }

    /// <summary>
    /// Builds the copy through the main constructor, the same way the copy constructor does.
    /// </summary>
    public override IHwStatus DeepCopy()
    {
        var physiocal = new PhysiocalStatus(
            PhysiocalState, PhysiocalQuality, PhysiocalInterval, BeatsToNextPhysiocal, BeatsSincePreviousPhysiocal);
        var cuff = new CuffStatus(
            CuffUsage, CurrentCuff, RequestedCuff, TimeTillCuffSwitchMilliseconds,
            TimeTillCuffRetryMilliseconds);
        return new NIBPMStatus(
            Origin, AbsoluteTime, IsBusy, CurrentWarningId, LastErrorId, CommunicationStatus,
            Mode, physiocal, cuff, HcuStatus);
    }

    /// <summary>
    /// The finalizer calls Dispose, which does nothing in this class.
    /// </summary>
    ~NIBPMStatus()
    {
        Dispose();
    }
    #endregion

    /// <summary>
    /// The format indices do not follow text order: 13 and 14 appear early in the text. The raw
    /// ints are cast to their enums so names are shown, or the number if no name matches.
    /// </summary>
    public override string ToString()
    {
        return string.Format(
            CultureInfo.InvariantCulture,
            "[{0}] Comm: {1} Mode: {2}, LastError: {13}, CurrentWarning: {14}, Busy: {3}, "
            + "Phy: {4}, PhyQ: {5}, PhyInt: {6}, B-t-N: {7}, B-s-P: {8}, HCU: {9}, "
            + "Usage: {10}, Curr: {11}, Req: {12}",
            GetType().Name,
            CommunicationStatus,
            Mode,
            IsBusy,
            (NibpmPhysiocalState)PhysiocalState,
            (NibpmPhysiocalQuality)PhysiocalQuality,
            PhysiocalInterval,
            BeatsToNextPhysiocal,
            BeatsSincePreviousPhysiocal,
            HcuStatus,
            CuffUsage,
            CurrentCuff,
            RequestedCuff,
            (NibpmError)LastErrorId,
            (NibpmWarning)CurrentWarningId
        );
    }
}
