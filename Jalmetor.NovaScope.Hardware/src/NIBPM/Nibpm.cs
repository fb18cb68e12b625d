/*
 * Serves as the abstract base for NIBPM drivers. It registers the device as NIBPM and leaves the
 * INibpm members for subclasses to implement. It provides no-op firmware update defaults. It also
 * derives HcuReconnected from the most recent status in the status list. That property stores the
 * last HCU status it saw, so each reconnect is reported only once, to the first reader after the
 * status changes.
 */
using System;
using System.Collections.ObjectModel;

using Jalmetor.NovaScope.General;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.General.Enums.Nibpm;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.HardwareInterface.NIBPM;

namespace Jalmetor.NovaScope.Hardware.NIBPM;

public abstract class Nibpm : HwDeviceFunctionality, INibpm
{
    /// <summary>
    /// Starting at Zeroed means a first status is not reported as a reconnect.
    /// </summary>
    private NibpmHcuStatus previousHcuStatus = NibpmHcuStatus.Zeroed;

    protected Nibpm(bool useStub, bool isPortapresNano = false)
        : base(ESignalSourceIdentifier.NIBPM, useStub, isPortapresNano)
    {
        IsDriverTypeError = false;
    }

    protected bool IsDriverTypeError { get; set; }

    // For testing:
    public bool StubInUse => UseStub;

    public virtual NibpmDeviceMode Mode { get; set; }

    /// <summary>
    /// Reading this property updates previousHcuStatus. If the previous status was NotConnected and
    /// the last status is Zeroed, the first read returns true and the second returns false.
    /// </summary>
    public bool HcuReconnected
    {
        get
        {
            bool isReconnected = false;
            // If the last status is missing or not an NIBPMStatus, the result is false and the
            // stored status is unchanged.
            if (StatusList.LastStatus is NIBPMStatus status)
            {
                // A reconnect is a move from Unknown or NotConnected to any other status.
                if (previousHcuStatus is NibpmHcuStatus.Unknown or NibpmHcuStatus.NotConnected
                    && status.HcuStatus != NibpmHcuStatus.NotConnected && status.HcuStatus != NibpmHcuStatus.Unknown)
                {
                    isReconnected = true;
                }

                // Status values outside the enum are stored as Unknown. The next valid status
                // after them then counts as a reconnect.
                if (Enum.IsDefined(typeof(NibpmHcuStatus), status.HcuStatus))
                {
                    previousHcuStatus = status.HcuStatus;
                    // On Portapres Nano, a move to Zeroed is never reported as a reconnect.
                    if (IsPortapresNano && previousHcuStatus == NibpmHcuStatus.Zeroed)
                    {
                        isReconnected = false;
                    }
                }
                else
                {
                    previousHcuStatus = NibpmHcuStatus.Unknown;
                }
            }

            return isReconnected;
        }
    }
     
    /// <summary>
    /// Every NIBPM driver reports itself as available.
    /// </summary>
    public override bool IsAvailable { get { return true; } }

    #region INibpm Members

    public abstract event EventHandler<EventArgs<bool>> OnlineChanged;
    public abstract bool IsOnline { get; }

    public abstract event EventHandler<CuffSwitchEventArgs> CuffSwitched;
    public abstract bool PhysiocalEnabled { get; set; }
    public abstract bool PhysiocalActive { get; }
    public abstract int BeatsToNextPhysiocal { get; }
    public abstract int BeatsSincePreviousPhysiocal { get; }
    public abstract ReadOnlyCollection<double> Markers { get; }
    public abstract bool IsCuffSwitchingEnabled { get; set; }
    public abstract ECuffUsage CuffUsage { get; set; }
    public abstract long TimeTillCuffRetryMilliseconds { get; }
    public abstract bool HcuZeroed { get; }
    public abstract bool HcuValidForMeasurement { get; }
    public abstract bool HcuZeroFailed { get; }
    public abstract bool HcuConnected { get; }
    public abstract NibpmHcuStatus HcuStatus { get; }
    public abstract bool IsNanoCoreDriver { get; }
    public abstract void ZeroHcu();
    public abstract void ResetCuffSwitching();
        
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose only suppresses finalization and releases nothing itself.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    #endregion

    #region FirmwareUpdate

    /// <summary>
    /// The defaults describe a driver without firmware updates: none required, the file counts as
    /// found, and progress and result are 0.
    /// </summary>
    public virtual bool IsFirmwareUpdateRequired => false;

    public virtual bool FoundValidFirmwareFile => true;

    public virtual void ResetFirmwareUpdate()
    {
    }

    public virtual void StartUpdateFirmware()
    {
    }

    public virtual void AbortUpdateFirmware()
    {
    }

    public virtual int FirmwareUpdateProgress => 0;

    public virtual int FirmwareUpdateResultCode => 0;

    #endregion
}
