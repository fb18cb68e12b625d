/*
 * Collects device status snapshots under one lock until a consumer drains them with
 * PopAllStatusData. Each push is compared with the previous status. An error id of 0 inherits the
 * previous error, errors and warnings that changed are logged, and when nothing changed the
 * earlier ActiveSystemTime is copied forward, so repeated statuses keep the time the condition
 * began. ClearError zeroes the error and warning on the latest status so that later pushes stop
 * inheriting the error.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Jalmetor.NovaScope.General.Enums;
using Jalmetor.NovaScope.Hardware.Ecg;
using Jalmetor.NovaScope.HardwareInterface;
using Jalmetor.NovaScope.Logging;

namespace Jalmetor.NovaScope.Hardware;

public class HwStatusList : IHwStatusList
{
    private readonly object statusDataLock = new();
    private List<IHwStatus> statusList;

    public HwStatusList() => statusList = [];

    public IHwStatus? LastStatus { get; private set; }

    public Collection<IHwStatus> PopAllStatusData()
    {
        Collection<IHwStatus> returnValue;

        lock (statusDataLock)
        {
            // Collection<T> wraps the list, so the list is replaced, not cleared, to leave the
            // returned collection untouched by later pushes.
            returnValue = new Collection<IHwStatus>(statusList);
            statusList = [];
        }

        return returnValue;
    }

    /// <summary>
    /// Update with new status or ignore immediately
    /// </summary>
    /// <param name="newData">The new data.</param>
    public void PushStatusData(IHwStatus newData)
    {
        lock (statusDataLock)
        {
            if (LastStatus != null)
            {
                // Every status pushed after the first must derive from HwStatus, or this cast
                // throws.
                var newDataWritable = (HwStatus)newData;
                // An error therefore persists across statuses that report none, until ClearError
                // resets it.
                if (newDataWritable.LastErrorId == 0)
                {
                    // No error, set to last status
                    newDataWritable.LastErrorId = LastStatus.LastErrorId;
                }

                // Logs only a change of error. For example, with previous error 5, a new 0
                // inherits 5 and is not logged, while a new 7 is logged.
                var deviceErrorOrWarning = (newDataWritable.LastErrorId > 0) &&
                                           (newDataWritable.LastErrorId != LastStatus.LastErrorId);
                if (deviceErrorOrWarning)
                {
                    if (newDataWritable.Origin == null)
                    {
                        Logger.Error("HwStatusList.PushStatusData: newDataWritable.Origin was null");
                    }

                    Logger.Error($"{newDataWritable.Origin?.DeviceType.ToString()} device sends error {newDataWritable.LastErrorId}");
                }

                if ((newDataWritable.CurrentWarningId > 0) &&
                    (newDataWritable.CurrentWarningId != LastStatus.CurrentWarningId))
                {
                    if (newDataWritable.Origin == null)
                    {
                        Logger.Error("HwStatusList.PushStatusData: newDataWritable.Origin was null");
                    }

                    Logger.Info($"{newDataWritable.Origin?.DeviceType.ToString()} device sends warning {newDataWritable.CurrentWarningId}");
                }

                var sameError = (newDataWritable.LastErrorId > 0) &&
                                (newDataWritable.LastErrorId == LastStatus.LastErrorId);

                // Only if no difference with last status set the Time from last status. If not the new status has reported better news and will be pushed
                bool sameStatus;
                if (newDataWritable.Origin == null)
                {
                    Logger.Error("HwStatusList.PushStatusData: newDataWritable.Origin was null");
                }
                // A null Origin also takes this branch. Here an unchanged status means no error,
                // including none inherited, and the same warning id.
                if (newDataWritable.Origin?.DeviceType != ESignalSourceIdentifier.Ecg)
                {
                    sameStatus = ((newDataWritable.LastErrorId == 0) &&
                                  (newDataWritable.CurrentWarningId == LastStatus.CurrentWarningId));
                }
                else if (newData is EcgStatus newStatus && LastStatus is EcgStatus oldStatus)
                {
                    // For ECG, a change in connected electrodes also counts as a new status.
                    sameStatus = (newDataWritable.LastErrorId == 0 &&
                                  newDataWritable.CurrentWarningId == LastStatus.CurrentWarningId &&
                                  newStatus.ConnectedElectrodes == oldStatus.ConnectedElectrodes);
                }
                else
                {
                    // An ECG origin without EcgStatus objects on both sides is always treated as
                    // changed.
                    sameStatus = false;
                }

                // Keeps the earlier time, so for example three identical warning statuses all
                // carry the first one's ActiveSystemTime.
                if (sameError || sameStatus)
                {
                    newDataWritable.ActiveSystemTime = LastStatus.ActiveSystemTime;
                }
            }

            statusList.Add(newData);
            LastStatus = newData;
        }
    }

    // Used to clean errors from the status
    public void ClearError()
    {
        lock (statusDataLock)
        {
            // LastStatus is the same object already added to the list, or already returned by a
            // pop, so those holders see the cleared ids too.
            if (LastStatus != null)
            {
                ((HwStatus)LastStatus).LastErrorId = 0;
                ((HwStatus)LastStatus).CurrentWarningId = 0;
            }
        }
    }
}
